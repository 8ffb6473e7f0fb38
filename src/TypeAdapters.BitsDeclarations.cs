/*
 * Exposes properties of several declaration interfaces to the runtime as read-only getters, one
 * static class per interface and one method per property. Each method casts the untyped receiver
 * to its class's interface, reads a single property, widens the result to object and hands it to
 * the Binding's MakeDynamic, whose Value it returns unchanged. No class has fields, so nothing is
 * cached or shared between calls and every call reads the property afresh. The getters are
 * independent of one another, so no call order is needed; the only precondition is a receiver that
 * implements the matching interface.
 */
using Zendazo.Runtime;

/// <summary>
/// The class name spells out the interface's namespace and type name with underscores in place of
/// dots. This class holds only the one getter below.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICoreBackupBits
{
    /// <summary>
    /// The explicit interface cast is the only type check. A receiver of another type throws
    /// InvalidCastException. A null receiver passes the cast but throws NullReferenceException when
    /// DebugDelay is read, so in neither case is MakeDynamic reached.
    /// </summary>
    public static Value property_get_DebugDelay( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBackupBits)receiver).DebugDelay);
    }
}

/// <summary>
/// Eight getters share this interface, and each repeats the cast itself. The receiver's type is
/// therefore checked on every call, not once for the class.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICoreLogBits
{
    /// <summary>
    /// The (object) cast gives MakeDynamic the same static argument type whatever BackupDebug
    /// returns. A value type such as bool true is boxed into a new object on each call, while a
    /// reference is passed along as the same instance.
    /// </summary>
    public static Value property_get_BackupDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).BackupDebug);
    }

    /// <summary>
    /// The property is read exactly once per call. If the implementation computes it on the fly,
    /// two calls can yield Values built from different results, because nothing here keeps the
    /// first one.
    /// </summary>
    public static Value property_get_Nugsdebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).Nugsdebug);
    }

    public static Value property_get_Qobuzdebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).Qobuzdebug);
    }

    public static Value property_get_Kkboxdebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).Kkboxdebug);
    }

    /// <summary>
    /// self is used only to call MakeDynamic. The Binding plays no part in choosing or reading the
    /// property, so one Binding can serve any receiver that implements this interface.
    /// </summary>
    public static Value property_get_MobilesyncDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).MobilesyncDebug);
    }

    public static Value property_get_LiveradioDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).LiveradioDebug);
    }

    public static Value property_get_RoonmobileDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).RoonmobileDebug);
    }

    /// <summary>
    /// This is the last of the eight getters for this interface. Like the others, it neither
    /// filters nor reformats the property, so whatever the receiver reports is what MakeDynamic
    /// converts.
    /// </summary>
    public static Value property_get_MulticastreceiverDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreLogBits)receiver).MulticastreceiverDebug);
    }
}

