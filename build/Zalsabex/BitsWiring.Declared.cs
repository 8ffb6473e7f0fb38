// The client's bits wiring (src/Zalsabex/BitsManagement/LocalBitsWiring.cs), as the server's: Bits reads it from the entry assembly.
[assembly: Zalsabex.BitsManagement.BitsWiring(typeof(Zalsabex.BitsManagement.LocalBitsWiring))]
