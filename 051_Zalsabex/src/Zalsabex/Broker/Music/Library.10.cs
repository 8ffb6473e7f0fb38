namespace Zalsabex.Broker.Music {
    public partial class Library {
    }
}