/// <summary>
/// This is the largest adapter here, with 59 getters. Their order carries no meaning for the code,
/// and each method stands alone, so adding or removing one changes nothing in the others.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ICoreBits
{
    public static Value property_get_SupportsListenLater( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).SupportsListenLater);
    }

    public static Value property_get_SupportsDailyPicks( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).SupportsDailyPicks);
    }

    public static Value property_get_RoonmobileMultinat( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).RoonmobileMultinat);
    }

    /// <summary>
    /// No range check is made. If PlaylistFolderDepthLimit is an int returning 3, the cast boxes 3
    /// and MakeDynamic receives an object holding 3. Zero or a negative number would pass through
    /// just the same.
    /// </summary>
    public static Value property_get_PlaylistFolderDepthLimit( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).PlaylistFolderDepthLimit);
    }

    public static Value property_get_OpenHeadphonesEnabled( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).OpenHeadphonesEnabled);
    }

    public static Value property_get_ZenvenexEnabled( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).ZenvenexEnabled);
    }

    public static Value property_get_EasyhttpUseNetHttpclientApi( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).EasyhttpUseNetHttpclientApi);
    }

    /// <summary>
    /// If this property returns a collection, the (object) cast only upcasts the reference, so
    /// MakeDynamic gets the very instance the receiver holds rather than a copy made here. A null
    /// result is passed on as null instead of raising in this method.
    /// </summary>
    public static Value property_get_BlockedBranchnameList( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).BlockedBranchnameList);
    }

    public static Value property_get_StrictBranchnameCheckingList( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).StrictBranchnameCheckingList);
    }

    /// <summary>
    /// The maximum is passed through without any clamp or floor. A reported limit of 0 or 1000
    /// reaches MakeDynamic exactly as read.
    /// </summary>
    public static Value property_get_KkboxWriteConcurrencyMax( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).KkboxWriteConcurrencyMax);
    }

    public static Value property_get_BlockQobuzFreeAccounts( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).BlockQobuzFreeAccounts);
    }

    /// <summary>
    /// No unit conversion happens in this getter or the next. A delay or poll interval returned as
    /// 1500 reaches MakeDynamic as 1500, so any scaling between units has to happen in the receiver
    /// or in whatever consumes the Value.
    /// </summary>
    public static Value property_get_LiveradioStreamRestartDelay( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).LiveradioStreamRestartDelay);
    }

    public static Value property_get_LiveradioMetadataPollMilliseconds( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).LiveradioMetadataPollMilliseconds);
    }

    public static Value property_get_LinnIrPauseFix( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).LinnIrPauseFix);
    }

    public static Value property_get_RoonapiDisableUpdateTransportSubscriptionsIfSubscribed( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).RoonapiDisableUpdateTransportSubscriptionsIfSubscribed);
    }

    public static Value property_get_UpnpSearchCachedIps( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).UpnpSearchCachedIps);
    }

    public static Value property_get_ExtraEasyhttpLogging( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).ExtraEasyhttpLogging);
    }

    public static Value property_get_CallingthreadUseReferenceequalsOnly( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).CallingthreadUseReferenceequalsOnly);
    }

    public static Value property_get_EnableMobileSmartDownloadsCsv( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).EnableMobileSmartDownloadsCsv);
    }

    public static Value property_get_RoonmobileMoreEfficientAnnounce( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).RoonmobileMoreEfficientAnnounce);
    }

    public static Value property_get_RoonmobileDisableConnecivityTrace( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).RoonmobileDisableConnecivityTrace);
    }

    /// <summary>
    /// The unconditional interval and the plain interval in the next method come from two separate
    /// calls. A caller that wants both must call both, and the receiver may change between the two
    /// reads because nothing here ties them together.
    /// </summary>
    public static Value property_get_PlaylistTrackQueryUpdateIntervalUnconditionalMs( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).PlaylistTrackQueryUpdateIntervalUnconditionalMs);
    }

    public static Value property_get_PlaylistTrackQueryUpdateIntervalMs( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).PlaylistTrackQueryUpdateIntervalMs);
    }

    public static Value property_get_WaveformTrebleBlend( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).WaveformTrebleBlend);
    }

    public static Value property_get_MemoryStats( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).MemoryStats);
    }

    /// <summary>
    /// This getter and the four after it read the maintenance-window settings one property at a
    /// time. A caller combining, say, a threshold of 512 with an idle time of 10 gets each from its
    /// own call, with no snapshot taken across them.
    /// </summary>
    public static Value property_get_MaintenanceWindowGcIdleMinutes( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).MaintenanceWindowGcIdleMinutes);
    }

    public static Value property_get_MaintenanceWindowGcThresholdMb( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).MaintenanceWindowGcThresholdMb);
    }

    public static Value property_get_MaintenanceWindowGcEveryN( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).MaintenanceWindowGcEveryN);
    }

    public static Value property_get_MaintenanceWindowGcMode( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).MaintenanceWindowGcMode);
    }

    /// <summary>
    /// The switch read here is not consulted by the four getters above it. Their threshold, idle
    /// time, count and mode are returned even when this switch reports off.
    /// </summary>
    public static Value property_get_MaintenanceWindowGc( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).MaintenanceWindowGc);
    }

    public static Value property_get_LogStreamingAvailability( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).LogStreamingAvailability);
    }

    public static Value property_get_TasteSummaryIntervalFast( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).TasteSummaryIntervalFast);
    }

    public static Value property_get_TasteSummaryInterval( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).TasteSummaryInterval);
    }

    /// <summary>
    /// The digits in this name and in the three names after it are used as they stand. Each getter
    /// reads its one property and converts it in exactly the same way, with no special case keyed
    /// on the name.
    /// </summary>
    public static Value property_get_Rrd1719ShareQueries( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).Rrd1719ShareQueries);
    }

    public static Value property_get_Rrd1354Legacy( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).Rrd1354Legacy);
    }

    public static Value property_get_Rrd1354CostProbe( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).Rrd1354CostProbe);
    }

    public static Value property_get_Rrd1354Adaptive( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).Rrd1354Adaptive);
    }

    /// <summary>
    /// This getter does not look at TraceForDuplicatesObjects, which the next method reads. A
    /// nonzero interval is therefore returned even if that switch is false.
    /// </summary>
    public static Value property_get_TraceForDuplicatesObjectsInterval( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).TraceForDuplicatesObjectsInterval);
    }

    public static Value property_get_TraceForDuplicatesObjects( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).TraceForDuplicatesObjects);
    }

    public static Value property_get_EnableQueryPerfReports( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).EnableQueryPerfReports);
    }

    public static Value property_get_LibraryTrackQueryUseCache( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).LibraryTrackQueryUseCache);
    }

    public static Value property_get_LibraryTrackQueryCacheTest( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).LibraryTrackQueryCacheTest);
    }

    public static Value property_get_SkipUndeleteCheck( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).SkipUndeleteCheck);
    }

    public static Value property_get_NoMainAlbumsForVariousArtists( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).NoMainAlbumsForVariousArtists);
    }

    public static Value property_get_UseTrackidForRecordingid( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).UseTrackidForRecordingid);
    }

    public static Value property_get_UseComputeFlagForPlays( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).UseComputeFlagForPlays);
    }

    public static Value property_get_SetDeletedTracksIfDelayrelease( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).SetDeletedTracksIfDelayrelease);
    }

    /// <summary>
    /// TopN and MinimumRequired, read by this getter and the next, are never compared here. With a
    /// TopN of 5 and a minimum of 10, both values would still be passed on unchanged.
    /// </summary>
    public static Value property_get_DirtyTrackTracesTopN( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).DirtyTrackTracesTopN);
    }

    public static Value property_get_DirtyTrackTracesMinimumRequired( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).DirtyTrackTracesMinimumRequired);
    }

    public static Value property_get_ClearAlbumImageOn404( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).ClearAlbumImageOn404);
    }

    public static Value property_get_CacheTinysooidLookups( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).CacheTinysooidLookups);
    }

    public static Value property_get_StreamingWaveformCloud( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).StreamingWaveformCloud);
    }

    public static Value property_get_StreamingWaveformAnyTrack( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).StreamingWaveformAnyTrack);
    }

    public static Value property_get_StreamingWaveformAnalysis( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).StreamingWaveformAnalysis);
    }

    public static Value property_get_AudioAnalysisBandwidthOptimizations( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).AudioAnalysisBandwidthOptimizations);
    }

    public static Value property_get_DebounceBackgroundworkRemoval( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).DebounceBackgroundworkRemoval);
    }

    /// <summary>
    /// The duration is handed on in whatever type the interface declares. A value of 30 stays 30
    /// and is not turned into seconds or a TimeSpan by this method.
    /// </summary>
    public static Value property_get_BgworkSuccessDurationMinutes( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).BgworkSuccessDurationMinutes);
    }

    /// <summary>
    /// End is listed before start, but the order has no effect because each getter runs alone. This
    /// getter and the next also perform no check that start comes before end.
    /// </summary>
    public static Value property_get_BackgroundWorkSchedulingEndDefault( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).BackgroundWorkSchedulingEndDefault);
    }

    public static Value property_get_BackgroundWorkSchedulingStartDefault( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.ICoreBits)receiver).BackgroundWorkSchedulingStartDefault);
    }
}

