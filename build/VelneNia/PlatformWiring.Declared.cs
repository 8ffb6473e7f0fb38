// The one line the composition needs: it names this executable's wiring (048_Zalsabex/src/VelneNia/PlatformWiring.cs).
[assembly: Zalsabex.Platform.PlatformWiring(typeof(VelneNia.PlatformWiring))]
