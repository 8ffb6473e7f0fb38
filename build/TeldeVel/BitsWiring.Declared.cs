// The server's bits wiring (src/Zalsabex/BitsManagement/LocalBitsWiring.cs): Bits reads it from the entry assembly.
[assembly: Zalsabex.BitsManagement.BitsWiring(typeof(Zalsabex.BitsManagement.LocalBitsWiring))]
