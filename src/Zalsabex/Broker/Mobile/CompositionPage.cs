/*
 * Builds the mobile page for one composition: the page holds a single deferred builder that
 * fetches the work in basic mode and turns it into a group of named fragments. On success these
 * are composer metadata, the composition object, an info dictionary, description and parts,
 * localized descriptions from a nested builder, and the onebox group from BuildOneboxes. A
 * NotFound status yields a not-found page, and any other failure yields an error fragment. Each
 * onebox builder issues its own library call with the current profile.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.JSONExtensions;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
	public static class CompositionPage
	{
		public static Page Build(Context cx, long workid, BrowseSettings settings)
		{
			// The UI language and the dictionary instance are captured here so the closures below
			// can localize the period and form.
			string ui_language = settings.UiLanguage;
			var localDict = LocalizationDict.Instance;

			return new Page("page.composition", new Builder[] {
				new Builder(async () => {

					Log.WriteInfo($"GetWork {workid}");
					// The basic mode is requested, so the page shows the stored copy of the work
					// without starting streaming lookups.
					var work_result = await cx.Api.Library.GetWork(new Zalsabex.Broker.Api.WorkLink(Zalsabex.Broker.Modules.Core.Api, workid), Zalsabex.Broker.Api.GetWorkMode.Basic);
					Log.WriteInfo("    result " + work_result.Status);
					if (work_result.IsSuccess)
					{
						var work = work_result.Value;

						// Empty fragments stand in for a missing description or empty parts, so
						// those keys are still emitted. The nested Builder entries only run their
						// lookups when they are themselves evaluated.
						var columns = new PageItem[] {
							work.Composers.ToApiMetadataObjects(cx, settings, Priority.First),
							new Json("object.composition", work.WorkLiteToApi(cx, settings), id: work.WorkId.TinySooidToApi(), priority: Priority.First),
							new Json("page.composition.info", new JDictionary()
							{
								{ "compositionId", work.WorkId.TinySooidToApi() },
								{ "lengthSeconds", work.LengthSeconds },
								{ "period", localDict.LookupLocalizedPeriod(ui_language, work.Period) },	// may be null
								{ "form", localDict.LookupLocalizedForm(ui_language, work.Form) },		// may be null
								{ "compositionStartDate", work.CompositionStartDate.NullDateToApi() },	// may be null
								{ "compositionEndDate", work.CompositionEndDate.NullDateToApi() },		// may be null
								{ "isClassical", work.Composers.Any(x => x.IsClassicalComposer) },
								{ "tags", work.Tags.Select(tag => new JDictionary {
									{ "tagId", tag.TagId.ToString() },
									{ "name", tag.Name.ToString() }
								}).AsJList() }
							}, id: null, priority: Priority.First),
							work.Description == null ? new Empty("page.composition.description") : new Json("page.composition.description", id: null, data: work.Description.DescriptionToApi(), priority: Priority.First), // PageControl for compatibility with pre V2.0
							work.Parts.Count > 0 ? new Json("page.composition.parts", work.Parts.WorkPartsToApi(), priority: Priority.First) : new Empty("page.composition.parts"),

							new Builder(async () => {
								// With no content sources configured, a single Empty is returned
								// instead of one fragment per source.
								if(settings == null || settings.LocalizationContentSources.Count == 0)
								{
									return new Empty("page.composition.descriptionv2");
								}
								else
								{
									// One call fetches the description blobs for every requested
									// source, and they are then matched per source below.
									var localized_description_result = await cx.Api.Library.GetLocalizedDescriptionText(work.ExternalWorkId, work.WorkId, "description", settings.LocalizationContentSources);
									List<Fragment> descriptions = new List<Fragment>();
									if(localized_description_result.IsSuccess)
									{
										foreach(var source in settings.LocalizationContentSources)
										{
											// Each entry has the form "source:language", split at
											// the first colon, so "xyz:fr" gives ("xyz", "fr"). An
											// entry with no colon makes IndexOf return -1, and
											// Substring(0, -1) then throws
											// ArgumentOutOfRangeException.
											var requested_source = (source.Substring(0, source.IndexOf(':')), source.Substring(source.IndexOf(':') + 1));
											// Only the blob fields are lowercased, so the
											// requested source and language must already be
											// lowercase to match.
											var item = localized_description_result.Value.Blobs.FirstOrDefault(x => x.Source.ToLower() == requested_source.Item1 && x.Language.ToLower() == requested_source.Item2);
											if(item != null)
											{
												// Priority follows the blob's position in the
												// returned list, not the order of the requested
												// sources: only the blob at index 0 gets
												// Priority.First.
												descriptions.Add(new Json("page.composition.descriptionv2." + source.ToLower(), item.LocalizedDescriptionTextToApi(), null, priority: localized_description_result.Value.Blobs.IndexOf(item) == 0 ? Priority.First : Priority.Default ));
											}
											else
											{
												descriptions.Add(new Empty("page.composition.descriptionv2." + source.ToLower()));
											}
										}
									}
									else
									{
										// When the lookup fails, each requested source still gets
										// its own Empty fragment, so the set of keys matches the
										// success case.
										foreach(var source in settings.LocalizationContentSources)
										{
											descriptions.Add(new Empty("page.composition.descriptionv2." + source.ToLower()));
										}
									}
							
									// Each Fragment is upcast so the list matches the PageItem
									// element type used by Group.
									return new Group(descriptions.Select(
										fragment => (PageItem)fragment
									).ToList());
								}
							}),
							BuildOneboxes(cx, work, settings),

						};

						return new Group(columns);
					}
					else
					{
						// Only NotFound maps to the not-found page, and every other failing status
						// produces an error fragment that carries the result.
						if (work_result.Status == Base.Status.NotFound)
						{
							return new NotFound("page.not_found", key: workid.TinySooidToApi());
						}

						return new ErrorFragment("page.unexpected_error", key: workid.TinySooidToApi(), result: work_result);
					}

				})
			});
		}
		
		/// <summary>
		/// Returns four independent builders, each fetching one ranked list for the work. Each
		/// wraps a success in a group of metadata objects plus a keyed listing, and falls back to
		/// an Empty under the same key.
		/// </summary>
		public static PageItem BuildOneboxes(Context cx, Zalsabex.Broker.Api.WorkLite work, BrowseSettings settings)
		{
			var columns = new PageItem[] {
				new Builder(async () => {
					var performers_result = await cx.Api.Library.GetOneBoxWorkTopConductors(work, cx.ProfileId);
					// A successful call that returns zero conductors also falls through to the
					// Empty fragment.
					if (performers_result.IsSuccess && performers_result.Value.Count > 0)
					{
						var performers = new PageItem[] {
							performers_result.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
							new Json("page.composition.top_conductors", new JDictionary()
							{
								{ "artists", performers_result.Value.Select(x => x.PerformerWithExtrasToApi()).AsJList() }
							})
	                    };
						return new Group(performers);
					}
					else {
						return new Empty("page.composition.top_conductors", null, null, null, performers_result);
					}
				}),
				
				new Builder(async () => {
					var works_result = await cx.Api.Library.GetOneBoxWorkTopPerformers(work, cx.ProfileId);
					if (works_result.IsSuccess && works_result.Value.Count > 0)
					{
						var works = new PageItem[] {	// Enable pagination within this group.
							works_result.Value.ToApiMetadataObjects(cx, settings, Priority.Default),	// Includes paging.
							new Json("page.composition.top_performers", new JDictionary()
							{
								{ "artists", works_result.Value.Select(x => x.PerformerWithExtrasToApi()).AsJList() }
							})

						};
                        return (Group)new Group(works);
					}
					else {
						return new Empty("page.composition.top_performers", null, null, null, works_result);
					}
				}),

				new Builder(async () => {
					var performers_result = await cx.Api.Library.GetOneBoxWorkTopEnsembles(work, cx.ProfileId);
					if (performers_result.IsSuccess && performers_result.Value.Count > 0)
					{
						var performers = new PageItem[] {
							performers_result.Value.ToApiMetadataObjects(cx, settings, Priority.Default),
							new Json("page.composition.top_ensembles", new JDictionary()
							{
								{ "artists", performers_result.Value.Select(x => x.PerformerWithExtrasToApi()).AsJList() }
							})
	                    };
                        return (Group)new Group(performers);
					}
					else {
						return new Empty("page.composition.top_ensembles", null, null, null, performers_result);
					}
				}),
				
				new Builder(async () => {
					var others_result = await cx.Api.Library.GetOneBoxWorkMoreForm(work, cx.ProfileId);
					// Unlike the three builders above, only success is checked, so an empty Works
					// list still produces a group with an empty compositions list.
					if (others_result.IsSuccess)
					{
						var others = new PageItem[] {
							others_result.Value.Works.ToApiMetadataObjects(cx, settings, Priority.Default),
							new Json("page.composition.popular_form_by_composer", new JDictionary() {
								{ "form", others_result.Value.Form },
								{ "compositions", others_result.Value.Works.Select(x => x.WorkIdToApi()).AsJList() },
							})
	                    };
                        return (Group)new Group(others);
					}
					else {
						return new Empty("page.composition.popular_form_by_composer", null, null, null, others_result);
					}
				}),
			};
			return new Group(columns);
		}

		/// <summary>
		/// Build uses this static logger to trace each GetWork request and its status.
		/// </summary>
		private static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/composition", "roonmobiledebug");
	}

}
