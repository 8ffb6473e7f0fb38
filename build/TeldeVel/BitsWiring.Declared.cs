// The server's bits wiring (123_ZalsabexBitsManagement/src/LocalBitsWiring.cs): Bits reads it from the entry assembly.
[assembly: Zalsabex.BitsManagement.BitsWiring(typeof(Zalsabex.BitsManagement.LocalBitsWiring))]
