// The one line the composition needs: it names this executable's wiring (090_RaldaVel/src/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(RaldaVel.PlatformWiring))]
