/*
 * Keeps seven search indexes for a music library behind one adapter: tracks, albums, works,
 * performers, genres, labels and tags. Add and remove calls pass each batch straight to the
 * matching index. Search and VoiceSearch send one query to several indexes at once, each with its
 * own request shape, and gather the results after all have finished. The base class leaves the
 * indexes null, and the concrete subclass creates every index in its constructor. Tags can be
 * added and removed but neither search method queries them.
 */
using PetitSearch;
using Zalsabex.Search.PetitSearch.SpellingCorrection;

namespace Zalsabex.Broker.Music;
using ISearchEngine = Eldelin.Broker.Music.ISearchEngine;

/// <summary>
/// A subclass must assign the index fields before any add, remove or search call, since every such
/// call dereferences its field directly. Dispose, OnFlushCompleted and ReclaimsAfterLargeChange are
/// empty or false defaults that subclasses may override.
/// </summary>
public abstract class LibrarySearchEngineAdapter : ISearchEngine, IDisposable
{
	/// <summary>
	/// These are nullable but never null-checked here, so a call on an unassigned index throws
	/// NullReferenceException.
	/// </summary>
	private protected ISearchEngine<LibraryTrackDocument>? _trackIndex;
	private protected ISearchEngine<LibraryAlbumDocument>? _albumIndex;
	private protected ISearchEngine<LibraryWorkDocument>? _workIndex;
	private protected ISearchEngine<LibraryPerformerDocument>? _performerIndex;
	private protected ISearchEngine<LibraryGenreDocument>? _genreIndex;
	private protected ISearchEngine<LibraryLabelDocument>? _labelIndex;
	private protected ISearchEngine<LibraryTagDocument>? _tagIndex;

	/// <summary>
	/// Init-only, so only a constructor or initializer can set it, and every request builder below
	/// passes it as the last argument.
	/// </summary>
	private protected bool UseSpellingCorrection { get; init; }

	public virtual void Dispose()
	{
		
	}

	/// <summary>
	/// Used for genres and labels: unlike the other builders it passes null where they pass a field
	/// list, features and "auto".
	/// </summary>
	private SearchRequest BuildGenericSearchRequest(string query, int size)
	{
		return new SearchRequest(query, null, size, SearchOperator.AndIfAllTermsArePresent, false, true, 1.05,
			false, null, true, ScoringOperator.Multiply, null, null, UseSpellingCorrection);
	}

	private SearchRequest BuildPerformerSearchRequest(string query, int size, bool isPerformer)
	{
		// Name carries twice the weight of AlsoKnownAs, and AlsoKnownAs turns off partial
		// matching.
		var fields = new RequestedField[]
		{
			new()
			{
				FieldName = "Name",
				Boost = 2
			},
			new()
			{
				FieldName = "AlsoKnownAs",
				UsePartialMatching = false
			}
		};
		var features = new Feature[]
		{
			new()
			{
				// Search queries the performer index twice with this builder, and only this
				// feature name differs between the two requests.
				FeatureName = isPerformer ? "PerformerPopularity" : "ComposerPopularity",
				Factor = 6
			}
		};

		// The requested count is doubled, so a size of 10 asks for 20 hits from each performer or
		// composer query.
		return new SearchRequest(query, fields, size * 2, SearchOperator.AndIfAllTermsArePresent, false, true, 1.05,
			false, null, true, ScoringOperator.Multiply, features, "auto", UseSpellingCorrection);
	}

	private SearchRequest BuildWorkSearchRequest(string query, int size)
	{
		// CatalogNumbers outweighs Composers (3 against 2), and Title keeps the default boost.
		return new SearchRequest(query, new RequestedField[]
			{
				new()
				{
					FieldName = "Title"
				},
				new()
				{
					FieldName = "CatalogNumbers",
					Boost = 3
				},
				new()
				{
					FieldName = "Composers",
					Boost = 2
				}
			}, size, SearchOperator.AndIfAllTermsArePresent, false, true, 1.05, false, null, true,
			ScoringOperator.Multiply, null, "auto", UseSpellingCorrection);
	}

