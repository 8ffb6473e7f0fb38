/*
 * Holds one error catalog record: an id, its presentation, a message key and a latent flag, all
 * set once by the constructor with no setters.
 */
namespace Zalsabex.Client.Models;

public sealed class ErrorCatalogEntry
{
    public ErrorCatalogEntry(string id, ErrorPresentation presentation, string messageKey, bool latent)
    {
        Id = id;
        Presentation = presentation;
        MessageKey = messageKey;
        Latent = latent;
    }

    public string Id { get; }

    public ErrorPresentation Presentation { get; }

    public string MessageKey { get; }

    public bool Latent { get; }
}
