/*
 * Extension classes that surface members of MetadataLocalization, LocalizedDescriptionText and
 * LocalizedDescriptionContainer under snake_case names, using the Extension, ExposeMethod and
 * ExposeProperty attributes; the plain static methods add values the models do not hold directly.
 * The container methods turn the selected blob's text into a BrooDocument and hand it to a
 * callback synchronously.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models
{
    [Extension(typeof (MetadataLocalization))]
    [ExposeMethod("update_language_preferences", "UpdateLanguagePreferences")]
    [ExposeMethod("update_content_preferences", "UpdateContentPreferences")]
    [ExposeMethod("get_native_language_name", "GetNativeDisplayNameByTag")]
    [ExposeMethod("get_source_display_name", "GetSourceDisplayName")]
    public static class brooexposure_MetadataLocalization
    {
        /// <summary>
        /// Returns the ContentPreferences list itself, which is the cached static list on
        /// MetadataLocalization and not a copy.
        /// </summary>
        public static List<string> property_get_editorial_content_settings(this MetadataLocalization localization)
        {
            return localization.ContentPreferences;
        }
    }

    [Extension(typeof (LocalizedDescriptionText))]
    [ExposeProperty("language", "Language")]
    [ExposeProperty("source", "Source")]
    [ExposeProperty("author", "Author")]
    [ExposeProperty("source_url", "SourceUrl")]
    public static class brooexposure_BROKERLocalizedDescriptionText
    {
        public static string property_get_blob_title(this LocalizedDescriptionText ltl)
        {
            // Takes the text after the last '/' of SourceUrl, turns underscores into spaces, then
            // URL-decodes it, so ".../wiki/Foo_Bar%27s" gives "Foo Bar's"; with no '/' the whole
            // string is used because LastIndexOf returns -1.
            return Zalsabex.UrlEncoding.Decode(ltl.SourceUrl.Substring(ltl.SourceUrl.LastIndexOf('/') + 1).Replace("_", " "));
        }
    }

    [Extension(typeof (LocalizedDescriptionContainer))]
    [ExposeProperty("images", "Images")]
    [ExposeProperty("selected_blob", "SelectedBlob")]
    [ExposeProperty("blobs", "Blobs")]
    public static class brooexposure_BROKERLocalizedDescriptionContainer
    {
        public static void method_get_broo_document(this LocalizedDescriptionContainer container, System.Action<MarkdownConverter.BrooDocument> cb)
        {
            MarkdownConverter.BrooDocument doc;
            // Sources whose name starts with "Rovi" are converted as plain text; every other
            // source is parsed as markdown.
            if (container.SelectedBlob.Source.StartsWith("Rovi", StringComparison.Ordinal))
                doc = MarkdownConverter.ConvertTextToBroo(container.SelectedBlob.Text);
            else
                doc = MarkdownConverter.ConvertMarkdownToBroo(container.SelectedBlob.Text, true);
            cb.Invoke(doc);
        }

        public static void method_update_selected_blob(this LocalizedDescriptionContainer container, string lang, string source, System.Action<MarkdownConverter.BrooDocument> cb)
        {
            // Enumerable.First throws when no blob matches both language and source, so
            // SelectedBlob keeps its old value and the callback never runs.
            container.SelectedBlob = System.Linq.Enumerable.First(container.Blobs, x => (x.Language == lang) && (x.Source == source));
            MarkdownConverter.BrooDocument doc;
            // Same conversion choice as method_get_broo_document, applied to the newly selected
            // blob.
            if (container.SelectedBlob.Source.StartsWith("Rovi", StringComparison.Ordinal))
                doc = MarkdownConverter.ConvertTextToBroo(container.SelectedBlob.Text);
            else
                doc = MarkdownConverter.ConvertMarkdownToBroo(container.SelectedBlob.Text, true);
            cb.Invoke(doc);
        }
    }
}
