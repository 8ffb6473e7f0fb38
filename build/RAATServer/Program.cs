namespace Zalsabex
{
    /// <summary>
    /// RAATServer's start: RAATServerApp.Go (Zalsabex/Main.cs) is the program's body. The name
    /// gives the program its data directory ("RAATServer" plus the modifier, where the client
    /// looks for it).
    /// </summary>
    static class RAATServerProgram
    {
        static void Main(string[] argv)
        {
            AppEnvironment.SetApplicationName("RAATServer", "RAATServer");
            RAATServerApp.Go(argv);
        }
    }
}
