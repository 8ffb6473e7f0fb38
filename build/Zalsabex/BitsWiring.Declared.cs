// The client's bits wiring: no provider of the maker's bits service is here, so every bit reads
// its declared default (NoBitsWiring, as the runtime's warning names it).
[assembly: Zalsabex.BitsManagement.BitsWiring(typeof(Zalsabex.BitsManagement.NoBitsWiring))]
