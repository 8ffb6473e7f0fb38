/*
 * Fetches text blobs and snippets for an entity from a metadata text service and turns the JSON
 * replies into typed objects. Each Proxy method builds a relative query string, passes it to the
 * inherited GetJSON, passes back any failed result as is, and otherwise hands the JSON dictionary
 * to a response class whose constructor reads fields by key. Exceptions while parsing are logged
 * as warnings and reported as Status.UnexpectedError instead of being thrown. The data classes
 * carry keyed MessagePack attributes.
 */
using Zalsabex;
using Zalsabex.JSONExtensions;
using System;
using Zalsabex.ServiceProxies.MetadataService2;
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using Base;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.ServiceProxies.MetadataTextService
{
	public class Proxy : BaseProxy
	{
		/// <summary>
		/// These statics reach the base constructor as lambdas rather than values, so the base sees
		/// whatever they hold when it invokes the delegates.
		/// </summary>
		public static string OverrideBaseUrl = null;
		public static string Environment = null;
		public static string DefaultUrlParam = null;

		public Proxy(string baseurl = null)
			: base("https://metadatatext.example/", 1, "metadatatextservice", () => { return OverrideBaseUrl; }, () => Environment, baseurl, null, () => DefaultUrlParam)
		{
		}

		public async Task<Result<BlobsResponse>> GetEntityTextBlobs(string entityId, string blobType, string sourceLangs, IList<string> collections, string contentPreferences, CancellationToken ctok = default) {
			string query;
			try {
				query = $"blobs?objectId={entityId}&type={blobType}&sourceLangs={sourceLangs}";
				// The query already holds '?', so each optional parameter is joined with '&'; an
				// empty or null collection list adds no c parameter.
				if (collections != null && collections.Count > 0) {
					query = query + (query.Contains('?') ? "&" : "?") + "c=" + JoinEscaped(collections, "c", ",");
				}
				if (!string.IsNullOrEmpty(contentPreferences)) {
					query = query + (query.Contains('?') ? "&" : "?") + "contentPreferences=" + contentPreferences;
				}
			} catch (Exception e) {
				// An exception while building the query becomes a failed Result whose status comes
				// from ClassifyException and whose message is the exception's.
				return new Result<BlobsResponse>(ClassifyException(e), e.Message);
			}
			Result<JDictionary> jsonResult = await GetJSON(query, ctok);
			if (!jsonResult.IsSuccess) {
				// A failed fetch keeps its status in the new Result, so callers see the transport
				// error, not a parse error.
				return new Result<BlobsResponse>(jsonResult);
			}
			try {
				return new BlobsResponse(jsonResult.Value);
			} catch (Exception e) {
				Log.WriteWarning($"{e}");
				return new Result<BlobsResponse>(Status.UnexpectedError);
			}
		}

		public async Task<Result<SnippetResponse>> GetEntitySnippet(string entityId, string blobType, string textSources, CancellationToken ctok = default) {
			string query = $"snippet?objectId={entityId}&type={blobType}&textSources={textSources}";
			Result<JDictionary> jsonResult = await GetJSON(query, ctok);
			if (!jsonResult.IsSuccess) {
				return new Result<SnippetResponse>(jsonResult);
			}
			try {
				return new SnippetResponse(jsonResult.Value);
			} catch (Exception e) {
				Log.WriteWarning($"{e}");
				return new Result<SnippetResponse>(Status.UnexpectedError);
			}
		}
	}

	public enum BlobType {
		Review,
		Biography,
		Description
	}

	[MessagePackObject(true)]
	public class TextServiceBlob {
		public string source;
		public string language;
		public string text;
		public string author;
		public string sourceUrl;
		public string[] availableIds;

		public TextServiceBlob(JDictionary j) {
			source = j.GetString("source");
			language = j.GetString("language");
			text = j.GetString("text");
			// Only author and sourceUrl are read with the optional getter; the other keys use
			// GetString.
			author = j.GetOptString("author");
			sourceUrl = j.GetOptString("sourceUrl");
			availableIds = j.GetList("availableObjectIds", x => x.ToString()).ToArray();
		}
	}

	[MessagePackObject(true)]
	public class BlobsResponse {
		public TextServiceBlob[] blobs;
		public BlobsResponse(JDictionary j) {
			blobs = j
				.GetList("blobs")
				.Select(x => new TextServiceBlob((JDictionary)x))
				.ToArray();
		}
	}

	

	[MessagePackObject(true)]
	public class TextServiceSnippet {
		public string source;
		public string language;
		public string text;
		public string author;
		
		public TextServiceSnippet(JDictionary j) {
			source = j.GetString("source");
			language = j.GetString("language");
			text = j.GetString("text");
			author = j.GetOptString("author");
		}

		public TextBlob ToMD2TextBlob() {
			return new TextBlob() {
				source = source,
				author = author,
				text = text,
				copyright = null
			};
		}
	}

	[MessagePackObject(true)]
	public class SnippetResponse {
		public TextServiceSnippet snippet;
		public SnippetResponse(JDictionary j) {
			// A missing snippet key yields a null snippet instead of an exception.
			object snip = j.GetOptObject("snippet");
			snippet = snip != null ? new TextServiceSnippet((JDictionary) snip) : null;
		}
	}
}
