// Generated code - DO NOT EDIT!

public class Zalsabex_Broker_Api_Album_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Zalsabex_Broker_Api_Album_Adapter( Zalsabex.Broker.Remoting.IRemotingContext cx )
    {
        _cx = cx;
    }
    
    public object Create( long oid )
    {
        return new Zalsabex_Broker_Api_Album_Proxy( _cx, oid );
    }
    
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex_Broker_Api_Album_Proxy proxy = (Zalsabex_Broker_Api_Album_Proxy)obj;
        proxy.Populate( props, initial, r, ref pos);
    }
    
    public void Serialize( object obj, System.IO.Stream stream )
    {
        Zalsabex.Broker.Api.Album inst = (Zalsabex.Broker.Api.Album)obj;
        
        if ( inst.Images != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( inst.Images, stream, false);
        }
        
        if ( inst.Credits != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 2, stream );
            _cx.PutObject( inst.Credits, stream, false);
        }
        
        if ( inst.IsLoading )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 3, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsLoading, stream );
        }
        
        if ( inst.IsIdentificationInProgress )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 4, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsIdentificationInProgress, stream );
        }
        
        if ( inst.Country != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 5, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.Country, stream );
        }
        
        if ( inst.ProductCode != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 6, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.ProductCode, stream );
        }
        
        if ( inst.CatalogNumber != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 7, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.CatalogNumber, stream );
        }
        
        if ( inst.IsAvailable )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 8, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsAvailable, stream );
        }
        
        if ( inst.TidalAlbumId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 9, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong( inst.TidalAlbumId, stream );
        }
        
        if ( inst.QobuzAlbumId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 10, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong( inst.QobuzAlbumId, stream );
        }
        
        if ( inst.KKBoxAlbumId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 11, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong( inst.KKBoxAlbumId, stream );
        }
        
        if ( inst.IsMissingTracks.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 12, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean( inst.IsMissingTracks, stream );
        }
        
        if ( inst.Tracks != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 13, stream );
            _cx.PutObject( inst.Tracks, stream, false);
        }
        
        if ( inst.Review != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 14, stream );
            _cx.PutObject( inst.Review, stream, false);
        }
        
        if ( inst.SourceAlbumIds != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 15, stream );
            _cx.PutObject( inst.SourceAlbumIds, stream, false);
        }
        
        if ( inst.ExternalAlbumId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 16, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalSooid( inst.ExternalAlbumId, stream );
        }
        
        if ( inst.LocalGenres != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 17, stream );
            _cx.PutObject( inst.LocalGenres, stream, false);
        }
        
        if ( inst.MetadataGenres != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 18, stream );
            _cx.PutObject( inst.MetadataGenres, stream, false);
        }
        
        if ( inst.EditGenres != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 19, stream );
            _cx.PutObject( inst.EditGenres, stream, false);
        }
        
        if ( inst.SeeAlso != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 20, stream );
            _cx.PutObject( inst.SeeAlso, stream, false);
        }
        
        if ( inst.SimilarAlbums != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 21, stream );
            _cx.PutObject( inst.SimilarAlbums, stream, false);
        }
        
        if ( inst.WasInfluencedBy != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 22, stream );
            _cx.PutObject( inst.WasInfluencedBy, stream, false);
        }
        
        if ( inst.SoundsSimilar != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 23, stream );
            _cx.PutObject( inst.SoundsSimilar, stream, false);
        }
        
        if ( inst.WasInspiredBy != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 24, stream );
            _cx.PutObject( inst.WasInspiredBy, stream, false);
        }
        
        if ( inst.IsSequelTo != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 25, stream );
            _cx.PutObject( inst.IsSequelTo, stream, false);
        }
        
        if ( inst.IsParodyOf != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 26, stream );
            _cx.PutObject( inst.IsParodyOf, stream, false);
        }
        
        if ( inst.AlternateVersionsReady )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 27, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.AlternateVersionsReady, stream );
        }
        
        if ( inst.AlternateVersions != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 28, stream );
            _cx.PutObject( inst.AlternateVersions, stream, false);
        }
        
        if ( inst.AlternateAlbumVersions != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 29, stream );
            _cx.PutObject( inst.AlternateAlbumVersions, stream, false);
        }
        
        if ( inst.PersistentAlbumId != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 30, stream );
            _cx.PutObject( inst.PersistentAlbumId, stream, false);
        }
        
        if ( inst.AssociatedImages != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 31, stream );
            _cx.PutObject( inst.AssociatedImages, stream, false);
        }
        
        if ( inst.AssociatedDocuments != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 32, stream );
            _cx.PutObject( inst.AssociatedDocuments, stream, false);
        }
        
        if ( inst.Discs != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 33, stream );
            _cx.PutObject( inst.Discs, stream, false);
        }
        
        if ( inst.ZalsabexAlbumId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 34, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong( inst.ZalsabexAlbumId, stream );
        }
        
        if ( inst.ZalsabexReleaseId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 35, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong( inst.ZalsabexReleaseId, stream );
        }
        
        if ( inst.ContentSource != 0 )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 36, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger( (int)inst.ContentSource, stream );
        }
        
        if ( inst.ShowPerformanceDate != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 37, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( inst.ShowPerformanceDate, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.ShowVenueName != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 38, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.ShowVenueName, stream );
        }
        
        if ( inst.ShowVenueCity != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 39, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.ShowVenueCity, stream );
        }
        
        if ( inst.ShowVenueState != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 40, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.ShowVenueState, stream );
        }
        
        if ( inst.ShowVenueCountry != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 41, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.ShowVenueCountry, stream );
        }
        
        if ( inst.ShowNotes != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 42, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger( inst.ShowNotes.Count, stream );
            foreach ( var bsvalue in inst.ShowNotes )
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString( bsvalue, stream );
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.HasShowData )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 43, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.HasShowData, stream );
        }
        
        if ( inst.HasVenueData )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 44, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.HasVenueData, stream );
        }
        
        if ( inst.IsDownloadSupported )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 45, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsDownloadSupported, stream );
        }
        
        if ( inst.IsIdentified )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 46, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsIdentified, stream );
        }
        
        if ( inst.Title != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 47, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.Title, stream );
        }
        
        if ( inst.LocalizedTitle != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 48, stream );
            _cx.PutObject( inst.LocalizedTitle, stream, false);
        }
        
        if ( inst.FilterKey != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 49, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.FilterKey, stream );
        }
        
        if ( inst.SortKey != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 50, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.SortKey, stream );
        }
        
        if ( inst.Type != 0 )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 51, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger( (int)inst.Type, stream );
        }
        
        if ( inst.Rating.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 52, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger( inst.Rating, stream );
        }
        
        if ( inst.ProfileRating != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 53, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<int?>>)CustomValues.Eldelin_Broker_Api_ProfileData_nullint).WriteTo( inst.ProfileRating, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.Image != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 54, stream );
            _cx.PutObject( inst.Image, stream, false);
        }
        
        if ( inst.Tags != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 55, stream );
            _cx.PutObject( inst.Tags, stream, false);
        }
        
        if ( inst.PerformedBy != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 56, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.PerformedBy, stream );
        }
        
        if ( inst.LocalizedPerformedBy != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 57, stream );
            _cx.PutObject( inst.LocalizedPerformedBy, stream, false);
        }
        
        if ( inst.PerformedByFilterKey != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 58, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.PerformedByFilterKey, stream );
        }
        
        if ( inst.PerformedBySortKey != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 59, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.PerformedBySortKey, stream );
        }
        
        if ( inst.LastFirstPerformedBySortKey != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 60, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.LastFirstPerformedBySortKey, stream );
        }
        
        if ( inst.LibraryAlbumId.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 61, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong( inst.LibraryAlbumId, stream );
        }
        
        if ( inst.MainPerformers != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 62, stream );
            _cx.PutObject( inst.MainPerformers, stream, false);
        }
        
        if ( inst.IsVariousArtists )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 63, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsVariousArtists, stream );
        }
        
        if ( inst.LoudnessRange.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 64, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDouble( inst.LoudnessRange, stream );
        }
        
        if ( inst.Popularity.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 65, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDouble( inst.Popularity, stream );
        }
        
        if ( inst.Genres != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 66, stream );
            _cx.PutObject( inst.Genres, stream, true);
        }
        
        if ( inst.GenreObjects != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 67, stream );
            _cx.PutObject( inst.GenreObjects, stream, false);
        }
        
        if ( inst.Labels != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 68, stream );
            _cx.PutObject( inst.Labels, stream, true);
        }
        
        if ( inst.IsPick )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 69, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsPick, stream );
        }
        
        if ( inst.IsFavorite != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 70, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo( inst.IsFavorite, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.IsBanned != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 71, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo( inst.IsBanned, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.IsListenLater != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 72, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo( inst.IsListenLater, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.OriginalReleaseDate != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 73, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( inst.OriginalReleaseDate, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.ReleaseDate != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 74, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( inst.ReleaseDate, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.RecordingStartDate != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 75, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( inst.RecordingStartDate, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.RecordingEndDate != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 76, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( inst.RecordingEndDate, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.ImportDate.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 77, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime( inst.ImportDate, stream );
        }
        
        if ( inst.MaxMediaNumber.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 78, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger( inst.MaxMediaNumber, stream );
        }
        
        if ( inst.MediaCount.HasValue )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 79, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger( inst.MediaCount, stream );
        }
        
        if ( inst.ContainsExplicitContent )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 80, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.ContainsExplicitContent, stream );
        }
        
        if ( inst.IsExportSupported )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 81, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsExportSupported, stream );
        }
        
        if ( inst.IsDuplicate )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 82, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsDuplicate, stream );
        }
        
        if ( inst.IsHidden )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 83, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsHidden, stream );
        }
        
        if ( inst.IsLive )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 84, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsLive, stream );
        }
        
        if ( inst.IsCompilation )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 85, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsCompilation, stream );
        }
        
        if ( inst.IsBootleg )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 86, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean( inst.IsBootleg, stream );
        }
        
        if ( inst.PlayInfo != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 87, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo( inst.PlayInfo, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.PlayInfoAggregated != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 88, stream );
            int bsstart = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix( stream );
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<Zalsabex.Broker.Api.PlayInfo>>)CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo( inst.PlayInfoAggregated, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix( stream, bsstart );
        }
        
        if ( inst.AlbumFormat != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 89, stream );
            _cx.PutObject( inst.AlbumFormat, stream, false);
        }
        
        if ( inst.Version != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 90, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString( inst.Version, stream );
        }
        
        if ( inst.AlbumId != 0 )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 91, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong( inst.AlbumId, stream );
        }
        
        if ( inst.Broker != null )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 92, stream );
            _cx.PutObject( inst.Broker, stream, false);
        }
        
        if ( inst.Source != 0 )
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 93, stream );
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger( (int)inst.Source, stream );
        }
        
        // end marker
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt( 0, stream );
    }
    
    public void Bind(object obj)
    {
        Zalsabex.Broker.Api.Album inst = (Zalsabex.Broker.Api.Album)obj;
        
        inst.Deleted += new System.Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>(ev_Deleted);
    }
    
    public void Unbind(object obj)
    {
        Zalsabex.Broker.Api.Album inst = (Zalsabex.Broker.Api.Album)obj;
        
        inst.Deleted -= new System.Action<Zalsabex.Broker.Api.Album, Zalsabex.Broker.Api.AlbumBase>(ev_Deleted);
    }
    
    public void ev_Deleted(Zalsabex.Broker.Api.Album arg1, Zalsabex.Broker.Api.AlbumBase arg2)
    {
        _cx.DispatchEvent(() =>
        {
            using ( var stream = new System.IO.MemoryStream() )
            {
                _cx.PutObject( arg2, stream, false);
                _cx.NotifyEvent( arg1, 124, stream.ToArray() );
            }
        });
    }
    
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Album inst = (Zalsabex.Broker.Api.Album)obj;
        
        switch ( methodid )
        {
        case 808:
            {
                var a1 = (System.Sooid)Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid( r, ref pos );
                var a2 = (Zalsabex.Broker.Api.MediaSource)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger( r, ref pos );
                var a3 = (Zalsabex.Broker.Api.GetAlbumsMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger( r, ref pos );
                var a4 = (Zalsabex.Broker.Api.PerformerAlbumQueryCriteria)_cx.GetObject( r, ref pos);
                // Pass a cb_result that can serialize result
                inst.GetAlbums( a1, a2, a3, a4, (Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.AlbumLite>> result) => 
                {
                    if ( result.IsSuccess )
                    {
                        using ( var stream = new System.IO.MemoryStream() )
                        {
                            _cx.PutObject( result.Value, stream, false);
                            cb_result( new Base.Result<byte[]>( stream.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Base.Result<byte[]>( result ) );
                    }
                } );
            }
            break;
        case 809:
            {
                var a1 = (Zalsabex.Broker.Api.GetWorkCountsMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger( r, ref pos );
                var a2 = (bool)Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean( r, ref pos );
                // Pass a cb_result that can serialize result
                inst.GetWorkCounts( a1, a2, (Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>> result) => 
                {
                    if ( result.IsSuccess )
                    {
                        using ( var stream = new System.IO.MemoryStream() )
                        {
                            _cx.PutObject( result.Value, stream, false);
                            cb_result( new Base.Result<byte[]>( stream.ToArray() ) );
                        }
                    }
                    else
                    {
                        cb_result( new Base.Result<byte[]>( result ) );
                    }
                } );
            }
            break;
        case 810:
            {
                inst.Destroy( );
            }
            break;
        case 811:
            {
                var a1 = (System.Guid)Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid( r, ref pos );
                inst.GetIsListenLater( a1 );
            }
            break;
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
        }
    }
}
