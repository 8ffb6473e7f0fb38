// The one line the composition needs: it names this executable's wiring (029_TeldeVel/src/TeldeVel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(TeldeVel.PlatformWiring))]
