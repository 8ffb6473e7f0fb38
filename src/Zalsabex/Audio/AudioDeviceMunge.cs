/*
 * Maps raw device strings to display manufacturer and model names: a type, manufacturer text,
 * model text, description text and an optional "vvvv:pppp" USB id. GetBranding calls the public
 * GetManufacturer and GetModel. Each of those runs its own rule chain (__GetManufacturer or
 * __GetModel), then records the exact input in a visited set of its own, so a result is written to
 * the debug log only the first time that input is seen. Both chains go in the same broad order:
 * type shortcuts, then the USB vendor/product table parsed by ExtractUsbId, then text matches on
 * lowercased copies of the inputs. The first rule that matches returns, so the order of the checks
 * decides which name wins.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Linq;

namespace Zalsabex.Audio
{
    public static class AudioDeviceMunge
    {
        /// <summary>
        /// Returns null only when both lookups give null. Otherwise either key may still be null,
        /// since the two names come from separate rule chains and one can match without the other.
        /// </summary>
        public static AudioDeviceBranding GetBranding(AudioDeviceMungeType type, string raw_manufacturer, string raw_model, string raw_descname, string usb_id)
        {
            var m1 = AudioDeviceMunge.GetManufacturer(type, raw_manufacturer, raw_model, raw_descname, usb_id);
            string m2 = AudioDeviceMunge.GetModel(type, raw_manufacturer, raw_model, raw_descname, usb_id);
            if(m1 != null || m2 != null)
                return new AudioDeviceBranding { ManufacturerKey = m1, ModelKey = m2 };
            return null;
        }
        public static string GetManufacturer(AudioDeviceMungeType type, string raw_manufacturer, string raw_model, string raw_descname, string usb_id)
        {
            // The rule chain runs outside the lock, because only the shared visited set needs
            // guarding: HashSet is not safe for concurrent writers.
            var retval = __GetManufacturer(type, raw_manufacturer, raw_model, raw_descname, usb_id);

            lock(__manufacturer_visited)
            {
                // Add returns false for an input already seen, so each distinct combination of the
                // five arguments is logged once per process. MungeInfo decides equality, and there
                // a null string and an empty string count as different inputs.
                if(__manufacturer_visited.Add(new AudioDeviceMunge.MungeInfo(type, raw_manufacturer, raw_model, raw_descname, usb_id)))
                    Eldelin.Debug.WriteDebug("AudioDeviceMunge.GetManufacturer(AudioDeviceType.{0}, \"{1}\", \"{2}\", \"{3}\", \"{4}\") => {5};", type, raw_manufacturer, raw_model, raw_descname, usb_id, retval == null ? "(null)" : ("\"" + retval + "\""));
            }

            return retval;

        }
        public static string GetModel(AudioDeviceMungeType type, string raw_manufacturer, string raw_model, string raw_descname, string usb_id)
        {
            // Same pattern as GetManufacturer but with its own set, so a given input is logged
            // once for each of the two methods.
            var retval = __GetModel(type, raw_manufacturer, raw_model, raw_descname, usb_id);

            lock(__model_visited)
            {
                if(__model_visited.Add(new AudioDeviceMunge.MungeInfo(type, raw_manufacturer, raw_model, raw_descname, usb_id)))
                    Eldelin.Debug.WriteDebug("AudioDeviceMunge.GetModel(AudioDeviceType.{0}, \"{1}\", \"{2}\", \"{3}\", \"{4}\") => {5};", type, raw_manufacturer, raw_model, raw_descname, usb_id, retval == null ? "(null)" : ("\"" + retval + "\""));
            }

            return retval;
        }

        /// <summary>
        /// Each set keeps every distinct input ever passed to its method for the life of the
        /// process, and each is locked on itself.
        /// </summary>
        private static HashSet<AudioDeviceMunge.MungeInfo> __model_visited = new HashSet<AudioDeviceMunge.MungeInfo>();
        private static HashSet<AudioDeviceMunge.MungeInfo> __manufacturer_visited = new HashSet<AudioDeviceMunge.MungeInfo>();

        /// <summary>
        /// Value key for the visited sets: the five arguments of one lookup, compared field by
        /// field.
        /// </summary>
        private class MungeInfo
        {
            public AudioDeviceMungeType Type;
            public string RawManufacturer;
            public string RawModel;
            public string RawDescName;
            public string UsbId;
            public MungeInfo(AudioDeviceMungeType type, string raw_manufacturer, string raw_model, string raw_descname, string usb_id)
            {
                Type = type;
                RawManufacturer = raw_manufacturer;
                RawModel = raw_model;
                RawDescName = raw_descname;
                UsbId = usb_id;
            }
            /// <summary>
            /// XORs the field hashes with null strings mapped to empty ones, which keeps equal
            /// objects on equal hashes. Equals still tells null from "", so those two inputs share
            /// a hash but stay separate entries.
            /// </summary>
            public override int GetHashCode()
            {
                return
                    Type.GetHashCode() ^
                    (RawManufacturer ?? "").GetHashCode() ^
                    (RawModel ?? "").GetHashCode() ^
                    (RawDescName ?? "").GetHashCode() ^
                    (UsbId ?? "").GetHashCode();
            }
            public override bool Equals(object o)
            {
                var munge = o as AudioDeviceMunge.MungeInfo;
                if(munge == null)
                    return false;
                // String == compares by value, and two nulls are equal.
                return 
                    munge.Type == Type &&
                    munge.RawManufacturer == RawManufacturer &&
                    munge.RawModel == RawModel &&
                    munge.RawDescName == RawDescName &&
                    munge.UsbId == UsbId;
            }

        }

        /// <summary>
        /// Splits an id such as "12AB:0034" into the lowercased vendor "12ab" and product "0034".
        /// Both outputs are null when the id is null or is not exactly two four-character parts,
        /// e.g. "12ab:34" or "12ab:0034:01", so every later vendor comparison simply fails.
        /// </summary>
        private static void ExtractUsbId(string usb_id, out string usb_vendor, out string usb_product)
        {
            if(usb_id == null)
            {
                usb_vendor = usb_product = null;
                return;
            }

            // Lowercasing first lets the later checks use lowercase hex literals whatever the case
            // of the input.
            var terms = usb_id.ToLower().Split(':');
            if(terms.Length != 2 || terms[0].Length != 4 || terms[1].Length != 4)
            {
                usb_vendor = usb_product = null;
                return;
            }
            
            usb_vendor = terms[0].Trim();
            usb_product = terms[1].Trim();
        }


        /// <summary>
        /// Builds the display model in this order. Normal passes raw_model through, and AirPlay
        /// with no manufacturer tries name prefixes. Four fixed types also pass raw_model through.
        /// Any other type, including AirPlay with a manufacturer, then goes through the USB table,
        /// and finally Local alone tries text rules. Returns null when nothing matches.
        /// </summary>
        private static string __GetModel(AudioDeviceMungeType type, string raw_manufacturer, string raw_model, string raw_descname, string usb_id)
        {
            if(type == AudioDeviceMungeType.Normal)
                return raw_model;

            // Null-safe lowercased copies for case-insensitive matching; rules that need exact
            // case test the raw strings instead.
            string mlower = (raw_model ?? "").ToLower();
            string dlower = (raw_descname ?? "").ToLower();
            string rlower = (raw_manufacturer ?? "").ToLower();

            string usb_vendor, usb_product;
            ExtractUsbId(usb_id, out usb_vendor, out usb_product);

            // Prefixes are tested on both model and description, and this branch returns raw_model
            // when none match, so these devices never reach the USB or text rules. For example,
            // the model "A5_Kitchen" lowers to "a5_kitchen" and gives "A5".
            if(type == AudioDeviceMungeType.AirPlay && raw_manufacturer == null)
            {
                if(mlower.StartsWith("a7_", StringComparison.Ordinal) || dlower.StartsWith("a7_", StringComparison.Ordinal))
                    return "A7";
                if(mlower.StartsWith("a5_", StringComparison.Ordinal) || dlower.StartsWith("a5_", StringComparison.Ordinal))
                    return "A5";
                if(mlower.StartsWith("z2_", StringComparison.Ordinal) || dlower.StartsWith("z2_", StringComparison.Ordinal))
                    return "Z2";
                if(mlower.StartsWith("t7_", StringComparison.Ordinal) || dlower.StartsWith("t7_", StringComparison.Ordinal))
                    return "T7";
                if(mlower.StartsWith("appletv", StringComparison.Ordinal) || dlower.StartsWith("appletv", StringComparison.Ordinal))
                    return "Apple TV";

                return raw_model;
            }

            // These four types keep raw_model unchanged and skip the USB and text rules; their
            // manufacturer comes from fixed names in __GetManufacturer.
            if(type == AudioDeviceMungeType.Welratra)
                return raw_model;
            if(type == AudioDeviceMungeType.Galvelin)
                return raw_model;
            if(type == AudioDeviceMungeType.Valbedor)
                return raw_model;
            if(type == AudioDeviceMungeType.Squeezebox)
                return raw_model;

            // USB Destinations
            if(usb_vendor == "1cba")
            {
                // Within each vendor block only a known product returns. An unknown product from a
                // known vendor falls through to the next checks, and for Local to the text rules.
                if(usb_product == "0021")
                    return "Explorer2";
                if(usb_product == "0031")
                    return "Explorer2";
            }
            if(usb_vendor == "1e8c")
            {
                if(usb_product == "0004") return "Paganini Clock Plus";
                if(usb_product == "0002") return "Debussy";
                if(usb_product == "0004") return "Scarlatti Clock Plus";
                if(usb_product == "0006") return "Vivaldi DAC";
                if(usb_product == "0008") return "Vivaldi Upsampler";
                if(usb_product == "000a") return "Rossini DAC";
                if(usb_product == "000c") return "Rossini Player";
                if(usb_product == "0010") return "Vivaldi Upsampler Plus";
            }
            if(usb_vendor == "2522")
            {
                // For these products the USB id picks the base name and the lowercased model text
                // picks the variant: any model containing "infinit" gets the longer name.
                if(usb_product == "0018")
                {
                    if(mlower.Contains("infinit"))
                        return "Geek Out V2 Infinity";
                    else
                        return "Geek Out V2";
                }
                if(usb_product == "001a")
                {
                    if(mlower.Contains("infinit"))
                        return "Geek Out V2+ Infinity";
                    else
                        return "Geek Out V2+";
                }
                if(usb_product == "0012")
                {
                    if(mlower.Contains("infinit"))
                        return "Vi DAC Infinity";
                    else
                        return "Vi DAC";
                }
                if(usb_product == "0009")
                {
                    // Both infinity spellings are tested before plain "pulse x", which each of
                    // them contains, and both give the same result. With no "pulse x" at all the
                    // plain name is returned.
                    if(mlower.Contains("pulse x∞"))
                        return "Pulse X Infinity";
                    else if(mlower.Contains("pulse x infinit"))
                        return "Pulse X Infinity";
                    else if(mlower.Contains("pulse x"))
                        return "Pulse X";
                    else
                        return "Pulse";
                }
            }
            if(usb_vendor == "05ac" && usb_product == "1107")
                return "Thunderbolt Display";
            if(usb_vendor == "21b4")
            {
                if(usb_product == "0081") return "DragonFly";
                if(usb_product == "0082") return "DragonFly Red";
                if(usb_product == "0083") return "DragonFly Black";
            }
            if(usb_vendor == "1511")
            {
                if(usb_product == "0037") return "VEGA";
                if(usb_product == "0036") return "VEGA";
            }
            if(usb_vendor == "2772")
            {
                if(usb_product == "0226")  return "DAC Box DS2 Ultra";
                if(usb_product == "0227")   return "Pre Box DS2 Digital";
                if(usb_product == "0221") return "Pre Box RS Digital";
                if(usb_product == "0230") return "Pre Box S2 Digital";
                if(usb_product == "0224")   return "MaiA DS2";
            }
            if(usb_vendor == "20b1" && usb_product == "3093") return "Nyquist";
            if(usb_vendor == "0d8c" && usb_product == "0082") return "EGG";
            if(usb_vendor == "27ac" && usb_product == "1050") return "LS50 Wireless";

            // Local devices
            if(type == AudioDeviceMungeType.Local)
            {
                // These text rules run only for Local. They match model or manufacturer text, with
                // descname used only for Valbedor, Mytek and exasound.
                if(mlower.Contains("snd_allo_digione") || rlower.Contains("snd_allo_digione")) return "DigiOne";
                if(mlower.Contains("bossdac") || rlower.Contains("bossdac")) return "Boss DAC";
                // "pianodacplus" must come before "pianodac", which it contains, or a model such
                // as "snd_rpi_pianodacplus" would get the shorter name.
                if(mlower.Contains("pianodacplus") || rlower.Contains("pianodacplus")) return "Piano 2.1";
                if(mlower.Contains("pianodac") || rlower.Contains("pianodac")) return "Piano";

                // Exact, case-sensitive comparisons on the raw strings; a model not in this list
                // falls through to the later rules.
                if(raw_manufacturer == "Chord Electronics Ltd")
                {
                    if(raw_model == "Hugo2") return "Hugo 2";
                    if(raw_model == "Dave") return "Dave";
                    if(raw_model == "Hugo") return "Hugo";
                    if(raw_model == "HugoTT") return "Hugo TT";
                    if(raw_model == "Mojo") return "Mojo";
                    if(raw_model == "Blu2") return "Blu Mk. 2";
                }

                // The gate accepts either field, but the variant is read only from the model. A
                // match on the manufacturer alone, with no variant in the model, falls through.
                if(mlower.Contains("hifiberry") || rlower.Contains("hifiberry"))
                {
                    if(mlower.Contains("dac+")) return "DAC+";
                    if(mlower.Contains("amp+")) return "Amp+";
                    if(mlower.Contains("digi+")) return "Digi+";
                }

                if(mlower.Contains("iqaudio") || rlower.Contains("iqaudio"))
                {
                    if(mlower.Contains("iqaudiodac")) return "DAC/DigiAMP";
                }

                /*  MORE INFO:: Explorer², ID28, ID29, 800 Series, Prime and Director are all branded as "Valbedor" in their USB serial, so we need a
                    special case to pull out the name and create a "device model". */
                if(mlower.StartsWith("valbedor", StringComparison.Ordinal) || rlower.StartsWith("valbedor", StringComparison.Ordinal))
                {
                    // Case-sensitive Contains on the raw strings, model before description. The
                    // superscript form is tested before the plain name it contains.
                    if (raw_model != null && raw_model.Contains("Explorer²"))  return "Explorer2";
                    if (raw_model != null && raw_model.Contains("Explorer"))   return "Explorer";
                    if (raw_model != null && raw_model.Contains("ID28"))       return "ID28";
                    if (raw_model != null && raw_model.Contains("ID29"))       return "ID29";
                    if (raw_model != null && raw_model.Contains("800 Series")) return "800 Series";
                    if (raw_model != null && raw_model.Contains("Prime"))      return "Prime";
                    if (raw_model != null && raw_model.Contains("Director"))   return "Director";
                    if (raw_descname != null && raw_descname.Contains("Explorer²"))  return "Explorer2";
                    if (raw_descname != null && raw_descname.Contains("Explorer"))   return "Explorer";
                    if (raw_descname != null && raw_descname.Contains("ID28"))       return "ID28";
                    if (raw_descname != null && raw_descname.Contains("800 Series")) return "800 Series";
                    if (raw_descname != null && raw_descname.Contains("ID29"))       return "ID29";
                    if (raw_descname != null && raw_descname.Contains("Prime"))      return "Prime";
                    if (raw_descname != null && raw_descname.Contains("Director"))   return "Director";

                    // Any Valbedor match ends here, giving null when no product name is found.
                    // Later rules never see it.
                    return null;
                }

                // Unlike the block above, finding no variant here falls through to the following
                // rules.
                if (mlower.Contains("mytek") || rlower.Contains("mytek"))
                {
                    if (raw_model != null && raw_model.Contains("Stereo 192-dsd DAC")) return "Stereo192-DSD DAC";
                    if (raw_model != null && raw_model.Contains("Manhattan")) return "The Manhattan";
                    if (raw_descname != null && raw_descname.Contains("Stereo 192-dsd DAC")) return "Stereo192-DSD DAC";
                    if (raw_descname != null && raw_descname.Contains("Manhattan")) return "The Manhattan";
                }

                // Three separate gates keep the two more specific model texts ahead of the plain
                // one, since both contain "dragonfly".
                if(mlower.Contains("audioquest") || rlower.Contains("audioquest"))
                {
                    if(mlower.Contains("dragonfly red")) return "DragonFly Red";
                }
                if(mlower.Contains("audioquest") || rlower.Contains("audioquest"))
                {
                    if(mlower.Contains("dragonfly black")) return "DragonFly Black";
                }
                if(mlower.Contains("audioquest") || rlower.Contains("audioquest"))
                {
                    if(mlower.Contains("dragonfly")) return "DragonFly";
                }
                if(mlower.Contains("didit") || rlower.Contains("didit"))
                {
                    if(mlower.Contains("dac212")) return "DAC212";
                }
                // This gate also accepts the description, and each variant code is looked for in
                // the description and the model. The first listed code found wins.
                if(mlower.Contains("exasound") || dlower.Contains("exasound") || rlower.Contains("exasound"))
                {
                    if(dlower.Contains("e12") || mlower.Contains("e12")) return "e12";
                    if(dlower.Contains("e18") || mlower.Contains("e18")) return "e18";
                    if(dlower.Contains("e20") || mlower.Contains("e20")) return "e20";
                    if(dlower.Contains("e22") || mlower.Contains("e22")) return "e22";
                    if(dlower.Contains("e28") || mlower.Contains("e28")) return "e28";
                    if(dlower.Contains("e32") || mlower.Contains("e32")) return "e32";
                    if(dlower.Contains("e38") || mlower.Contains("e38")) return "e38";
                }
            }
            
            // Also reached by every non-Local type that passed the USB table without a match.
            return null;
        }

        /// <summary>
        /// Builds the display manufacturer. Four fixed types return constant names at once, and
        /// Normal passes raw_manufacturer through. For the rest, a known USB vendor decides alone
        /// whatever the product. Then come AirPlay prefixes, then text rules that, unlike the model
        /// chain, run for every remaining type. Returns null when nothing matches.
        /// </summary>
        private static string __GetManufacturer(AudioDeviceMungeType type, string raw_manufacturer, string raw_model, string raw_descname, string usb_id)
        {
            if(type == AudioDeviceMungeType.Galvelin)
                return "Galvelin";
            if(type == AudioDeviceMungeType.Welratra)
                return "Welratra";
            if(type == AudioDeviceMungeType.Valbedor)
                return "Valbedor";
            if(type == AudioDeviceMungeType.Squeezebox)
                return "Logitech";

            if(type == AudioDeviceMungeType.Normal)
                return raw_manufacturer;

            string mlower = (raw_model ?? "").ToLower();
            string rlower = (raw_manufacturer ?? "").ToLower();
            string dlower = (raw_descname ?? "").ToLower();

            string usb_vendor, usb_product;
            ExtractUsbId(usb_id, out usb_vendor, out usb_product);

            // The vendor alone decides here, so a known vendor gives a manufacturer even when
            // __GetModel finds no model for its product.
            if(usb_vendor == "1cba")
                return "Valbedor";
            if(usb_vendor == "1e8c")
                return "dCS";
            if(usb_vendor == "2522")
                return "LH Labs";
            if(usb_vendor == "05ac")
                return "Apple";
            if(usb_vendor == "21b4")
                return "AudioQuest";
            if(usb_vendor == "1511")
                return "Auralic";
            if(usb_vendor == "2772")
                return "Pro-Ject Audio Systems";
            if(usb_vendor == "20b1")
                return "Brinkmann";
            if(usb_vendor == "0d8c")
                return "Galvelin";
            if(usb_vendor == "27ac")
                return "Galvelin";

            // Same prefixes as the model chain, but here finding no match falls through to the
            // general text rules instead of returning.
            if(type == AudioDeviceMungeType.AirPlay && raw_manufacturer == null)
            {
                if(mlower.StartsWith("a7_", StringComparison.Ordinal) || dlower.StartsWith("a7_", StringComparison.Ordinal))
                    return "Bowers & Wilkins";
                if(mlower.StartsWith("a5_", StringComparison.Ordinal) || dlower.StartsWith("a5_", StringComparison.Ordinal))
                    return "Bowers & Wilkins";
                if(mlower.StartsWith("z2_", StringComparison.Ordinal) || dlower.StartsWith("z2_", StringComparison.Ordinal))
                    return "Bowers & Wilkins";
                if(mlower.StartsWith("t7_", StringComparison.Ordinal) || dlower.StartsWith("t7_", StringComparison.Ordinal))
                    return "Bowers & Wilkins";
                if(mlower.StartsWith("apple", StringComparison.Ordinal) || dlower.StartsWith("apple", StringComparison.Ordinal))
                    return "Apple TV";
            }
            
            // StartsWith tests need the name at the start of the text, while the Contains tests
            // below match anywhere. Since the first hit returns, the order of these lines decides
            // the result.
            if(mlower.StartsWith("apple", StringComparison.Ordinal) || rlower.StartsWith("apple", StringComparison.Ordinal))
                return "Apple";
            if(mlower.StartsWith("valbedor", StringComparison.Ordinal) || rlower.StartsWith("valbedor", StringComparison.Ordinal))
                return "Valbedor";

            if(mlower.StartsWith("linn", StringComparison.Ordinal) || rlower.StartsWith("linn", StringComparison.Ordinal))
                return "Linn";
            if(mlower.Contains("ps audio") || rlower.Contains("ps audio"))
                return "PS Audio";

            if(mlower.StartsWith("mytek", StringComparison.Ordinal) || rlower.StartsWith("mytek", StringComparison.Ordinal))
                return "Mytek Digital";

            // All four markers give the same name, so their order does not matter here, unlike in
            // __GetModel.
            if(mlower.Contains("snd_allo_digione") || rlower.Contains("snd_allo_digione")) return "Allo";
            if(mlower.Contains("bossdac") || rlower.Contains("bossdac")) return "Allo";
            if(mlower.Contains("pianodacplus") || rlower.Contains("pianodacplus")) return "Allo";
            if(mlower.Contains("pianodac") || rlower.Contains("pianodac")) return "Allo";

            // Exact, case-sensitive comparison, unlike the lowercased tests around it.
            if(raw_manufacturer == "Chord Electronics Ltd") return "Chord";
            if(mlower.Contains("hifiberry") || rlower.Contains("hifiberry")) return "HiFiBerry";
            if(mlower.Contains("iqaudio") || rlower.Contains("iqaudio")) return "IQaudIO";

            if(mlower.Contains("audioquest") || rlower.Contains("audioquest")) return "AudioQuest";
            if(mlower.Contains("soulution") || rlower.Contains("soulution")) return "Soulution";
            if(mlower.Contains("exasound") || rlower.Contains("exasound")) return "exaSound Audio Design";
            if(mlower.Contains("didit") || rlower.Contains("didit")) return "DiDiT";
            // The trailing space means the letters must be followed by a space, so text such as
            // "msbx" does not match.
            if(mlower.Contains("msb ") || rlower.Contains("msb ")) return "MSB";
            if(mlower.Contains("apple inc.") || rlower.Contains("apple inc.")) return "Apple";

            return null;
        }        

    }
}