/// <summary>
/// This single-getter adapter reads the enabled switch, which sits on its own interface apart from
/// the scheduling defaults exposed above. Reading all of these therefore needs a receiver that
/// implements both interfaces, or two receivers.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBackgroundWorkBits
{
    /// <summary>
    /// The value is returned as read. Nothing here combines it with the start and end defaults from
    /// the other adapter.
    /// </summary>
    public static Value property_get_BackgroundWorkSchedulingEnabled( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBackgroundWorkBits)receiver).BackgroundWorkSchedulingEnabled);
    }
}

/// <summary>
/// This adapter holds only one getter, for the interface's SetInMinutes property.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBackupScheduleBits
{
    /// <summary>
    /// No scaling is applied. A reading of 60 reaches MakeDynamic as 60, not as an hour or a count
    /// of seconds.
    /// </summary>
    public static Value property_get_SetInMinutes( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBackupScheduleBits)receiver).SetInMinutes);
    }
}

/// <summary>
/// This adapter has a single getter for its interface. The cast, read and conversion follow the
/// same pattern as every other method here.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAudioHlsBits
{
    /// <summary>
    /// Whatever this property reports is converted as is. The getter itself performs no retry or
    /// skip of any kind.
    /// </summary>
    public static Value property_get_RetryOrSkipTsOnFailure( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAudioHlsBits)receiver).RetryOrSkipTsOnFailure);
    }
}

