using System;
using System.IO;

namespace Zalsabex.Broker.Music {

/// <summary>
/// Removal of the retired yearinsound state: the combined watermark registry value and the
/// album id file are deleted rather than migrated. A failure in either is logged and the
/// other removal still runs.
/// </summary>
internal static class YearInSoundLegacyState {

   public const string AlbumIdFileName = "yearinsound_album_ids.gz";

   /// <summary>
   /// Each removal has its own try block, so a registry failure does not stop the file deletion.
   /// File.Delete does not throw when the file is already gone, so a repeat call is harmless.
   /// </summary>
   public static void Remove( RegistryYearInSoundStore store, string broker_data_directory, IPhase2CensusLogger log ) {
      try {
         store.DeleteLegacyWatermarks();
      } catch( Exception ex ) {
         log.Warning( $"[yearinsound] could not delete the old watermarks: {ex.Message}" );
      }
      try {
         File.Delete( Path.Combine( broker_data_directory, AlbumIdFileName ) );
      } catch( Exception ex ) {
         log.Warning( $"[yearinsound] could not delete the old album id file: {ex.Message}" );
      }
   }
}
}
