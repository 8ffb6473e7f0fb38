/// <summary>
/// Registers the message schemas the broker's core reads and writes: the common and metadata
/// schemas (EldelinMessages), the identifier and the metadata service ones.
/// </summary>
public static class BrokerMessagesCore
{
  public static void Init()
  {
    EldelinMessages.Init();
    Identifier_sooschema.Register();
    metadata_service_sooschema.Register();
  }
}
