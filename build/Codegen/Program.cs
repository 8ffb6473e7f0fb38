/// <summary>
/// The remote-API generator's start: <c>Eldelin.Broker.Remoting.Codegen.main</c> carries F#'s
/// <c>[EntryPoint]</c>, and a C# program starts from a method named <c>Main</c>.
/// </summary>
static class Program
{
    static int Main(string[] args) => Eldelin.Broker.Remoting.Codegen.main(args);
}
