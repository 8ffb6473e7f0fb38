/*
 * Deserializes languages.json into typed records on first use and indexes them by language tag.
 * ByTag calls EnsureInit, which loads the file only while the cached dictionary is null, so later
 * reads reuse the same data. ToDictionary throws if two languages share a tag.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Zalsabex.Metadata
{
    /// <summary>
    /// JsonInclude makes System.Text.Json bind these public fields, which it skips by default. With
    /// default options, the JSON keys must match the field names' case exactly.
    /// </summary>
    public class LanguageConfigJson
    {
        [JsonInclude] public string name;
        [JsonInclude] public string display;
        [JsonInclude] public string native;
        [JsonInclude] public string[] scripts;
        [JsonInclude] public string tag;
        [JsonInclude] public string wikipedia;
        [JsonInclude] public bool beta;
    }

    public class LanguagesConfigJson
    {
        [JsonInclude] public int version;
        [JsonInclude] public LanguageConfigJson[] languages;
    }

    public static class LanguagesConfig
    {
        private static Dictionary<string, LanguageConfigJson> _languagesByTag;
        private static LanguagesConfigJson _configJson;

        public static void EnsureInit()
        {
            if (_languagesByTag == null)
            {
                _configJson = JsonSerializer.Deserialize<LanguagesConfigJson>(File.ReadAllText(AppEnvironment.PathForResource("languages.json", false)));
                _languagesByTag = _configJson.languages.ToDictionary(x => x.tag);
            }
        }

        public static Dictionary<string, LanguageConfigJson> ByTag
        {
            get
            {
                EnsureInit();
                return _languagesByTag;
            }
        }
    }
}
