/*
 * Checks that a read-only playlist makes both the generate and release improver calls report
 * InvalidOperation through their callbacks.
 */
using System.Runtime.CompilerServices;
using Base;
using Xunit;
using Zalsabex.Broker.Music;
using Zalsabex.Tests.Client;
using Api = Zalsabex.Broker.Api;

namespace Zalsabex.Tests.Music
{
    public class PlaylistManagerV2Tests
    {
        // A read-only playlist has no improver; the caller is told so instead of waiting.
        [Fact]
        public void PlaylistImprover_OfReadOnlyPlaylist_CallsBackInvalidOperation()
        {
            // GetUninitializedObject skips the constructor and leaves every field at its default,
            // so the test passes only if the read-only path answers without using the manager's
            // state.
            var manager = (PlaylistManagerV2)RuntimeHelpers.GetUninitializedObject(typeof(PlaylistManagerV2));
            var playlist = ClientModelsTests.Answers.Create<Api.Playlist>(("IsReadOnly", true));
            Result generated = null, released = null;

            manager.GeneratePlaylistImprover(playlist, r => generated = r);
            manager.ReleasePlaylistImprover(playlist, r => released = r);

            // A callback that was never called leaves its Result null, so its Status reads as null
            // and fails the comparison.
            Assert.Equal<(Status?, Status?)>((Status.InvalidOperation, Status.InvalidOperation), (generated?.Status, released?.Status));
        }
    }
}
