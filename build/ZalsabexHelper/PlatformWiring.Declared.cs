// The one line the composition needs: it names this executable's wiring (build/ZalsabexHelper/ZalsabexHelper/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(ZalsabexHelper.PlatformWiring))]
