/// <summary>
/// Gives read-only accessors for five values of a Zalsabex.Broker.Api.AutomaticBackupDestination,
/// each boxed and wrapped by arg0.MakeDynamic. No setters exist, so none of these values can be
/// written through this class.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_AutomaticBackupDestination
{
    /// <summary>
    /// This value does not come from a property. It is the result of a static helper on
    /// Zalsabex.Client.brooexposure_BROKERAutomaticBackupDestination, which receives the
    /// destination as its argument.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_seconds_after_midnight(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)Zalsabex.Client.brooexposure_BROKERAutomaticBackupDestination.property_get_seconds_after_midnight((Zalsabex.Broker.Api.AutomaticBackupDestination)arg1)); }

    /// <summary>
    /// Status is reached through a cast to BackupDestination, so this getter succeeds for any
    /// object that is a BackupDestination.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.BackupDestination)arg1).Status); }

    public static Zendazo.Runtime.Value property_get_seconds_between_backups(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AutomaticBackupDestination)arg1).SecondsBetweenBackups); }

    public static Zendazo.Runtime.Value property_get_number_of_backups_kept(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AutomaticBackupDestination)arg1).NumberOfBackupsKept); }

    public static Zendazo.Runtime.Value property_get_location(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.AutomaticBackupDestination)arg1).Location); }
}
