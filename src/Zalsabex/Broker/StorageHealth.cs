/*
 * Turns per-drive status JSON into keyed storage issues and tracks a low-space tier for internal
 * storage. ClassifyDrive maps one status document to an issue whose key is built from its identity
 * fields. SeparateDrives then gives distinct keys to drives that would otherwise collide.
 * StepLowSpace folds successive free-space readings into a LowSpaceState, passing the shown tier
 * to LowSpaceTier for hysteresis. Order sorts and dedupes issues by key, and Changes and
 * SameIssues compare two such lists.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker
{
    public static class StorageHealth
    {
        public static bool IsDriveStatusFile(string path) =>
            path is not null && path.EndsWith(".json", StringComparison.Ordinal);

        public static StorageIssue ClassifyDrive(string json, bool isInternalDrive) =>
            ClassifyDrive(json, isInternalDrive, out _);

        public static StorageIssue ClassifyDrive(string json, bool isInternalDrive, out string disk)
        {
            disk = null;
            // Blank input, unparsable JSON or a non-object root all yield null rather than an
            // issue.
            if (string.IsNullOrWhiteSpace(json))
                return null;
            System.Collections.Generic.IDictionary<object, object> doc;
            try
            {
                doc = JSON.JsonDecode(json) as System.Collections.Generic.IDictionary<object, object>;
            }
            catch (System.Exception)
            {
                return null;
            }
            if (doc is null)
                return null;

            var state = GetString(doc, "state");
            // A failing SMART health turns every recognised state into DriveFailing, even a normal
            // read-write mount.
            var nvmeFail = GetString(doc, "smart_health") == "failing";
            StorageIssueKind kind;
            switch (state)
            {
                case "mount_failed": kind = nvmeFail ? StorageIssueKind.DriveFailing : StorageIssueKind.DriveMountFailed; break;
                case "repair_failed": kind = nvmeFail ? StorageIssueKind.DriveFailing : StorageIssueKind.DriveRepairFailed; break;
                case "repair_needs_decision": kind = nvmeFail ? StorageIssueKind.DriveFailing : StorageIssueKind.DriveRepairNeedsDecision; break;
                case "unsupported_fs": kind = nvmeFail ? StorageIssueKind.DriveFailing : StorageIssueKind.DriveUnsupportedFormat; break;
                case "mounted_rw":
                    // A healthy read-write mount is not an issue.
                    if (!nvmeFail) return null;
                    kind = StorageIssueKind.DriveFailing;
                    break;
                case "mounted_ro_dirty":
                    if (nvmeFail) kind = StorageIssueKind.DriveFailing;
                    else
                    {
                        var reason = GetString(doc, "ro_reason");
                        // A read-only mount with any other reason, or none, yields no issue.
                        if (reason != "dirty" && reason != "unwritable") return null;
                        kind = StorageIssueKind.DriveReadOnly;
                    }
                    break;
                // Unknown or missing states yield no issue.
                default: return null;
            }

            var label = GetText(doc, "label");
            var vendor = GetText(doc, "vendor");
            var model = GetText(doc, "model");
            var size = GetLong(doc, "size_bytes");
            // The partition's parent disk is returned so SeparateDrives can tell apart drives with
            // identical identity fields.
            disk = DiskOf(GetText(doc, "mdev"));
            var tier = TierOf(kind);
            return new StorageIssue
            {
                IssueKey = IssueKey(kind, label, vendor, model, size),
                Kind = kind,
                Tier = tier,
                IsInternalDrive = isInternalDrive,
                Label = label,
                Vendor = vendor,
                Model = model,
                SizeBytes = size,
                MountableReadOnly = doc.TryGetValue("mountable_ro", out var mro) && mro is bool mb ? (bool?)mb : null,
                FsType = kind == StorageIssueKind.DriveUnsupportedFormat ? GetText(doc, "fstype") : null
            };
        }

        private static StorageIssueTier TierOf(StorageIssueKind kind) =>
            kind is StorageIssueKind.DriveRepairNeedsDecision or StorageIssueKind.DriveReadOnly or StorageIssueKind.DriveUnsupportedFormat
                ? StorageIssueTier.Warn
                : StorageIssueTier.Critical;

        /// <summary>
        /// Fields are joined by the 0x1F unit separator, with nulls as empty strings, e.g.
        /// DriveReadOnly, label "Data", size 1000 gives "DriveReadOnly␟Data␟␟␟1000".
        /// </summary>
        public static string IssueKey(StorageIssueKind kind, string label, string vendor, string model, long? size) =>
            string.Join('\x1f', kind.ToString(), label ?? "", vendor ?? "", model ?? "", size?.ToString(CultureInfo.InvariantCulture) ?? "");

        /// <summary>
        /// Strips a trailing partition number: "sda1" gives "sda", "nvme0n1p2" gives "nvme0n1" via
        /// the digit-p rule, while "nvme0n1" and "mmcblk0" stay whole. Names with no trailing
        /// digits or made only of digits come back unchanged.
        /// </summary>
        public static string DiskOf(string mdev)
        {
            if (string.IsNullOrEmpty(mdev)) return null;
            var i = mdev.Length;
            while (i > 0 && char.IsDigit(mdev[i - 1])) i--;
            if (i == mdev.Length || i == 0) return mdev;
            if (mdev[i - 1] == 'p' && i >= 2 && char.IsDigit(mdev[i - 2])) return mdev[..(i - 1)];
            if (mdev.StartsWith("nvme", StringComparison.Ordinal) || mdev.StartsWith("mmcblk", StringComparison.Ordinal)) return mdev;
            return mdev[..i];
        }

        /// <summary>
        /// Within each group sharing a key, disks are sorted ordinally. The first keeps the key and
        /// later ones get "␟#2", "␟#3" and so on; for example, disks sdb and sda leave sda
        /// unchanged and give sdb "#2". IssueKey is changed on the passed issues, and a null disk
        /// counts as "".
        /// </summary>
        public static List<StorageIssue> SeparateDrives(IEnumerable<(StorageIssue Issue, string Disk)> drives)
        {
            var result = new List<StorageIssue>();
            foreach (var group in drives.GroupBy(d => d.Issue.IssueKey, StringComparer.Ordinal))
            {
                var disks = group.Select(d => d.Disk ?? "").Distinct(StringComparer.Ordinal).OrderBy(d => d, StringComparer.Ordinal).ToList();
                foreach (var drive in group)
                {
                    var ordinal = disks.IndexOf(drive.Disk ?? "");
                    if (ordinal > 0) drive.Issue.IssueKey = drive.Issue.IssueKey + "\x1f#" + (ordinal + 1).ToString(CultureInfo.InvariantCulture);
                    result.Add(drive.Issue);
                }
            }
            return result;
        }

        public static StorageIssue LowSpaceIssue(StorageIssueTier tier)
        {
            return new StorageIssue
            {
                IssueKey = IssueKey(StorageIssueKind.InternalStorageLow, null, null, null, null),
                Kind = StorageIssueKind.InternalStorageLow,
                Tier = tier
            };
        }

        private static string GetString(System.Collections.Generic.IDictionary<object, object> doc, string key)
        {
            return doc.TryGetValue(key, out var value) ? value as string : null;
        }

        private static string GetText(System.Collections.Generic.IDictionary<object, object> doc, string key)
        {
            // Whitespace-only values count as missing.
            var text = GetString(doc, key)?.Trim();
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static long? GetLong(System.Collections.Generic.IDictionary<object, object> doc, string key)
        {
            // JSON numbers arrive as doubles; non-numbers, NaN, negatives and values beyond long
            // range yield null, and fractions are truncated.
            return doc.TryGetValue(key, out var value) && value is double d && !double.IsNaN(d) && d >= 0 && d <= long.MaxValue ? (long)d : null;
        }

        /// <summary>
        /// Warn below 2 GiB, critical below 500 MiB; a shown tier clears only 256 MiB above its
        /// threshold.
        /// </summary>
        public const long LowSpaceWarnBelowBytes = 2L << 30;
        public const long LowSpaceCriticalBelowBytes = 500L * 1024 * 1024;
        public const long LowSpaceClearMarginBytes = 1L << 28;
        public const int LowSpaceDebounce = 2;

        /// <summary>
        /// No tier ranks 0, so any issue outranks none.
        /// </summary>
        private static int Rank(StorageIssueTier? tier) => tier == StorageIssueTier.Critical ? 2 : tier == StorageIssueTier.Warn ? 1 : 0;

        /// <summary>
        /// Hysteresis: with Critical shown, 600 MiB free stays Critical because it is under 756
        /// MiB, though it would be Warn otherwise. With any tier shown, 2.1 GiB stays Warn because
        /// it is under 2.25 GiB.
        /// </summary>
        public static StorageIssueTier? LowSpaceTier(long freeBytes, StorageIssueTier? shown)
        {
            if (freeBytes < LowSpaceCriticalBelowBytes)
                return StorageIssueTier.Critical;
            if (shown == StorageIssueTier.Critical && freeBytes < LowSpaceCriticalBelowBytes + LowSpaceClearMarginBytes)
                return StorageIssueTier.Critical;
            if (freeBytes < LowSpaceWarnBelowBytes)
                return StorageIssueTier.Warn;
            if (shown != null && freeBytes < LowSpaceWarnBelowBytes + LowSpaceClearMarginBytes)
                return StorageIssueTier.Warn;
            return null;
        }

        public readonly struct LowSpaceState(StorageIssueTier? shown, int streak)
        {
            public readonly StorageIssueTier? Shown = shown;
            public readonly int Streak = streak;
        }

        /// <summary>
        /// A missing reading leaves the state untouched. Equal or lower tiers apply at once and
        /// reset the streak, while a higher tier needs LowSpaceDebounce consecutive readings unless
        /// immediate. From (none, 0), two 1 GiB readings give (none, 1) and then (Warn, 0).
        /// </summary>
        public static LowSpaceState StepLowSpace(long? freeBytes, LowSpaceState prev, bool immediate)
        {
            if (freeBytes is null) return prev;
            var candidate = LowSpaceTier(freeBytes.Value, prev.Shown);
            if (Rank(candidate) <= Rank(prev.Shown)) return new LowSpaceState(candidate, 0);
            var streak = prev.Streak + 1;
            return !immediate && streak < LowSpaceDebounce ? new LowSpaceState(prev.Shown, streak) : new LowSpaceState(candidate, 0);
        }

        /// <summary>
        /// Critical sorts first. The later ThenBy keys only break ties between equal keys, and the
        /// Where after sorting keeps the first issue per key.
        /// </summary>
        public static List<StorageIssue> Order(IEnumerable<StorageIssue> issues)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            return issues
                .OrderByDescending(i => Rank(i.Tier))
                .ThenBy(i => i.IssueKey, StringComparer.Ordinal)
                .ThenBy(i => i.IsInternalDrive)
                .ThenBy(i => i.MountableReadOnly)
                .ThenBy(i => i.FsType, StringComparer.Ordinal)
                .Where(i => seen.Add(i.IssueKey))
                .ToList();
        }

        /// <summary>
        /// Issues whose key vanished are reported as cleared. Issues whose key and tier pair is new
        /// are reported, so a tier change reports the issue again without a cleared line.
        /// </summary>
        public static List<string> Changes(IList<StorageIssue> before, IList<StorageIssue> after)
        {
            var result = new List<string>();
            var afterKeys = new HashSet<string>(after.Select(i => i.IssueKey), StringComparer.Ordinal);
            foreach (var issue in before)
            {
                if (!afterKeys.Contains(issue.IssueKey)) result.Add("cleared " + Describe(issue));
            }
            var beforePairs = new HashSet<string>(before.Select(i => i.IssueKey + "\x1f" + i.Tier), StringComparer.Ordinal);
            foreach (var issue in after)
            {
                if (!beforePairs.Contains(issue.IssueKey + "\x1f" + issue.Tier)) result.Add(Describe(issue));
            }
            // A summary line is added only when every issue cleared.
            if (after.Count == 0 && before.Count > 0) result.Add("no storage issues");
            return result;
        }

        private static string Describe(StorageIssue i) => string.Format(CultureInfo.InvariantCulture, "{0} {1}: label={2} model={3}", i.Tier, i.Kind, i.Label ?? "-", i.Model ?? "-");

        /// <summary>
        /// The comparison is positional and order-sensitive, so both lists should come from Order.
        /// </summary>
        public static bool SameIssues(IList<StorageIssue> a, IList<StorageIssue> b)
        {
            if (a.Count != b.Count) return false;
            for (var i = 0; i < a.Count; i++)
            {
                var x = a[i];
                var y = b[i];
                if (x.IssueKey != y.IssueKey || x.Kind != y.Kind || x.Tier != y.Tier || x.IsInternalDrive != y.IsInternalDrive
                    || x.Label != y.Label || x.Vendor != y.Vendor || x.Model != y.Model || x.SizeBytes != y.SizeBytes
                    || x.MountableReadOnly != y.MountableReadOnly || x.FsType != y.FsType)
                    return false;
            }
            return true;
        }
    }
}
