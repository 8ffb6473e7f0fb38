/*
 * Registers the metadata message types with BinaryMessageEnvironment, keyed by a schema id and a
 * type id. Register first records schema 2 under the name metadata_sooschema with an identifier
 * string. It then maps type ids 1 through 40 of that schema to factories, one per class. For the
 * classes shown here, such as AlbumRelationship (7), PerformerRelationship (8) and RelatedUrl
 * (32), the TypeId and SchemaId properties return the same pair they are registered under.
 */
using System;
using Messaging;

public class metadata_sooschema {
  public static void Register() {
    // The third argument is passed through as given. Schema number 2 is the value each message
    // class here returns from SchemaId.
    BinaryMessageEnvironment.RegisterSchema(2, "metadata_sooschema", "2dcb41d8a32be8eb841ef4db3a7cd141de5a891b");
    // Each invocation of the lambda builds a fresh, empty object, which a caller can then fill
    // through its Deserialize.
    BinaryMessageEnvironment.RegisterType(2, 1, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Album();}));
    BinaryMessageEnvironment.RegisterType(2, 2, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.AlbumLite();}));
    BinaryMessageEnvironment.RegisterType(2, 3, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.ReviewedAlbumLite();}));
    BinaryMessageEnvironment.RegisterType(2, 4, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Credit();}));
    BinaryMessageEnvironment.RegisterType(2, 5, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Track();}));
    BinaryMessageEnvironment.RegisterType(2, 6, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.TrackLite();}));
    // This id and AlbumRelationship.TypeId must change together so that both keep naming the same
    // class.
    BinaryMessageEnvironment.RegisterType(2, 7, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.AlbumRelationship();}));
    BinaryMessageEnvironment.RegisterType(2, 8, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.PerformerRelationship();}));
    BinaryMessageEnvironment.RegisterType(2, 9, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Performer();}));
    BinaryMessageEnvironment.RegisterType(2, 10, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.PerformerLite();}));
    BinaryMessageEnvironment.RegisterType(2, 11, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.BioedPerformerLite();}));
    BinaryMessageEnvironment.RegisterType(2, 12, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Work();}));
    BinaryMessageEnvironment.RegisterType(2, 13, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.CatalogNumber();}));
    BinaryMessageEnvironment.RegisterType(2, 14, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.WorkLite();}));
    BinaryMessageEnvironment.RegisterType(2, 15, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Section();}));
    BinaryMessageEnvironment.RegisterType(2, 16, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Part();}));
    BinaryMessageEnvironment.RegisterType(2, 17, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Performance();}));
    BinaryMessageEnvironment.RegisterType(2, 18, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.PerformanceLite();}));
    BinaryMessageEnvironment.RegisterType(2, 19, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.PerformanceDates();}));
    BinaryMessageEnvironment.RegisterType(2, 20, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Description();}));
    BinaryMessageEnvironment.RegisterType(2, 21, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.YearRange();}));
    BinaryMessageEnvironment.RegisterType(2, 22, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Biography();}));
    BinaryMessageEnvironment.RegisterType(2, 23, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Lyrics();}));
    BinaryMessageEnvironment.RegisterType(2, 24, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Copyright();}));
    BinaryMessageEnvironment.RegisterType(2, 25, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Review();}));
    BinaryMessageEnvironment.RegisterType(2, 26, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Image();}));
    BinaryMessageEnvironment.RegisterType(2, 27, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.ReviewedAlbumLitesData();}));
    BinaryMessageEnvironment.RegisterType(2, 28, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.BioedPerformerLitesData();}));
    BinaryMessageEnvironment.RegisterType(2, 29, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.BasicTrackMetadata();}));
    BinaryMessageEnvironment.RegisterType(2, 30, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.BasicAlbumMetadata();}));
    BinaryMessageEnvironment.RegisterType(2, 31, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.BasicPerformerMetadata();}));
    // Id 32 pairs with RelatedUrl.TypeId in the same way.
    BinaryMessageEnvironment.RegisterType(2, 32, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.RelatedUrl();}));
    BinaryMessageEnvironment.RegisterType(2, 33, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.TidalTrackData();}));
    BinaryMessageEnvironment.RegisterType(2, 34, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.TidalTrackCopyright();}));
    BinaryMessageEnvironment.RegisterType(2, 35, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.TrackFormat();}));
    BinaryMessageEnvironment.RegisterType(2, 36, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.AlbumFormat();}));
    BinaryMessageEnvironment.RegisterType(2, 37, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.Genre();}));
    BinaryMessageEnvironment.RegisterType(2, 38, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.GenreLite();}));
    BinaryMessageEnvironment.RegisterType(2, 39, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.GenreList();}));
    // Ids run without gaps from 1 to 40, each used once within schema 2.
    BinaryMessageEnvironment.RegisterType(2, 40, new Func<IBinaryMessage>(()=>{return new Eldelin.Msg.Metadata.LocalizedText();}));
  }
}