	private SearchRequest BuildTrackSearchRequest(string query, int size)
	{
		// Unlike the boosts in the work and performer requests, each field here has a constant
		// score. Title is highest at 5, CatalogNumbers 2, and WorkTitle 1.1 sits just above the
		// fields at 1.
		return new SearchRequest(query, new RequestedField[]
			{
				new()
				{
					FieldName = "Title",
					ConstScore = 5
				},
				new()
				{
					FieldName = "AlbumPerformedBy",
					ConstScore = 1
				},
				new()
				{
					FieldName = "WorkTitle",
					ConstScore = 1.1
				},
				new()
				{
					FieldName = "CatalogNumbers",
					ConstScore = 2
				},
				new()
				{
					FieldName = "AlbumTitle",
					ConstScore = 1
				},
				new()
				{
					FieldName = "SecondaryPerformers",
					ConstScore = 1
				},
				new()
				{
					FieldName = "ClassicalComposers",
					ConstScore = 1
				}
			}, size, SearchOperator.AndIfAllTermsArePresent, false, true, 1.05, false, null, true,
			ScoringOperator.Max,
			new Feature[]
			{
				new()
				{
					// Three document features feed the score, with FavoriteBoost weighted most at
					// 8, above Popularity at 6.
					FeatureName = "Popularity",
					Factor = 6
				},
				new()
				{
					FeatureName = "UnidentifiedBoost",
					Factor = 5
				},
				new()
				{
					FeatureName = "FavoriteBoost",
					Factor = 8
				}
			}, "auto", UseSpellingCorrection);
	}

	/// <summary>
	/// Title and CatalogNumbers tie at 10 and lead the album fields, followed by Version at 8,
	/// PerformedBy at 5, MainPerformers at 4 and Credits at 1.
	/// </summary>
	private SearchRequest BuildAlbumSearchRequest(string query, int size)
	{
		return new SearchRequest(query, new RequestedField[]
			{
				new()
				{
					FieldName = "Title",
					ConstScore = 10
				},
				new()
				{
					FieldName = "CatalogNumbers",
					ConstScore = 10
				},
				new()
				{
					FieldName = "Version",
					ConstScore = 8
				},
				new()
				{
					FieldName = "PerformedBy",
					ConstScore = 5
				},
				new()
				{
					FieldName = "MainPerformers",
					ConstScore = 4
				},
				new()
				{
					FieldName = "Credits",
					ConstScore = 1
				}
			}, size, SearchOperator.AndIfAllTermsArePresent, false, true, 1.05, false, null, true,
			ScoringOperator.Max,
			new Feature[]
			{
				new()
				{
					// Same FavoriteBoost factor as tracks, but Popularity is 5 here against 6 in
					// the track request.
					FeatureName = "FavoriteBoost",
					Factor = 8
				},
				new()
				{
					FeatureName = "Popularity",
					Factor = 5
				},
				new()
				{
					FeatureName = "UndefinedBoost",
					Factor = 3
				}
			}, "auto", UseSpellingCorrection);
	}

	/// <summary>
	/// Each add method passes its cancellation token through to IndexDocuments on the matching
	/// index.
	/// </summary>
	public async Task AddAlbumDocuments(IList<LibraryAlbumDocument> albums, CancellationToken cancellationToken)
	{
		await _albumIndex.IndexDocuments(albums, cancellationToken);
	}
	
	public async Task AddTrackDocuments(IList<LibraryTrackDocument> tracks, CancellationToken cancellationToken)
	{
		await _trackIndex.IndexDocuments(tracks, cancellationToken);
	}
	
	public async Task AddWorkDocuments(IList<LibraryWorkDocument> works, CancellationToken cancellationToken)
	{
		await _workIndex.IndexDocuments(works, cancellationToken);
	}

	public async Task AddPerformerDocuments(IList<LibraryPerformerDocument> performers,
		CancellationToken cancellationToken)
	{
		await _performerIndex.IndexDocuments(performers, cancellationToken);
	}

	public async Task AddGenreDocuments(IList<LibraryGenreDocument> genres, CancellationToken cancellationToken)
	{
		await _genreIndex.IndexDocuments(genres, cancellationToken);
	}

	public async Task AddLabelDocuments(IList<LibraryLabelDocument> labels, CancellationToken cancellationToken)
	{
		await _labelIndex.IndexDocuments(labels, cancellationToken);
	}
	
	public async Task AddTagDocuments(IList<LibraryTagDocument> tags, CancellationToken cancellationToken)
	{
		await _tagIndex.IndexDocuments(tags, cancellationToken);
	}
	
	/// <summary>
	/// Each remove method deletes by id from the matching index only, so removing an album leaves
	/// its tracks in the track index.
	/// </summary>
	public async Task RemoveTracks(IList<string> trackIds, CancellationToken cancellationToken)
	{
		await _trackIndex.Delete(trackIds);
	}
	
	public async Task RemoveAlbums(IList<string> albumIds, CancellationToken cancellationToken)
	{
		await _albumIndex.Delete(albumIds);
	}
	
	public async Task RemoveWorks(IList<string> workIds, CancellationToken cancellationToken)
	{
		await _workIndex.Delete(workIds);
	}

	public async Task RemovePerformers(IList<string> performerIds, CancellationToken cancellationToken)
	{
		await _performerIndex.Delete(performerIds);
	}
	