/// <summary>
/// This one-getter adapter exists for its own interface, which keeps its cast target separate from
/// the other log-setting interfaces above.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAudioLogBits
{
    /// <summary>
    /// An InvalidCastException here means the receiver does not implement this particular
    /// interface, even if it implements one of the other interfaces served in this document.
    /// </summary>
    public static Value property_get_Hslradiodebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAudioLogBits)receiver).Hslradiodebug);
    }
}

/// <summary>
/// This adapter has a single getter, which reads the interface's Dsn property.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IApplianceSentryBits
{
    /// <summary>
    /// The property is passed through without validation or formatting. A null result goes to
    /// MakeDynamic as null.
    /// </summary>
    public static Value property_get_Dsn( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IApplianceSentryBits)receiver).Dsn);
    }
}

/// <summary>
/// Four getters read independent properties of one interface. None depends on another's value, so
/// each can be called on its own.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IApiBits
{
    public static Value property_get_SendZeroWaveform( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IApiBits)receiver).SendZeroWaveform);
    }

    /// <summary>
    /// This getter and the next read two separate properties. Reading one never touches the other,
    /// so both can report true at the same time.
    /// </summary>
    public static Value property_get_Control4( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IApiBits)receiver).Control4);
    }

    public static Value property_get_Crestron( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IApiBits)receiver).Crestron);
    }

    public static Value property_get_ClientLogEnabled( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IApiBits)receiver).ClientLogEnabled);
    }
}

/// <summary>
/// This adapter has a single getter for its interface and follows the same cast, read and convert
/// pattern as the rest.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAmazonHttpLogBits
{
    public static Value property_get_AmazonDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAmazonHttpLogBits)receiver).AmazonDebug);
    }
}

/// <summary>
/// The retry, interval and heartbeat values of one interface are each exposed by a separate getter.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAccountBits
{
    /// <summary>
    /// The maximum read here and the floor read next are not compared. If the receiver reported a
    /// floor of 10 above a maximum of 3, both would be returned unchanged.
    /// </summary>
    public static Value property_get_AuthRetryMax( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAccountBits)receiver).AuthRetryMax);
    }

    public static Value property_get_AuthRetryFloor( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAccountBits)receiver).AuthRetryFloor);
    }

    /// <summary>
    /// The authentication interval read here and the heartbeat interval read next are independent
    /// reads. A value of 0 for either passes through with no minimum enforced.
    /// </summary>
    public static Value property_get_AuthInterval( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAccountBits)receiver).AuthInterval);
    }

    public static Value property_get_HeartbeatInterval( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IAccountBits)receiver).HeartbeatInterval);
    }
}

