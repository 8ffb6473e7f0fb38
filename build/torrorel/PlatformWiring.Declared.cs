// The one line the composition needs: it names this executable's wiring (build/torrorel/torrorel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(torrorel.PlatformWiring))]
