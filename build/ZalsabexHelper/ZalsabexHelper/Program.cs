using System.Globalization;
using System.Text.Json;

namespace ZalsabexHelper;

/// <summary>
/// The helper's start: `artists` prints the server's artists as JSON, `set-image <performerId>
/// <image file>` sets an artist's image; a failure prints its message and exits 1.
/// </summary>
internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        await using var client = new ZalsabexBrokerClient();
        try
        {
            object? result = args switch
            {
                ["artists"] => await client.GetArtistsAsync(CancellationToken.None),
                ["set-image", var id, var file] when long.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var performerId) =>
                    await client.SetArtistImageAsync(performerId, await File.ReadAllBytesAsync(file), CancellationToken.None),
                _ => null
            };
            if (result is null)
            {
                Console.Error.WriteLine("usage: ZalsabexHelper artists | set-image <performerId> <image file>");
                return 2;
            }

            Console.WriteLine(JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
            return 0;
        }
        catch (ZalsabexException exception)
        {
            Console.Error.WriteLine(exception.Message);
            return 1;
        }
    }
}
