namespace Zalsabex.Sharing
{
    /// <summary>
    /// The prepared images one share card is drawn from; ImageGenerator casts to the kind of card
    /// it draws (album, artist, artist album, related artist).
    /// </summary>
    public abstract class SharingImages
    {
    }
}
