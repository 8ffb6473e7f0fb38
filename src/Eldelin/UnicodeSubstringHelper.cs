/*
 * Tests whether a string contains a lowercase search string, letting plain ASCII letters and marks
 * in the search string also match accented, ligature and inverted-punctuation forms in the text.
 * Contains lowers the search string and passes it through ContainsInnerStringMustBeLowercase to
 * _Contains. _Contains tries every start position in the outer string and walks the inner string
 * one character at a time. A skip offset lets one outer character stand for zero, one or two inner
 * characters. Outer characters are lowered only through a precomputed ASCII table, so the inner
 * string must already be lowercase.
 */
using System;

namespace Eldelin
{
    public static class UnicodeSubstringHelper
    {
        #region (VerySlow) Implementation of Contains which is culture insensitive and worries about unicode

        // We would lke to use CompareInfo.IndexOf() which is culture insenstive, but it has a quirk:
        // (^F searches for only the accent, ^E is special in that it matches glyphs containing the
        // accent.  We need what a user expects: ^F matches glyphs with the accent.  Rather
        // than re-add some hacky handling of CompareOptions.IgnoreNonSpace in the server code and have
        // change all callers, I implemented this Contains here.  The caller is supposed to pass us a
        // lowered string and we only handle lowercase.
        private readonly static char[] __lowertable;
        /// <summary>
        /// Fills the ASCII lowering table once, before any member of the class is used, so
        /// _char_ToLower never calls char.ToLower while matching.
        /// </summary>
        static UnicodeSubstringHelper()
        {
            __lowertable = new char[128];
            for(int i = 0; i < __lowertable.Length; ++i) {
                // Entry i holds the lowercase form of character i under the culture current when
                // the type is initialized, so 'A' (65) maps to 'a' (97) and characters without
                // case map to themselves.
                __lowertable[i] = (char)char.ToLower((char)(i));
            }
        }
        // call _char_ToLower, which is optimized for low ascii chars.  char.ToLower() is slower because it's takes cultureinfo
        // and I have observed sudden blow-up in cpu usage inside culturinfo one time.
        private static char _char_ToLower(char p)
        {
            // Only codes 0 to 127 are looked up; anything above is returned unchanged, which is
            // why _Contains does its own non-ASCII comparison further down.
            if(p < 128) {
                return __lowertable[p];
            }
            return p;
        }

        /// <summary>
        /// innerstring must already be lowercase: an uppercase ASCII letter in it can never equal
        /// an outer character, because outer ASCII characters are always lowered before comparison.
        /// </summary>
        public static bool ContainsInnerStringMustBeLowercase(this string outerstring, string innerstring)
        {
            return _Contains(outerstring, innerstring);
        }
        public static bool Contains(string outerstring, string innerstring)
        {
            // Lowers innerstring with the current culture first, so Contains("Crème", "CR")
            // searches for "cr" and returns true.
            return ContainsInnerStringMustBeLowercase(outerstring, innerstring.ToLower());
        }

