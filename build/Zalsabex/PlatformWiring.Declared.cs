// The one line the composition needs: it names this executable's wiring (build/Zalsabex/Zalsabex/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(Zalsabex.PlatformWiring))]
