using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// An ImageShare is an instance used to generate an image to share using
    /// social media. 
    ///
    /// To begin generating an image:
    ///      - Call one of the ImageShare::GenerateXXXImage where XXX is a supported image type to
    ///        get an image to QA or share.
    /// When the client is completed with the ImageShare,
    ///       - Call the ImageShare::Destroy
    ///         Otherwise the system will preserve this resource for lifetime of the client
    ///         connection.
    /// </summary>
    [ByRef]
    public interface ImageShare
    {
        /// <summary>
        /// Null until one of the Generate methods succeeds.
        /// </summary>
        Image     Image       { get; }

        /// <summary>
        /// Generate track image from the track in the broker with the given parameters.
        /// </summary>
        void GenerateTrackImage(GenerateTrackImageParameters p, Base.ResultCallback cb_result);

        /// <summary>
        /// Generate album image from the album in the broker with the given parameters.
        /// </summary>
        void GenerateAlbumImage(GenerateAlbumImageParameters p, Base.ResultCallback cb_result);

        /// <summary>
        /// Generate artist image from the artist in the broker with the given parameters.
        /// </summary>
        void GenerateArtistImage(GenerateArtistImageParameters p, Base.ResultCallback cb_result);

        /// <summary>
        /// Share the given image to the specified social network with the given profile. If the profile
        /// is null, the image is shared to the account authenticated with.
        ///
        /// Throws exception on sharing error with user legible message.
        /// </summary>
        void SendToFacebook(Profile profile, Base.ResultCallback cb_result);

        /// <summary>
        /// Share the given image to the specified social network with the given profile. If the profile
        /// is null, the image is shared to the account authenticated with.
        ///
        /// Throws exception on sharing error with user legible message.
        /// </summary>
        void SendToTwitter(Profile profile, Base.ResultCallback cb_result);

        /// <summary>
        /// Share the given image to the specified social network with the given profile. If the profile
        /// is null, the image is shared to the account authenticated with.
        ///
        /// Throws exception on sharing error with user legible message.
        /// </summary>
        void SendToImgur(Profile profile, Base.ResultCallback cb_result);

        /// <summary>
        /// Record analytics.
        /// </summary>
        void NotifyShared(Profile profile);

        /// <summary>
        /// Must be called when done with the share, or the broker keeps it for the life of the
        /// connection.
        /// </summary>
        void Destroy();

        /// <summary>
        /// Raised when Image or other state changes, such as after a Generate call completes.
        /// </summary>
        event      Action<ImageShare> Changed;
    }
}
