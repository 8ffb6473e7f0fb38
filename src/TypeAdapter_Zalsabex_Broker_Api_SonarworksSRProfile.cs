/// <summary>
/// Exposes a SonarworksSRProfile's Name to the Zendazo runtime binding as a dynamic value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SonarworksSRProfile
{
    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRProfile) _object).Name);
    }
}
