using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using Zalsabex.Media;
using Eldelin;
using Zalsabex.Storage;
using Base;
using System;
using static Zalsabex.AppEnvironment;
using Zalsabex.Http;
using Zalsabex;
using Status = Base.Status;

#nullable enable
namespace Zalsabex.Client.Models
{
    [Extension(typeof(FileImportProgress))]
    [ExposeProperty("in_progress", "InProgress")]
    [ExposeProperty("status", "Status")]
    [ExposeProperty("total", "Total")]
    [ExposeProperty("completed", "Completed")]
    [ExposeProperty("file_name", "FileName")]
    public static class brooexposure_FileImportProgress
    {
        /// Fraction of the files completed; 1 when there are none.
        public static double property_get_percent(FileImportProgress fp)
        {
            // An empty run counts as done, which also avoids a division by zero. Example: 3 of 4
            // files gives 0.75.
            return fp.Total == 0 ? 1 : (double)fp.Completed / fp.Total;
        }
    }

    /// <summary>
    /// Routes a dropped file by its media type.
    /// </summary>
    public static class ImportFileClassifier
    {
        public static ImportFileHandling Classify(MediaFileType filetype)
        {
            // Audio is checked first, so a type matching both audio and image is handled as audio.
            if (StorageUtils.IsAudioType(filetype)) return ImportFileHandling.AudioWithEmbeddedCover;
            if (StorageUtils.IsImageType(filetype)) return ImportFileHandling.ImageWithDimensions;
            return ImportFileHandling.PlainAdd;
        }

        /// <summary>
        /// The `MediaFileType` a dropped file is imported as; the listed types
        /// are imported as Jpeg, every other type as itself.
        /// </summary>
        public static MediaFileType MediaTypeForImport(MediaFileType filetype)
        {
            switch (filetype)
            {
            case MediaFileType.Heic:
            case MediaFileType.Jp2:
            case MediaFileType.Jxl:
            case MediaFileType.Raw:
            case MediaFileType.Webp:
            case MediaFileType.Image_Bmp:
            case MediaFileType.Image_Gif:
            case MediaFileType.Image_Tiff:
                return MediaFileType.Image_Jpeg;
            }
            return filetype;
        }
    }

    /// <summary>What to do after a retryable import transient.</summary>
    public sealed record ImportRetryDecision(ImportRetryOutcome Outcome, int RollBack, int Complete, int DelayMs)
    {
        /// <summary>Apply the failed attempt's footprint to the import progress counter.</summary>
        public void ApplyTo(ImportProgressCounter counter)
        {
            // Rolling back before completing keeps Completed from dipping below zero and losing
            // the completion count for a skipped group.
            counter.RollBack(RollBack);
            counter.Complete(Complete);
        }
    }

    /// <summary>
    /// Retry policy for transient import failures: a three-attempt retry budget
    /// with exponential backoff, after which the group is skipped.
    /// </summary>
    public static class ImportRetryPolicy
    {
        /// <summary>Retries before a group is skipped.</summary>
        public const int MaxRetries = 3;

        /// <summary>First delay, doubling per retry.</summary>
        private const int FirstRetryDelayMs = 1000;

        /// <summary>True while another attempt of this group is budgeted.</summary>
        public static bool ShouldRetry(int failurecount)
        {
            // Failure counts 1 to 3 retry and 4 skips, so a group gets four attempts in all.
            return failurecount <= MaxRetries;
        }

        /// <summary>
        /// The settle-state transition for this failed attempt, as pure data so
        /// the policy is testable without a live broker. The files counted in
        /// this attempt are rolled back; a skipped group is also completed by its
        /// full size, so the progress still settles.
        /// </summary>
        public static ImportRetryDecision Decide(int failurecount, int groupsize, int countedthisattempt)
        {
            bool               retry = ShouldRetry(failurecount);
            ImportRetryOutcome outcome  = retry ? ImportRetryOutcome.Retry : ImportRetryOutcome.Abandon;
            int                rollback   = countedthisattempt;
            // Completing the whole group lets IsSettled become true even though its files never
            // imported.
            int                complete   = retry ? 0 : groupsize; // settle a skipped group
            // Delay doubles per failure: failures 1, 2, 3 wait 1000, 2000 and 4000 ms.
            int                delayMs    = retry ? FirstRetryDelayMs << (failurecount - 1) : 0;
            return new ImportRetryDecision(outcome, rollback, complete, delayMs);
        }
    }

