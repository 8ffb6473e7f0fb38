// The one line the composition needs: RAATServer composes from the server's wiring (build/TeldeVel/TeldeVel/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(TeldeVel.PlatformWiring))]
