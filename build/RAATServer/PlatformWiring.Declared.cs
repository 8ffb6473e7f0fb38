// The one line the composition needs: RAATServer composes from the server's wiring (029_TeldeVel/src/TeldeVel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(TeldeVel.PlatformWiring))]
