using Zalsabex.Platform;

// Under the test host the entry assembly is the runner, so the test assembly declares the one
// wiring the facades compose from in this process: the server's, compiled in from 029.
[assembly: PlatformWiring(typeof(TeldeVel.PlatformWiring))]
