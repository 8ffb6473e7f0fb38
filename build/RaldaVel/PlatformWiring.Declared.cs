// The one line the composition needs: it names this executable's wiring (build/RaldaVel/RaldaVel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(RaldaVel.PlatformWiring))]
