public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IClientBits {
    public static Zendazo.Runtime.Value property_get_EnableListenLater(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.EnableListenLater);
    }

    public static Zendazo.Runtime.Value property_get_EnableListenLaterDebugOptions(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.EnableListenLaterDebugOptions);
    }

    public static Zendazo.Runtime.Value property_get_DailypicksDebugUi(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.DailypicksDebugUi);
    }

    public static Zendazo.Runtime.Value property_get_SleepTimerQaMode(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.SleepTimerQaMode);
    }

    public static Zendazo.Runtime.Value property_get_EnableOneboxAnalytics(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.EnableOneboxAnalytics);
    }

    public static Zendazo.Runtime.Value property_get_CanReportJunkContent(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.CanReportJunkContent);
    }

    public static Zendazo.Runtime.Value property_get_BgworkStalenessThresholdMinutes(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.BgworkStalenessThresholdMinutes);
    }

    public static Zendazo.Runtime.Value property_get_TenthAnniversaryLogoEnabled(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.TenthAnniversaryLogoEnabled);
    }

    public static Zendazo.Runtime.Value property_get_QobuzPromo(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.QobuzPromo);
    }

    public static Zendazo.Runtime.Value property_get_ZenvenexQualityDropdownVisible(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.ZenvenexQualityDropdownVisible);
    }

    public static Zendazo.Runtime.Value property_get_ZenvenexPromo(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.ZenvenexPromo);
    }

    public static Zendazo.Runtime.Value property_get_EnableLinkSharing(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.EnableLinkSharing);
    }

    public static Zendazo.Runtime.Value property_get_SupportsDailyPicks(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.SupportsDailyPicks);
    }

    public static Zendazo.Runtime.Value property_get_WebuiBaseUrl(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.WebuiBaseUrl);
    }

    public static Zendazo.Runtime.Value property_get_Boxsets(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.Boxsets);
    }

    public static Zendazo.Runtime.Value property_get_QuillDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.QuillDebug);
    }

    public static Zendazo.Runtime.Value property_get_ExportDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.ExportDebug);
    }

    public static Zendazo.Runtime.Value property_get_Quillapi(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.Quillapi);
    }

    public static Zendazo.Runtime.Value property_get_PlatformVolumeRandom100VolumeFix(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.PlatformVolumeRandom100VolumeFix);
    }

    public static Zendazo.Runtime.Value property_get_VerboseHasNahimicDriver(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.VerboseHasNahimicDriver);
    }

    public static Zendazo.Runtime.Value property_get_ForceBufferswapOnPrimaryScreen(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.ForceBufferswapOnPrimaryScreen);
    }

    public static Zendazo.Runtime.Value property_get_BufferswapDriversList(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.BufferswapDriversList);
    }

    public static Zendazo.Runtime.Value property_get_AndroidRaatserverSetting(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IClientBits)value;

        return binding.MakeDynamic(typedValue.AndroidRaatserverSetting);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IBrooWebViewBits {
    public static Zendazo.Runtime.Value property_get_WebviewBringupIdleMs(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IBrooWebViewBits)value;

        return binding.MakeDynamic(typedValue.WebviewBringupIdleMs);
    }

    public static Zendazo.Runtime.Value property_get_WebviewBringupTrace(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IBrooWebViewBits)value;

        return binding.MakeDynamic(typedValue.WebviewBringupTrace);
    }

    public static Zendazo.Runtime.Value property_get_WebviewConsoleVerbose(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IBrooWebViewBits)value;

        return binding.MakeDynamic(typedValue.WebviewConsoleVerbose);
    }

    public static Zendazo.Runtime.Value property_get_WebviewConsole(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IBrooWebViewBits)value;

        return binding.MakeDynamic(typedValue.WebviewConsole);
    }

    public static Zendazo.Runtime.Value property_get_UiPerf(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IBrooWebViewBits)value;

        return binding.MakeDynamic(typedValue.UiPerf);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ITransportUpnpBits {
    public static Zendazo.Runtime.Value property_get_DiscoveryDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportUpnpBits)value;

        return binding.MakeDynamic(typedValue.DiscoveryDebug);
    }

    public static Zendazo.Runtime.Value property_get_EnableGalvelinPositionTimerFix(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportUpnpBits)value;

        return binding.MakeDynamic(typedValue.EnableGalvelinPositionTimerFix);
    }

    public static Zendazo.Runtime.Value property_get_EnableDidStreamEndFix(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportUpnpBits)value;

        return binding.MakeDynamic(typedValue.EnableDidStreamEndFix);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ITransportWelratraBits {
    public static Zendazo.Runtime.Value property_get_ThrottleRatio(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportWelratraBits)value;

        return binding.MakeDynamic(typedValue.ThrottleRatio);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ITransportDspBits {
    public static Zendazo.Runtime.Value property_get_OhdDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDspBits)value;

        return binding.MakeDynamic(typedValue.OhdDebug);
    }

    public static Zendazo.Runtime.Value property_get_OhdDummyData(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDspBits)value;

        return binding.MakeDynamic(typedValue.OhdDummyData);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IAirPlayBits {
    public static Zendazo.Runtime.Value property_get_IgnorePairingFailureForMfiDevices(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.IgnorePairingFailureForMfiDevices);
    }

    public static Zendazo.Runtime.Value property_get_IgnorePairingFailure(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.IgnorePairingFailure);
    }

    public static Zendazo.Runtime.Value property_get_ReturnAfterPairverifytransientSuccess(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.ReturnAfterPairverifytransientSuccess);
    }

    public static Zendazo.Runtime.Value property_get_ReturnAfterPairverifytransientFailure(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.ReturnAfterPairverifytransientFailure);
    }

    public static Zendazo.Runtime.Value property_get_SendPairverifyForTransientPairing(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.SendPairverifyForTransientPairing);
    }

    public static Zendazo.Runtime.Value property_get_UseTransientPairingV2(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.UseTransientPairingV2);
    }

    public static Zendazo.Runtime.Value property_get_EnableHomekitPairing(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.EnableHomekitPairing);
    }

    public static Zendazo.Runtime.Value property_get_SkipPairingForMfiDevices(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.SkipPairingForMfiDevices);
    }

    public static Zendazo.Runtime.Value property_get_ForceAirplay1First(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.ForceAirplay1First);
    }

    public static Zendazo.Runtime.Value property_get_ForceAirplay2First(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.ForceAirplay2First);
    }

    public static Zendazo.Runtime.Value property_get_DefaultToAirplay2(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.DefaultToAirplay2);
    }

    public static Zendazo.Runtime.Value property_get_UseNewImplementation(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IAirPlayBits)value;

        return binding.MakeDynamic(typedValue.UseNewImplementation);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ITransportDeviceBits {
    public static Zendazo.Runtime.Value property_get_UpnpUpdateStreamtimeAfterPath(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.UpnpUpdateStreamtimeAfterPath);
    }

    public static Zendazo.Runtime.Value property_get_DisableGalvelinFlac(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.DisableGalvelinFlac);
    }

    public static Zendazo.Runtime.Value property_get_DisableWelratraFlac(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.DisableWelratraFlac);
    }

    public static Zendazo.Runtime.Value property_get_AirplayRtspSocketTimeoutMs(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayRtspSocketTimeoutMs);
    }

    public static Zendazo.Runtime.Value property_get_AirplayIgnorePinconnectFailure(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayIgnorePinconnectFailure);
    }

    public static Zendazo.Runtime.Value property_get_AirplayTryHomekitPairingAfterPinconnect(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayTryHomekitPairingAfterPinconnect);
    }

    public static Zendazo.Runtime.Value property_get_AirplayTryHomekitPairingOnNotfound(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayTryHomekitPairingOnNotfound);
    }

    public static Zendazo.Runtime.Value property_get_AirplaySkipPinconnectOnNotfound(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplaySkipPinconnectOnNotfound);
    }

    public static Zendazo.Runtime.Value property_get_AirplayFallbackToFullLegacyPairing(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayFallbackToFullLegacyPairing);
    }

    public static Zendazo.Runtime.Value property_get_AirplaySendAuthsetup(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplaySendAuthsetup);
    }

    public static Zendazo.Runtime.Value property_get_Airplay2SendExtraValuesInSetup2(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.Airplay2SendExtraValuesInSetup2);
    }

    public static Zendazo.Runtime.Value property_get_Airplay2SendExtraValuesInSetup1(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.Airplay2SendExtraValuesInSetup1);
    }

    public static Zendazo.Runtime.Value property_get_AirplayEnable2To1PlaybackFallback(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayEnable2To1PlaybackFallback);
    }

    public static Zendazo.Runtime.Value property_get_ForceAirplay1ForOnetimepairing(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.ForceAirplay1ForOnetimepairing);
    }

    public static Zendazo.Runtime.Value property_get_AirplaySkipOptionsRequest(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplaySkipOptionsRequest);
    }

    public static Zendazo.Runtime.Value property_get_AirplayEnableMdnsresponderaddressFallback(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportDeviceBits)value;

        return binding.MakeDynamic(typedValue.AirplayEnableMdnsresponderaddressFallback);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ITransportBits {
    public static Zendazo.Runtime.Value property_get_SongcastDirectDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.SongcastDirectDebug);
    }

    public static Zendazo.Runtime.Value property_get_ZoneDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.ZoneDebug);
    }

    public static Zendazo.Runtime.Value property_get_WelratraDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.WelratraDebug);
    }

    public static Zendazo.Runtime.Value property_get_MdnsDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.MdnsDebug);
    }

    public static Zendazo.Runtime.Value property_get_GalvelinDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.GalvelinDebug);
    }

    public static Zendazo.Runtime.Value property_get_CastDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.CastDebug);
    }

    public static Zendazo.Runtime.Value property_get_AirplayDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.AirplayDebug);
    }

    public static Zendazo.Runtime.Value property_get_SleepTimerTestMode(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.SleepTimerTestMode);
    }

    public static Zendazo.Runtime.Value property_get_AudezeSpatializer(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.AudezeSpatializer);
    }

    public static Zendazo.Runtime.Value property_get_SmartShuffleWindowMinutes(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.SmartShuffleWindowMinutes);
    }

    public static Zendazo.Runtime.Value property_get_EnableSmartShuffle(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.EnableSmartShuffle);
    }

    public static Zendazo.Runtime.Value property_get_ForceSilence(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.ForceSilence);
    }

    public static Zendazo.Runtime.Value property_get_GalvelinResyncDelayMs(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.GalvelinResyncDelayMs);
    }

    public static Zendazo.Runtime.Value property_get_WaitingForDeviceStartupAlertTimeout(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.WaitingForDeviceStartupAlertTimeout);
    }

    public static Zendazo.Runtime.Value property_get_WatchdogIntervalMs(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.WatchdogIntervalMs);
    }

    public static Zendazo.Runtime.Value property_get_ReadTimeoutMs(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITransportBits)value;

        return binding.MakeDynamic(typedValue.ReadTimeoutMs);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IStorageBits {
    public static Zendazo.Runtime.Value property_get_FullResyncCollapseDenominator(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.FullResyncCollapseDenominator);
    }

    public static Zendazo.Runtime.Value property_get_FullResyncCollapseMin(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.FullResyncCollapseMin);
    }

    public static Zendazo.Runtime.Value property_get_DisablePlaylistSync(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.DisablePlaylistSync);
    }

    public static Zendazo.Runtime.Value property_get_DisableLibrarySync(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.DisableLibrarySync);
    }

    public static Zendazo.Runtime.Value property_get_MetadataRefreshIntervalHours(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.MetadataRefreshIntervalHours);
    }

    public static Zendazo.Runtime.Value property_get_MaxPendingHttpRequestsLow(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.MaxPendingHttpRequestsLow);
    }

    public static Zendazo.Runtime.Value property_get_MaxPendingHttpRequestsHigh(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageBits)value;

        return binding.MakeDynamic(typedValue.MaxPendingHttpRequestsHigh);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_ITidalStorageBits {
    public static Zendazo.Runtime.Value property_get_SyncVersion(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.ITidalStorageBits)value;

        return binding.MakeDynamic(typedValue.SyncVersion);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IQobuzStorageBits {
    public static Zendazo.Runtime.Value property_get_FullResyncTrackShortfallSlack(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IQobuzStorageBits)value;

        return binding.MakeDynamic(typedValue.FullResyncTrackShortfallSlack);
    }

    public static Zendazo.Runtime.Value property_get_FullResyncAlbumShortfallSlack(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IQobuzStorageBits)value;

        return binding.MakeDynamic(typedValue.FullResyncAlbumShortfallSlack);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IStorageWatchBits {
    public static Zendazo.Runtime.Value property_get_DirectoryWatcherDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.DirectoryWatcherDebug);
    }

    public static Zendazo.Runtime.Value property_get_KkboxDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.KkboxDebug);
    }

    public static Zendazo.Runtime.Value property_get_QobuzDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.QobuzDebug);
    }

    public static Zendazo.Runtime.Value property_get_VolumeWatcherDebug(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.VolumeWatcherDebug);
    }

    public static Zendazo.Runtime.Value property_get_Trace(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.Trace);
    }

    public static Zendazo.Runtime.Value property_get_VolumeWatcherDebounceSeconds(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.VolumeWatcherDebounceSeconds);
    }

    public static Zendazo.Runtime.Value property_get_DirectoryWatcherDebounceTime(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.DirectoryWatcherDebounceTime);
    }

    public static Zendazo.Runtime.Value property_get_PlaylistTrace(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStorageWatchBits)value;

        return binding.MakeDynamic(typedValue.PlaylistTrace);
    }
}

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IStatsBits {
    public static Zendazo.Runtime.Value property_get_MemoryUsageAnalyticsEnabled(Zendazo.Runtime.Binding binding, object value) {
        var typedValue = (Zalsabex.BitsManagement.Contracts.Declarations.IStatsBits)value;

        return binding.MakeDynamic(typedValue.MemoryUsageAnalyticsEnabled);
    }
}