	public async Task RemoveGenres(IList<string> genreIds, CancellationToken cancellationToken)
	{
		await _genreIndex.Delete(genreIds);
	}

	public async Task RemoveLabels(IList<string> labelIds, CancellationToken cancellationToken)
	{
		await _labelIndex.Delete(labelIds);
	}
	
	public async Task RemoveTags(IList<string> tagIds, CancellationToken cancellationToken)
	{
		await _tagIndex.Delete(tagIds);
	}

	/// <summary>
	/// All seven searches start before any await, so they run at the same time instead of one after
	/// another.
	/// </summary>
	public async Task<LibrarySearchResults> Search(string query, int size, CancellationToken cancellationToken)
	{
		var albumTask = _albumIndex.Search(BuildAlbumSearchRequest(query, size), cancellationToken);
		var trackTask = _trackIndex.Search(BuildTrackSearchRequest(query, size), cancellationToken);
		var workTask = _workIndex.Search(BuildWorkSearchRequest(query, size), cancellationToken);
		var genreTask = _genreIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
		var labelTask = _labelIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
		var performerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, true), cancellationToken);
		// Same performer index as the line above, but the request carries the composer popularity
		// feature, giving a separately ranked Composers list.
		var composerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, false), cancellationToken);

		// If any search fails, this await throws and no partial result is returned; once it
		// completes, the Result reads below do not block.
		await Task.WhenAll(albumTask, trackTask, workTask, genreTask, labelTask, performerTask, composerTask);

		return new LibrarySearchResults
		{
			Albums = albumTask.Result,
			Tracks = trackTask.Result,
			Works = workTask.Result,
			Performers = performerTask.Result,
			Composers = composerTask.Result,
			Genres = genreTask.Result,
			Labels = labelTask.Result
		};
	}

	/// <summary>
	/// Queries only albums, tracks, performers and genres, and uses the performer-popularity
	/// request alone, so no composer list is produced.
	/// </summary>
	public async Task<LibraryVoiceSearchResults> VoiceSearch(string query, int size, CancellationToken cancellationToken)
	{
		var albumTask = _albumIndex.Search(BuildAlbumSearchRequest(query, size), cancellationToken);
		var trackTask = _trackIndex.Search(BuildTrackSearchRequest(query, size), cancellationToken);
		var performerTask = _performerIndex.Search(BuildPerformerSearchRequest(query, size, true), cancellationToken);
		var genreTask = _genreIndex.Search(BuildGenericSearchRequest(query, size), cancellationToken);
		
		await Task.WhenAll(albumTask, trackTask, performerTask, genreTask);

		return new LibraryVoiceSearchResults
		{
			Albums = albumTask.Result,
			Tracks = trackTask.Result,
			Artists = performerTask.Result,
			Genres = genreTask.Result,
		};
	}

	/// <summary>
	/// Empty hook that subclasses can override, receiving the number of changed documents.
	/// </summary>
	public virtual void OnFlushCompleted(int changedDocs)
	{
		
	}

	public virtual bool ReclaimsAfterLargeChange { get; } = false;
}

public class PetitSearchLibrarySearchAdapter : LibrarySearchEngineAdapter
{
	/// <summary>
	/// One corrector is shared by all seven indexes, and it is null when spelling correction is
	/// off.
	/// </summary>
	readonly PetitSpellingCorrector? spellingCorrector;
	
	public PetitSearchLibrarySearchAdapter(bool useSpellingCorrection = true)
	{
		UseSpellingCorrection = useSpellingCorrection;
		var correctSpelling = useSpellingCorrection;
		spellingCorrector = correctSpelling ? new PetitSpellingCorrector("shared") : null;
		
		// Every index gets the same arguments, so all seven share one spelling setting and the
		// same corrector instance.
		_albumIndex = SearchIndex<LibraryAlbumDocument>.Create(false, correctSpelling, spellingCorrector);
		_trackIndex = SearchIndex<LibraryTrackDocument>.Create(false, correctSpelling, spellingCorrector);
		_workIndex = SearchIndex<LibraryWorkDocument>.Create(false, correctSpelling, spellingCorrector);
		_performerIndex = SearchIndex<LibraryPerformerDocument>.Create(false, correctSpelling, spellingCorrector);
		_genreIndex = SearchIndex<LibraryGenreDocument>.Create(false, correctSpelling, spellingCorrector);
		_labelIndex = SearchIndex<LibraryLabelDocument>.Create(false, correctSpelling, spellingCorrector);
		_tagIndex = SearchIndex<LibraryTagDocument>.Create(false, correctSpelling, spellingCorrector);
	}
}
