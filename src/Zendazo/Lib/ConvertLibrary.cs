namespace Zendazo.Lib
{
    /// <summary>
    /// The script's "convert" library, which the global scope registers. No script or code of the
    /// project calls a member of it, so it holds none.
    /// </summary>
    public class ConvertLibrary
    {
    }
}
