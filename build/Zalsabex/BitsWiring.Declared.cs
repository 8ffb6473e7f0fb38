// The client's bits wiring (123_ZalsabexBitsManagement/src/LocalBitsWiring.cs), as the server's: Bits reads it from the entry assembly.
[assembly: Zalsabex.BitsManagement.BitsWiring(typeof(Zalsabex.BitsManagement.LocalBitsWiring))]
