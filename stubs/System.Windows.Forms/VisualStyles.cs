// Stand-in for Windows Forms' visual styles namespace: the client's splash screen names it and
// calls none of its members. A namespace exists in an assembly only through a type, so it holds
// one, the state Application.EnableVisualStyles turns on.
namespace System.Windows.Forms.VisualStyles
{
    public enum VisualStyleState
    {
        NoneEnabled = 0,
        ClientAreaEnabled = 2,
        NonClientAreaEnabled = 1,
        ClientAndNonClientAreasEnabled = 3,
    }
}
