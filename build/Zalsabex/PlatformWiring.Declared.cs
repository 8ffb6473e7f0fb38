// The one line the composition needs: it names this executable's wiring (066_Zalsabex/src/Zalsabex/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(Zalsabex.PlatformWiring))]