/// <summary>
/// Six getters read properties of one interface. Each is a single read plus a conversion, with no
/// dependency between them.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBrokerLogBits
{
    public static Value property_get_SetVolumeDebugging( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerLogBits)receiver).SetVolumeDebugging);
    }

    public static Value property_get_RemotingDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerLogBits)receiver).RemotingDebug);
    }

    public static Value property_get_ImproverDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerLogBits)receiver).ImproverDebug);
    }

    public static Value property_get_Radiodebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerLogBits)receiver).Radiodebug);
    }

    public static Value property_get_ClientupgradesDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerLogBits)receiver).ClientupgradesDebug);
    }

    public static Value property_get_WebDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerLogBits)receiver).WebDebug);
    }
}

/// <summary>
/// At 21 getters, this is the second-largest adapter. Its members are unrelated reads that share
/// only the cast target.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBrokerRootBits
{
    public static Value property_get_WorkMergeDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).WorkMergeDebug);
    }

    public static Value property_get_SqliteMigrationEnabled( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).SqliteMigrationEnabled);
    }

    public static Value property_get_Nagtest( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).Nagtest);
    }

    public static Value property_get_SupportPlaylistDuplicationExclusion( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).SupportPlaylistDuplicationExclusion);
    }

    public static Value property_get_DailypicksDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).DailypicksDebug);
    }

    public static Value property_get_UseDevDevicedb( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).UseDevDevicedb);
    }

    public static Value property_get_RemotelocaltimezoneSupported( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RemotelocaltimezoneSupported);
    }

    public static Value property_get_EnableLinkSharing( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).EnableLinkSharing);
    }

    public static Value property_get_MetadataUpdateIntervalHours( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).MetadataUpdateIntervalHours);
    }

    public static Value property_get_VacuumDbIntervalDays( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).VacuumDbIntervalDays);
    }

    /// <summary>
    /// This getter does not look at DefaultHttpsPort, and the next one does not look at this
    /// switch. A caller wanting the port that is actually used must read both and decide for
    /// itself.
    /// </summary>
    public static Value property_get_UseRandomHttpsPort( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).UseRandomHttpsPort);
    }

    /// <summary>
    /// No range check is made on the port. A value of 0, or one above 65535, reaches MakeDynamic
    /// unchanged.
    /// </summary>
    public static Value property_get_DefaultHttpsPort( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).DefaultHttpsPort);
    }

    /// <summary>
    /// The property is passed on as the same reference. An empty or null result is not replaced by
    /// any default here.
    /// </summary>
    public static Value property_get_UpdateUrl( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).UpdateUrl);
    }

    public static Value property_get_RaatClientDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RaatClientDebug);
    }

    public static Value property_get_RaatSyncDebug( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RaatSyncDebug);
    }

    public static Value property_get_RaatFlac( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RaatFlac);
    }

    /// <summary>
    /// The ready threshold, buffer size and block size are read by three separate getters and never
    /// checked against one another. A block size of 8192 against a buffer size of 4096 would be
    /// returned as is by both getters.
    /// </summary>
    public static Value property_get_RaatReadyThreshold( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RaatReadyThreshold);
    }

    public static Value property_get_RaatBufferSize( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RaatBufferSize);
    }

    public static Value property_get_RaatBlockSize( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).RaatBlockSize);
    }

    public static Value property_get_ZalsabexReadyDeveloperAccess( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).ZalsabexReadyDeveloperAccess);
    }

    /// <summary>
    /// This switch and the developer-access getter above it are read independently. Neither result
    /// is combined with or gated by the other in this code.
    /// </summary>
    public static Value property_get_AllowUncertifiedZalsabexReadyDevices( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBrokerRootBits)receiver).AllowUncertifiedZalsabexReadyDevices);
    }
}

/// <summary>
/// This adapter has a single getter, which reads the interface's Allowed property.
/// </summary>
public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBitsEditorBits
{
    /// <summary>
    /// The getter only reports Allowed and enforces nothing itself. The resulting Value is
    /// returned, and any decision based on it is left to whoever receives it.
    /// </summary>
    public static Value property_get_Allowed( Binding self, object receiver )
    {
        return self.MakeDynamic((object)((Zalsabex.BitsManagement.Contracts.Declarations.IBitsEditorBits)receiver).Allowed);
    }
}
