/*
 * Compares path strings after Unicode FormD normalization, so a precomposed "é" and an "e"
 * followed by a combining accent are equal. Case sensitivity is chosen at construction through
 * Ordinal or OrdinalIgnoreCase. All three overrides normalize first, which keeps hash codes
 * consistent with Equals.
 */
using System;

namespace Eldelin.Storage {
    public class NormalizedComparer : StringComparer {
        private StringComparer _base;

        public NormalizedComparer(bool is_case_sensitive) {
            _base = is_case_sensitive ? Ordinal : OrdinalIgnoreCase;
        }

        public override int Compare(string a, string b) {
            return _base.Compare(MaybeNormalize(a), MaybeNormalize(b));
        }

        public override bool Equals(string a, string b) {
            return _base.Equals(MaybeNormalize(a), MaybeNormalize(b));
        }

        public override int GetHashCode(string s) {
            return _base.GetHashCode(MaybeNormalize(s));
        }

        /// <summary>
        /// A string that fails to normalize, such as null or one with invalid code points, is
        /// compared unchanged.
        /// </summary>
        private string MaybeNormalize(string s) {
            try {
                return s.Normalize(System.Text.NormalizationForm.FormD);
            } catch (Exception e) {
                StorageUtils.Logger.WriteDebug("exception attempting to normalize string to FormD for comparison ignoring unicode form, string: {0}, exception: {1}", s, e);
                return s;
            }
        }
    }
}
