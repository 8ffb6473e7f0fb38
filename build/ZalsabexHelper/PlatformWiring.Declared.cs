// The one line the composition needs: it names this executable's wiring (026_ZalsabexHelper/src/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(ZalsabexHelper.PlatformWiring))]
