/*
 * Three-way state of neither, favorite or banned, where the default 0 is None.
 */
namespace Zalsabex.Broker.Api
{
    public enum FavoriteBanState : int
    {
        None = 0,
        Favorite = 1,
        Ban = 2,
    }
}
