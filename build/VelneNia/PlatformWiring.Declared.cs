// The one line the composition needs: it names this executable's wiring (build/VelneNia/VelneNia/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(VelneNia.PlatformWiring))]
