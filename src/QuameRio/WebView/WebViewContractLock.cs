using System.Text;

namespace QuameRio.WebView;

/// <summary>
/// The cycle guard for bridge versioning: the major version may only move WITH an incompatible
/// message, so nobody may change the wire behind its back. Full law in
/// <c>BRIDGE_VERSIONING.md</c>.
///
/// <para><b>How it works.</b> One <c>webview-{integration}.contract</c> file per integration
/// records the version number together with a hash of the bridge surface. A build then compares.
/// Same hash at the recorded version: fine, it is the same contract. Declared version higher than
/// the recorded one: fine, the lock follows and the file is rewritten. Different hash at the SAME
/// version: REFUSED, because a changed surface with an unchanged number is exactly the unannounced
/// breaking change this exists to stop. Lower than the recorded version: refused too.</para>
/// </summary>
public static class WebViewContractLock
{
    /// <summary>The one document that owns the law. The lock file and every diagnostic point here.</summary>
    public const string SpecFile = "Zendazo/Engine/WebView/BRIDGE_VERSIONING.md";

    /// <summary>
    /// One lock per integration, so two projects that both declare a contract do not fight over a
    /// single shared file.
    /// </summary>
    public static string FileNameFor(string integration)
        => "webview-" + integration + ".contract";

    /// <summary>
    /// The exact text written to the lock file. Unix newlines, byte for byte deterministic, so a
    /// rewrite that changed nothing produces the same bytes.
    /// </summary>
    public static string Compose(string integration, string version, string hash)
    {
        // Built in a fixed order with explicit '\n' rather than AppendLine, so the output never
        // picks up the platform newline and the same inputs always give the same bytes.
        StringBuilder b = new StringBuilder();
        b.Append("# WebView bridge contract lock. GENERATED — do not hand-edit.\n");
        b.Append("#\n");
        b.Append("# This records the contract surface as of the version declared in the\n");
        b.Append("# [WebViewIntegration] attribute. If the surface changes and the version does\n");
        b.Append("# not, the build fails: only a human can say whether a change was breaking\n");
        b.Append("# (major) or additive (minor). Bump the attribute and this file follows.\n");
        b.Append("#\n");
        b.Append("# See ").Append(SpecFile).Append('\n');
        b.Append("integration = ").Append(integration).Append('\n');
        b.Append("version = ").Append(version).Append('\n');
        b.Append("hash = ").Append(hash).Append('\n');
        return b.ToString();
    }

    /// <summary>
    /// Reads the two recorded fields out of a lock file. Unknown keys, comments and blank lines are
    /// ignored, so a file with extra fields still reads.
    /// </summary>
    public static bool TryRead(string text, out string version, out string hash)
    {
        version = null;
        hash = null;
        if (string.IsNullOrWhiteSpace(text)) return false;

        // Splitting on '\n' alone still reads CRLF files, because the Trim below removes the stray
        // '\r'.
        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0 || line[0] == '#') continue;

            // The first '=' splits key from value, so a value may itself contain '='; a line with
            // no '=' is skipped like a comment.
            int eq = line.IndexOf('=');
            if (eq < 0) continue;

