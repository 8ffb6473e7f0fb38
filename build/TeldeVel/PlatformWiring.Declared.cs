// The one line the composition needs: it names this executable's wiring (build/TeldeVel/TeldeVel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(TeldeVel.PlatformWiring))]