    /// <summary>
    /// Import status of every path the importer has seen. Paths not in the map
    /// are `NotImporting`.
    /// </summary>
    public sealed class ImportFileStatusMap
    {
        private readonly System.Collections.Generic.Dictionary<string, FileStatus>
            _status = new System.Collections.Generic.Dictionary<string, FileStatus>();

        public FileStatus Get(string path)
        {
            FileStatus s;
            // An unknown path reads as NotImporting rather than failing.
            return _status.TryGetValue(path, out s) ? s : FileStatus.NotImporting;
        }

        public void Set(string path, FileStatus status)
        {
            _status[path] = status;
        }

        /// <summary>
        /// Forget the paths already imported, returning them to `NotImporting`,
        /// while the paths in any other state stay.
        /// </summary>
        public void ClearImported()
        {
            // The keys are copied first because removing from a Dictionary while enumerating its
            // keys throws.
            foreach (string p in System.Linq.Enumerable.ToArray(_status.Keys))
            {
                if (_status[p] == FileStatus.Imported) _status.Remove(p);
            }
        }

        /// <summary>
        /// Whether a path may be imported: exactly when it is `NotImporting`.
        /// </summary>
        public bool IsImportable(string path)
        {
            return Get(path) == FileStatus.NotImporting;
        }
    }

    /// <summary>Client-side import statuses.</summary>
    public static class ImportStatus
    {
        public static readonly Status LocationUnavailable = new Status("LocationUnavailable");
    }

    /// <summary>
    /// Maps an exception thrown by a library write to an import status.
    /// </summary>
    public static class ImportErrorStatus
    {
        public static Status Classify(System.Exception e, System.Type notavailabletype)
        {
            // Look through the chain of inner exceptions.
            for (System.Exception ex = e; ex != null; ex = ex.InnerException)
            {
                // The first match in the chain wins, walking outer to inner, so an outer access
                // error outranks an inner disk-full error.
                if (ex is System.UnauthorizedAccessException) return Status.Unauthorized;

                var io = ex as System.IO.IOException;
                // Out-of-space is tested before the generic IOException case, which would
                // otherwise report it as NotAvailable.
                if (io != null && IsOutOfSpace(io.HResult)) return Status.QuotaExceeded;

                if (notavailabletype != null && notavailabletype.IsInstanceOfType(ex)) return Status.NotAvailable;
                if (ex is System.IO.IOException) return Status.NotAvailable;
            }
            return Status.UnexpectedError;
        }

        /// <summary>
        /// Out-of-space HResults: ERROR_DISK_FULL (0x80070070),
        /// ERROR_HANDLE_DISK_FULL (0x80070027), and POSIX ENOSPC (28).
        /// </summary>
        public static bool IsOutOfSpace(int hresult)
        {
            // The unchecked casts are needed because these HResult values exceed int.MaxValue as
            // literals.
            return hresult == unchecked((int)0x80070070) ||
                   hresult == unchecked((int)0x80070027) ||
                   hresult == 28;
        }

        /// <summary>
        /// The statuses reported as they are; `RenderableStatus` collapses any
        /// other status to UnexpectedError.
        /// </summary>
        public static readonly Status[] Renderable =
        {
            Status.Unauthorized,
            Status.QuotaExceeded,
            Status.NotAvailable,
            Status.UnexpectedError,
        };

        public static Status RenderableStatus(Status status)
        {
            foreach (Status r in Renderable)
            {
                // Matched by equality, so any status outside the list is reported as
                // UnexpectedError.
                if (status == r) return status;
            }
            return Status.UnexpectedError;
        }
    }
}
