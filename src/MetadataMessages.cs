public static class MetadataMessages
{
  /// <summary>
  /// The whole body is one call to EldelinMessages.Init.
  /// </summary>
  public static void Init()
  {
    EldelinMessages.Init();
  }
}
