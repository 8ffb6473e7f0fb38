namespace Eldelin.Msg.Identifier {
  /// <summary>
  /// The outcome of an identify request, as IdentifyAlbumResult carries it. A name this list does
  /// not hold reads back as Messaging_Unknown.
  /// </summary>
  public enum IdentifyStatus
  {
    Identified,
    CouldNotIdentify,
    TemporaryFailure,
    Messaging_Unknown
  }
}
