/*
 * Adapts the broker's backup objects for the scripting layer: the Extension and Expose attributes
 * map snake_case names onto broker members, and the static method_ and property_get_ functions
 * supply what needs adapting. The broker keeps schedules in seconds after midnight UTC and times
 * in UTC. Values coming in are converted from local time before the broker call, and values going
 * out are converted back, using the difference between RealTime.Now and RealTime.UtcNow at the
 * moment of each call. Asynchronous broker results are reduced to a status string plus the value,
 * which is passed on success and is null otherwise.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Zalsabex;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
  [Extension (typeof (Zalsabex.Broker.Api.Backups)), ExposeProperty ("automatic_backups", "AutomaticBackups"),
   ExposeProperty ("immediate_backup", "ImmediateBackup"), ExposeProperty ("restore_progress", "RestoreProgress"),
   ExposeMethod ("clear_restore_progress", "ClearRestoreProgress")]
  public static class brooexposure_BROKERBackups {
    public static void method_add_automatic_backup_destination (Backups o, int secondsaftermidnight, int secondsbetweenbackups, int numberofbackupskept, FileSystemEntry location, Action<string, BackupDestination> cb) {
      // The local offset in seconds is hours*3600 + minutes*60 plus the seconds part rounded to 0
      // or a whole ±60. Subtracting it moves local time to UTC; for example, a local time of 3600
      // (01:00) with an offset of +1h gives 0.
      int _midnightUtcToLocalOffsetSeconds(){
        var offset = Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow;
        var offsetMinutes = Math.Round ((float)offset.Seconds / 60) * 60;  // not sure why corrections to minutes are erratic e.g. -26, should always corrected by 60
        return secondsaftermidnight - (
          offset.Hours * 3600 +
          offset.Minutes * 60 +
          (int)offsetMinutes
          );
      }

      // The result can fall outside one day. 1800 with +1h gives -1800, which the +86400 turns
      // into 84600 (23:30 UTC). 72000 with -5h gives 90000, which the modulo folds to 3600. The
      // addition has to come before the modulo because C# % keeps the sign of a negative operand.
      var secondsaftermidnightutc = _midnightUtcToLocalOffsetSeconds();
      if (secondsaftermidnightutc < 0)
        secondsaftermidnightutc += 86400;
      secondsaftermidnightutc = secondsaftermidnightutc % 86400;

      Base.Log.WriteDebug ("[broker/backups] UTC Offset: {0}, local seconds: {1}, utc seconds: {2}", Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow, secondsaftermidnight, secondsaftermidnightutc);

      // cb receives the status and the created destination, or null when the call failed.
      o.AddAutomaticBackupDestination (new AutomaticBackupDestinationConfig {
          SecondsAfterMidnightUtc = secondsaftermidnightutc,
          SecondsBetweenBackups = secondsbetweenbackups,
          NumberOfBackupsKept = numberofbackupskept,
          Location = location
        },
        res => cb (res.Status, res.IsSuccess ? res.Value : null)
      );
    }
    public static void method_remove_automatic_backup_destination (Backups o, AutomaticBackupDestination dest, Action<string> cb) {
      o.RemoveAutomaticBackupDestination (dest, res => cb (res.Status));
    }
    /// <summary>
    /// Uses the same local-to-UTC conversion as the add method; haslocation is copied alongside
    /// location into the edit config.
    /// </summary>
    public static void method_edit_automatic_backup_destination (Backups o, AutomaticBackupDestination dest, int secondsaftermidnight, int secondsbetweenbackups, int numberofbackupskept, bool haslocation, FileSystemEntry location, Action<string> cb) {
      int _midnightUtcToLocalOffsetSeconds(){
        var offset = Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow;
        var offsetMinutes = Math.Round ((float)offset.Seconds / 60) * 60;  // not sure why corrections to minutes are erratic e.g. -26, should always corrected by 60
        return secondsaftermidnight - (
          offset.Hours * 3600 +
          offset.Minutes * 60 +
          (int)offsetMinutes
          );
      }

       var secondsaftermidnightutc = _midnightUtcToLocalOffsetSeconds();
      if (secondsaftermidnightutc < 0)
        secondsaftermidnightutc += 86400;
      secondsaftermidnightutc = secondsaftermidnightutc % 86400;

      Base.Log.WriteDebug("[broker/backups] UTC Offset: {0}, local seconds: {1}, utc seconds: {2}", Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow, secondsaftermidnight, secondsaftermidnightutc);

      var edit = new AutomaticBackupDestinationEditConfig {
        SecondsAfterMidnightUtc = secondsaftermidnightutc,
        SecondsBetweenBackups = secondsbetweenbackups,
        NumberOfBackupsKept = numberofbackupskept,
        HasLocation = haslocation,
        Location = location,
      };

      o.EditAutomaticBackupDestination (dest, edit, res => cb (res.Status));
    }
    public static void method_get_restore_items (Backups o, FileSystemEntry location, Action<string, IList<RestoreItem>> cb) {
      o.GetRestoreItems (location, res => cb (res.Status, res.IsSuccess ? res.Value : null));
    }
    /// <summary>
    /// The restore is issued only when the broker reports RestoreBackup2 as supported; otherwise
    /// the call does nothing, and no callback exists either way.
    /// </summary>
    public static void method_restore_backup (Backups o, FileSystemEntry location, string machineid, string backupname) {
      if (o.IsRestoreBackup2Supported)
        o.RestoreBackup2 (location, machineid, backupname);
    }
    public static void method_start_automatic_backup (Backups o, AutomaticBackupDestination dest) {
      o.StartAutomaticBackupNow (dest);
    }
    public static void method_start_immediate_backup (Backups o, FileSystemEntry location) {
      o.StartImmediateBackupNow (location);
    }
    /// <summary>
    /// On success, progresscb first gets the current BackupStatus and then every Changed event, and
    /// donecb gets the value passed with Done. On failure, only donecb runs, with the status
    /// string. The handlers stay attached to the status object.
    /// </summary>
    public static void method_remove_backup (Backups o, FileSystemEntry location, string machineid, string backupname, 
      Action<BackupStatus> progresscb, Action<string> donecb) {
        o.RemoveBackup (location, machineid, backupname, res => {
          if (res.IsSuccess) {
            progresscb (res.Value);
            res.Value.Changed += progresscb;
            res.Value.Done += (s, doneres) => donecb (doneres);
          } else {
            donecb (res.Status);
          }
        });
    }
  }
  [Extension (typeof (RestoreItem)), ExposeProperty ("machine_id", "MachineId"), ExposeProperty ("machine_name", "MachineName"),
   ExposeProperty ("backup_name", "BackupName"), ExposeProperty ("description", "Description")]
  public static class brooexposure_BROKERRestoreItem  {
    /// <summary>
    /// Adds the offset as it is now to the stored UTC date, so every date is shifted by the current
    /// offset rather than the one in force on that date.
    /// </summary>
    public static DateTime property_get_date (RestoreItem ri) {
      return ri.DateUtc + (Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow);
    }
  }
  [Extension (typeof (AutomaticBackupDestination)), ExposeProperty ("seconds_between_backups", "SecondsBetweenBackups"),
   ExposeProperty ("number_of_backups_kept", "NumberOfBackupsKept"), ExposeProperty ("location", "Location"),
   ExposeProperty ("status", "Status")]
  public static class brooexposure_BROKERAutomaticBackupDestination  {
    /// <summary>
    /// This is the reverse of the add and edit conversion, so the offset is added: 0 UTC with +1h
    /// reads as 3600, 1800 with -1h gives -1800 and then 84600, and 84600 with +1h gives 88200,
    /// which the modulo folds to 1800.
    /// </summary>
    public static int property_get_seconds_after_midnight (AutomaticBackupDestination dest) {
      var offset = Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow;
      var offsetMinutes = Math.Round ((float)offset.Seconds / 60) * 60;  // corrections to minutes are erratic e.g. -26, but should always corrected by 60
      var secondsaftermidnight = dest.SecondsAfterMidnightUtc + (
        offset.Hours * 3600 +
        offset.Minutes * 60 +
        (int)offsetMinutes
      );
      if (secondsaftermidnight < 0)
        secondsaftermidnight += 86400;
      return secondsaftermidnight % 86400;
    }
  }
  [Extension (typeof (BackupStatus)), ExposeProperty ("progress_state", "ProgressState"), ExposeProperty ("progress_percent", "ProgressPercent"),
    ExposeProperty ("last_failed_backup_error", "LastFailedBackupError"), ExposeProperty ("retention_stalled", "RetentionStalled"),
    ExposeMethod ("cancel", "Cancel"), ExposeMethod ("break_delay", "BreakDelay")]
  public static class brooexposure_BROKERBackupStatus {
    /// <summary>
    /// A null UTC time stays null. Otherwise the offset is added as TimeSpan(hours, minutes,
    /// seconds), whose third argument is seconds, so a rounded ±60 adds or removes one whole
    /// minute.
    /// </summary>
    public static DateTime? property_get_last_failed_backup_time (BackupStatus status) {
      var offset = Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow;
      var offsetMinutes = Math.Round ((float)offset.Seconds / 60) * 60;  // corrections to minutes are erratic e.g. -26, but should always corrected by 60

      return status.LastFailedBackupTimeUtc == null ? null : (DateTime?)status.LastFailedBackupTimeUtc.GetValueOrDefault().Add (new TimeSpan(
        offset.Hours,
        offset.Minutes,
        (int)offsetMinutes
      ));
    }
    /// <summary>
    /// Same conversion as the failed-backup time, applied to the last successful backup.
    /// </summary>
    public static DateTime? property_get_last_successful_backup_time (BackupStatus status) {
      var offset = Zalsabex.RealTime.Now - Zalsabex.RealTime.UtcNow;
      var offsetMinutes = Math.Round ((float)offset.Seconds / 60) * 60;  // corrections to minutes are erratic e.g. -26, but should always corrected by 60
      return status.LastSuccessfulBackupTimeUtc == null ? null : (DateTime?)status.LastSuccessfulBackupTimeUtc.GetValueOrDefault().Add (new TimeSpan(
        offset.Hours,
        offset.Minutes,
        (int)offsetMinutes
      ));
    }
  }
}
