// The one line the composition needs: it names this executable's wiring (102_torrorel/src/torrorel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(torrorel.PlatformWiring))]
