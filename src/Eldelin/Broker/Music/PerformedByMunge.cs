using System;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    public static class PerformedByMunge
    {        
        /// <summary>
        /// Given a PerformedBy string and the associated Performers, determines whether a "last, first"
        /// version of the string can be computed, returning that string if so.
        /// 
        /// This is done by checking whether any known name or alias for any of the performers
        /// exactly prefixes the PerformedBy string.  In that case we assume the PerformedBy is
        /// a list of strings (possibly just one) each of which determines one of the performers.  
        /// Replacing each of the performer-determining strings with LastFirst forms gives us 
        /// the LastFirst version of the PerformedBy.
        /// </summary>
        /// <param name="performed_by">indexed PerformedBy for a recording</param>
        /// <param name="performers">performers (as local Performer objects)</param>
        /// <returns>LastFirst version of <paramref name="performed_by"/>, or null if no such version exists</returns>
        public static string GetLastFirstSortKey(string performed_by, Base.CheapSet<LibraryPerformer> performers)
        {
            // Matching compares normalized sort keys, so the result is a sort key and not display
            // text.
            string performed_by_sortkey = KeyNameHelper.DefaultSortKey(performed_by);
            foreach (var p in performers)
            {
                // Performers without a last-first form are skipped; the first performer whose key
                // or alias prefixes the credit wins, and the rest of the credit is appended
                // unchanged.
                string lffirst = p.LastFirstSortKeyInternal;
                
                if (lffirst != null) 
                {
                    string normal_p = p.SortKey;
                    if (performed_by_sortkey.StartsWith(normal_p, StringComparison.Ordinal))
                    {
                        // For example, a credit keyed "john smith and band" with a performer key
                        // "john smith" and last-first "smith john" gives "smith john and band".
                        return lffirst + performed_by_sortkey.Substring(normal_p.Length);
                    }
                    else
                    {
                        foreach (var alt in p.AlsoKnownAsSortKeys)
                        {
                            if (performed_by_sortkey.StartsWith(alt, StringComparison.Ordinal))
                            {
                                return lffirst + performed_by_sortkey.Substring(alt.Length);
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static string GetLocalizedLastFirstSortKey(string performed_by_sortkey, Base.CheapSet<PerformerLite> performers)
        {
            // Null or empty input returns null instead of matching every performer, since every
            // string starts with an empty prefix.
            if (string.IsNullOrEmpty(performed_by_sortkey))
            {
                return null;
            }

            foreach (var p in performers)
            {
                if (p.LocalizedName != null)
                {
                    if (p.LocalizedName.List?.Count > 0)
                    {
                        foreach (var listitem in p.LocalizedName.List)
                        {
                            // Each localized name is normalized before the prefix test so it
                            // compares with the already-normalized credit key.
                            string localized_normal_p = KeyNameHelper.DefaultSortKey(listitem.Text);
                            if (performed_by_sortkey.StartsWith(localized_normal_p, StringComparison.Ordinal))
                            {
                                // The joined result is normalized again so the spliced text ends
                                // up in one consistent key form.
                                return 
                                    KeyNameHelper.DefaultSortKey(
                                        KeyNameHelper.DefaultSortKey(listitem.SortKey) + 
                                        performed_by_sortkey.Substring(localized_normal_p.Length));
                            }
                        }
                    }
                }

                // for now: fallback to performer's main sortkey
                if (p.LastFirstName != null)
                {
                    // Unlike GetLastFirstSortKey, this fallback checks no aliases.
                    string normal_p = p.SortKey;
                    string lffirst = p.LastFirstSortKey;

                    if (performed_by_sortkey.StartsWith(normal_p, StringComparison.Ordinal))
                    {
                        return lffirst + performed_by_sortkey.Substring(normal_p.Length);
                    }
                }
            }
            return null;
        }
    }
}
