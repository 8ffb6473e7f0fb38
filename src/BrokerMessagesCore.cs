/// <summary>
/// Registers the message schemas the broker core reads and writes (common, metadata, the metadata
/// service's and the identifier's), once, before a program starts its broker.
/// </summary>
public static class BrokerMessagesCore
{
  public static void Init()
  {
    MetadataMessages.Init();
    metadata_service_sooschema.Register();
    Identifier_sooschema.Register();
  }
}