            string key = line.Substring(0, eq).Trim();
            string value = line.Substring(eq + 1).Trim();
            // A repeated key keeps the last value seen.
            if (key == "version") version = value;
            else if (key == "hash") hash = value;
        }

        // Both fields must be present and non-empty; a file that records only one of them reads as
        // unreadable, not as half a lock.
        return string.IsNullOrEmpty(version) == false && string.IsNullOrEmpty(hash) == false;
    }

    /// <summary>
    /// Decides whether a build may proceed.
    /// <paramref name="existingLockText"/> is null when no lock file is present yet.
    /// </summary>
    public static WebViewContractLockResult Check(string integration, string declaredVersion, string computedHash, string existingLockText)
    {
        // No Contract declared means the family is opted out of the versioning discipline, and the
        // check says so rather than passing silently.
        if (string.IsNullOrWhiteSpace(declaredVersion))
            return new WebViewContractLockResult { Verdict = WebViewContractLockVerdict.NotVersioned };

        WebViewContractVersion declared;
        if (WebViewContractVersion.TryParse(declaredVersion, out declared) == false)
        {
            return Error(WebViewContractLockVerdict.BadVersion,
                "WebView integration '" + integration + "' declares Contract = \"" + declaredVersion + "\", which is not a version. " +
                "Use \"major.minor\" (e.g. \"3.2\"). See " + SpecFile + ".");
        }

        // The normalised form of the declared version is what gets written and quoted, so "3.2"
        // and any equivalent spelling record the same text.
        string writtenVersion = declared.ToString();

        // No lock yet (or a blank one): the current surface is recorded at the declared version
        // without any comparison.
        if (string.IsNullOrWhiteSpace(existingLockText))
        {
            return new WebViewContractLockResult
            {
                Verdict = WebViewContractLockVerdict.Recorded,
                NewLockText = Compose(integration, writtenVersion, computedHash)
            };
        }

        string recordedVersionText;
        string recordedHash;
        if (TryRead(existingLockText, out recordedVersionText, out recordedHash) == false)
        {
            return Error(WebViewContractLockVerdict.Malformed,
                "WebView integration '" + integration + "': the contract lock file " + FileNameFor(integration) + " could not be read. " +
                "It is generated — delete it and rebuild to re-record the current surface at version " + writtenVersion + ". See " + SpecFile + ".");
        }

        WebViewContractVersion recorded;
        if (WebViewContractVersion.TryParse(recordedVersionText, out recorded) == false)
        {
            return Error(WebViewContractLockVerdict.Malformed,
                "WebView integration '" + integration + "': the contract lock file " + FileNameFor(integration) + " records version " +
                "'" + recordedVersionText + "', which is not a version. Delete the file and rebuild. See " + SpecFile + ".");
        }

        // Ordering is decided first; the hash only matters when the declared and recorded versions
        // compare equal.
        int order = declared.CompareTo(recorded);
        bool hashChanged = string.Equals(computedHash, recordedHash, System.StringComparison.Ordinal) == false;

        if (order < 0)
        {
            // Lower than what was already published: a contract version never goes backwards.
            return Error(WebViewContractLockVerdict.Regressed,
                "WebView integration '" + integration + "' declares contract " + writtenVersion + ", but " + recorded + " was already published " +
                "(recorded in " + FileNameFor(integration) + "). A contract version never goes backwards — this is usually a bad merge. " +
                "Restore the higher version, or bump past it. See " + SpecFile + ".");
        }

        // Any higher version is accepted whatever the hash is, so a bump with an unchanged surface
        // still rewrites the file.
        if (order > 0)
        {
            // The number moved: the developer has declared a change. Follow it by recording the new surface.
            return new WebViewContractLockResult
            {
                Verdict = WebViewContractLockVerdict.Bumped,
                NewLockText = Compose(integration, writtenVersion, computedHash)
            };
        }

        // Same version, same hash: NewLockText stays null, so the file is left as it is.
        if (hashChanged == false)
        {
            return new WebViewContractLockResult { Verdict = WebViewContractLockVerdict.Unchanged };
        }

        // The surface moved and the declared number said nothing: offer both ways forward.
        WebViewContractVersion additive = new WebViewContractVersion(declared.Major, declared.Minor + 1, 0);
        // The suggestions are built from the declared version, e.g. declared 3.2 gives "3.3" for
        // additive and "4.0" for breaking.
        WebViewContractVersion breaking = new WebViewContractVersion(declared.Major + 1, 0, 0);
        return Error(WebViewContractLockVerdict.MissingBump,
            "WebView integration '" + integration + "': the bridge contract CHANGED but Contract is still \"" + writtenVersion + "\". " +
            "Pages are deployed separately from Zalsabex, so an unversioned change silently breaks whichever side is older. " +
            "Decide which kind of change this was and declare it on [WebViewIntegration(\"" + integration + "\", Contract = ...)]: " +
            "\"" + breaking.Major + "." + breaking.Minor + "\" if you removed, renamed or retyped anything a page can see (BREAKING), " +
            "or \"" + additive.Major + "." + additive.Minor + "\" if you only added to it (additive). " +
            "The build cannot tell these apart from the shape alone — that is why it is asking. " +
            "(surface " + recordedHash + " -> " + computedHash + ".) See " + SpecFile + ".");
    }

    /// <summary>
    /// Only error verdicts set IsError; Recorded, Bumped, Unchanged and NotVersioned leave it
    /// false.
    /// </summary>
    private static WebViewContractLockResult Error(WebViewContractLockVerdict verdict, string message)
        => new WebViewContractLockResult { Verdict = verdict, IsError = true, Message = message };
}
