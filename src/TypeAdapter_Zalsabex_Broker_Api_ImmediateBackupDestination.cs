/// <summary>
/// Reads Status through a cast to BackupDestination and Location directly from an
/// ImmediateBackupDestination, boxing each through arg0.MakeDynamic.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ImmediateBackupDestination
{
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.BackupDestination)arg1).Status); }

    public static Zendazo.Runtime.Value property_get_location(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic((object)((Zalsabex.Broker.Api.ImmediateBackupDestination)arg1).Location); }
}
