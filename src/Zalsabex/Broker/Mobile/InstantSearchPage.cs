/*
 * Turns a query string into an instant search page. Autocomplete parameters are assembled once
 * when Build runs and are captured by a single builder. The builder runs the unified autocomplete
 * call and returns a group: metadata objects for the results, followed by a JSON list of the
 * results localized to the UI language. A failed call aborts the page.
 */
using Base;
using Zalsabex.JSONExtensions;
using System.Linq;
using Eldelin.Broker.Mobile;


namespace Zalsabex.Broker.Mobile
{
    public static class InstantSearchPage
    {
        static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/instantsearch", "roonmobiledebug");

        public static Page
        Build(Context cx, string q, string cancelKey, BrowseSettings settings)
        {
            Log.WriteInfo("InstantSearch");

            // At most 10 results are requested, hidden items are included only when the browse
            // settings allow it, and the caller's cancel key is passed straight through.
            var ps = new Zalsabex.Broker.Api.AutocompleteParameters()
            {
                ProfileId = cx.ProfileId,
                Terms = q,
                MaxCount = 10,
                IncludeHidden = settings.IncludeHiddenItems,
                CancelKey = cancelKey,
            };

            Log.WriteInfo("build instant search page");

            return new Page("instantsearch",
                            new PageItem[] {
                                new Builder(async () => {
                                    var result = await cx.Api.Library.UnifiedAutocomplete(ps);
                                    if (result.IsSuccess)
                                    {
                                        var items = new JDictionary() {
                                            { "items", result.Value.AutocompleteResults
                                                           .Select(x => x.AutocompleteResultToApi(settings.UiLanguage))
                                                           .AsJList() }
                                        };
                                        // The metadata objects go into the group at default
                                        // priority, ahead of the results fragment that refers to
                                        // the same autocomplete results.
                                        return new Group(
                                                result.Value.AutocompleteResults
                                                    .ToApiMetadataObjects(cx, settings, Priority.Default), 
                                                new Json("page.instantsearch.results", items)
                                                );
                                    } else {
                                        return new Abort();
                                    }
                                }),
                            }
            );
        }
    }
}