        /// <summary>
        /// Returns true at the first start position where the whole innerstring matches under the
        /// rules below. A non-empty innerstring against an empty outerstring returns false because
        /// the outer loop never runs.
        /// </summary>
        public static bool _Contains(string outerstring, string innerstring)
        {
            // return true if one of our hacky cases matches (th isn't meant to be a complete coverage)
            if(innerstring.Length == 0) { 
                // An empty search string counts as found, even in an empty outer string.
                return true; 
            }

            for(int startatouter = 0; startatouter < outerstring.Length; ++startatouter) { 
                bool doesmatch = true;
                // skip is how far the outer index has drifted from i. A combining mark raises it
                // by one without consuming an inner character, and a two-letter ligature lowers it
                // by one while consuming two inner characters.
                int skip = 0;
                for(int i = 0; i < innerstring.Length; ++i) {
                    // The bounds test runs only at the top of each inner step, so a ligature that
                    // consumes the last two inner characters ends the loop without another check.
                    if(i + startatouter + skip >= outerstring.Length) {
                        // run off the end; fail
                        doesmatch = false;
                        break;
                    }
                    char kl = innerstring[i];
                    char kln = ((i == innerstring.Length-1) ? '\0' : innerstring[i + 1]); // null if one character away from end
                    char jl = _char_ToLower(outerstring[i + startatouter + skip]);
                    // An ASCII outer character must equal the inner character exactly and no
                    // substitution applies to it, so a plain '?' or 'a' in the text is matched
                    // here.
                    if(jl < 128) {
                        // fast path for ascii characters
                        if(jl == kl) {
                            continue;
                        } else {
                            doesmatch = false;
                            break;
                        }
                    }

                    // see https://en.wikipedia.org/wiki/List_of_Unicode_characters#Latin_script_and_its_extensions
                    // for unicode character ranges.

                    if(char.ToLowerInvariant(jl) == kl) {
                        // the same character
                        continue;
                    }

                    if(jl >= 0x300 && jl < 0x400) {
                        // This is a combining range, but combining characters are different in .NET because
                        // multiple unicode code values are used to represent combining diacritics - in the windows
                        // implementation of CompareInfo.IndexOf() above combining characters sort just after the main
                        // character.
                        --i;
                        ++skip;
                        continue;
                    }

                    // From here on, kl decides which non-ASCII outer characters it accepts. A '?'
                    // matches an outer '¿' here, because an outer '?' was already accepted by the
                    // ASCII path.
                    if(kl == '?') {
                        // match inverted question mark or question mark
                        if(jl != '¿') {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == '!') {
                        // match inverted exlamation mark or exlamation mark
                        if(jl != '¡') {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'a') {
                        // One AE ligature in the text matches the two inner characters "ae". i
                        // gets an extra step and skip drops by one, so the next comparison uses
                        // inner index i+2 against the next outer index. With outer "Æ" and inner
                        // "ae", i reaches 2 and the loop ends with a match.
                        if(jl == 'Æ' || jl == 'æ' || jl == 'Ǽ' || jl == 'ǽ') { // ligature AE
                            if(kln == 'e') {
                                // extra character
                                ++i;
                                --skip;
                                continue;
                            } else {
                                doesmatch = false;
                                break;
                            }
                        }
                        // Otherwise the outer character must fall in one of these Latin ranges of
                        // a-based letters; any other character ends this start position.
                        if(!(
                            (jl >= 'À' && jl <= 'Å') || (jl >= 'à' && jl <= 'å') 
                            || (jl >= 'Ā' && jl <= 'ą') 
                            || (jl >= 'Ǎ' && jl <= 'ǎ')
                            || (jl >= 'Ǔ' && jl <= 'ǡ')
                            || (jl >= 'Ǻ' && jl <= 'ǻ')
                            || (jl >= 'Ȁ' && jl <= 'ȃ')
                            ))
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'b') {
                        if(jl != 'ß') {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'e') {
                        if(!(
                            (jl >= 'È' && jl <= 'Ë') || (jl >= 'è' && jl <= 'ë') 
                            || (jl >= 'Ē' && jl <= 'ě') 
                            || (jl >= 'Ȅ' && jl <= 'ȇ')
                            || (jl >= 'Ȩ' && jl <= 'ȩ') 
                            ))
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'i') {
                        // The IJ ligature needs 'i' followed by 'j' in the search string and
                        // consumes both, as the AE ligature does. An 'i' that is last or is
                        // followed by anything else fails on it.
                        if(jl == 'Ĳ' || jl == 'ĳ') {
                            if(kln == 'j') {
                                ++i;
                                --skip;
                                continue;
                            }
                            doesmatch = false;
                            break;
                        } else if(!(
                            (jl >= 'Ì' && jl <= 'Ï') || (jl >= 'ì' && jl <= 'ï') 
                            || (jl >= 'Ĩ' && jl <= 'ı')
                            || (jl >= 'Ǐ' && jl <= 'ǐ') 
                            || (jl >= 'Ȉ' && jl <= 'ȋ')
                            ))
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'j') {
                        // match a letter j to Ĵ and ĵ
                        if(!(jl == 'Ĵ' || jl == 'ĵ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'k') {
                        if(!(jl >= 'Ķ' && jl <= 'ĸ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'l') {
                        if(!(jl >= 'Ĺ' && jl <= 'ł')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'm') {
                        // The micro sign satisfies 'm' only when 'u' follows in the search string,
                        // consuming both; every other non-ASCII character fails an 'm'.
                        if(jl == 'µ') {
                            if(kln == 'u') {
                                // extra character
                                ++i;
                                --skip;
                                continue;
                            } else {
                                doesmatch = false;
                                break;
                            }
                        }
                        doesmatch = false;
                        break;
                    } else if(kl == 'n') {
                        if(!(
                            (jl >= 'Ń' && jl <= 'ŋ')
                            || (jl == 'ñ' || jl == 'Ñ')
                            ))
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'o') {
                        // The OE ligature consumes "oe" from the search string the same way; an
                        // 'o' followed by anything else does not match it.
                        if(jl == 'Œ' || jl == 'œ') {
                            if(kln == 'e') {
                                // extra character
                                ++i;
                                --skip;
                                continue;
                            } else {
                                doesmatch = false;
                                break;
                            }
                        }
                        if(!(
                            (jl >= 'Ò' && jl <= 'Ö') || (jl >= 'ò' && jl <= 'ö')
                            || (jl == 'º' || jl == '°' || jl == 'Ø' || jl == 'ø' || jl == 'º' || jl == '°') 
                            || (jl >= 'Ō' && jl <= 'ő')
                            || (jl >= 'Ǒ' && jl <= 'ǒ')
                            || (jl >= 'Ǫ' && jl <= 'ǫ')
                            || (jl >= 'Ȍ' && jl <= 'ȏ') 
                            || (jl >= 'Ȫ' && jl <= 'ȱ') 
                            ))
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'r') {
                        if(!(jl >= 'Ŕ' && jl <= 'ř')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 's') {
                        // 'ß' stands for "ss" when the next search character is also 's',
                        // consuming both; otherwise it still matches a single 's' through the
                        // check below. Searching "strasse" in "Straße": 's','t','r','a' match on
                        // the ASCII path, 'ß' consumes "ss", and 'e' then matches at outer index
                        // 5.
                        if(jl == 'ß' && kln == 's') {
                            // extra character
                            ++i;
                            --skip;
                            continue;
                        } 
                        if(!(
                            (jl >= 'Ś' && jl <= 'š')
                            || jl == 'ß')) 
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 't') {
                        if(!(jl >= 'Ţ' && jl <= 'ŧ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'u') {
                        // Besides the accented u forms, the micro sign alone also matches 'u'.
                        if(!(
                            (jl >= 'Ù' && jl <= 'Ü')
                            || (jl >= 'ù' && jl <= 'ü')
                            || jl == 'µ'
                            || (jl >= 'Ũ' && jl <= 'ų')
                            || (jl >= 'Ǔ' && jl <= 'ǜ')
                            || (jl >= 'Ȕ' && jl <= 'ȗ')
                            ))
                        {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'w') {
                        if(!(jl >= 'Ŵ' && jl <= 'ŵ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'y') {
                        if(!(jl >= 'Ŷ' && jl <= 'Ÿ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'z') {
                        if(!(jl >= 'Ź' && jl <= 'ſ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'c') {
                        if(!(jl == 'Ç' || jl == 'ç' || (jl >= 'Ć' && jl <= 'č'))) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'd') {
                        if(!(jl >= 'Ď' && jl <= 'đ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'g') {
                        if(!(jl >= 'Ĝ' && jl <= 'ģ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'h') {
                        if(!(jl >= 'Ĥ' && jl <= 'ħ')) {
                            doesmatch = false;
                            break;
                        }
                    } else if(kl == 'p' || kl == 'q' || kl == 'v' || kl == 'x' || kl == 'f') {
                        // no interpretation
                        doesmatch = false;
                        break;
                    } else {
                        // Any other inner character, such as a digit or other punctuation, matches
                        // a non-ASCII outer character only through the invariant-lowercase test
                        // above.
                        doesmatch = false;
                        break;
                    }
                }
                if(doesmatch) {  // override report of failing match, only return false if we really reach the end of the innerstring
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
