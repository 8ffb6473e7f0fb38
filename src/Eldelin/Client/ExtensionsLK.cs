/*
 * Turns an image location (an attached file-system entry, an http or https URL, or a local path)
 * into bytes, detects their format and posts either a FakeBrokerImage or null back to a callback
 * through cx. It also rewrites "[[link|text]]" markup into styled run markup, or strips it back to
 * plain text. The remaining static classes are tagged with Zendazo extension and expose attributes
 * that map snake_case names onto broker API types. Their methods add computed values such as
 * formatted decibel strings, local times, presence flags and a change counter that DiscoverResult
 * bumps on every Changed event before notifying RootBase.Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Eldelin.Client;
using Zalsabex;

#pragma warning disable 1998, 168, 219, 67, 414

namespace Eldelin.Client
{
	public abstract partial class RootBase
	{
		private sealed partial class dl
		{
			/// <summary>
			/// Reads the location, cx and cb members of this partial class. Each exit path shown
			/// hands the outcome to cb via cx.Post rather than calling it directly: null on a
			/// failed read, a bad status, an unknown format or any exception, and otherwise a
			/// FakeBrokerImage.
			/// </summary>
			internal async Task LoadImageAsync()
			{
				// Collects the bytes from whichever source branch runs, so format detection below
				// works the same for all of them.
				MemoryStream stream = new MemoryStream();
				try
				{
					if (location is Zalsabex.Broker.Api.FileSystemEntry)
					{
						// Item1 is the provider, Item2 the directory and Item3 the file name, as
						// used by the GetFile call and the warning below.
						System.Tuple<Zalsabex.FileSystem.IFileSystemProvider, Zalsabex.FileSystem.IFileSystemDir, string> fsPath = ((Zalsabex.Broker.Api.IHackAttachedFSEntry)location).GetAttachedFSPath();
						// The service obtained from the provider is disposed as soon as the file
						// has been copied into the stream.
						using (Zalsabex.FileSystem.IFileSystemService fileSystemService = fsPath.Item1.Use("root/load_image"))
						{
							// GetFile writes the file into stream and cannot be cancelled. A
							// failed Result ends the method after posting null, so format
							// detection never runs on partial data.
							Base.Result result = await fileSystemService.GetFile(fsPath.Item2, fsPath.Item3, stream, System.Threading.CancellationToken.None);
							if (!result.IsSuccess)
							{
								Debug.WriteWarning("failed to load file: {0} in {1}", fsPath.Item3, fsPath.Item2);
								cx.Post(() => cb(null), null, null);
								return;
							}
						}
					}

					else if (location is string)
					{
						string url = (string)location;
						if (url.StartsWith("http://", System.StringComparison.Ordinal) || url.StartsWith("https://", System.StringComparison.Ordinal))
						{
							// The request uses a one-second timeout. A timeout or network error
							// surfaces as an exception, which the catch block turns into a null
							// callback.
							using (Base.IHttpResult httpResult = await Base.EasyHttp.GetAsync(new Base.EasyHttp.Params
							                                   {
								                                   Url = url,
								                                   TimeOut = (System.TimeSpan.FromSeconds(1.0))
							                                   }, default(System.Threading.CancellationToken), null))
							{
								// Only status 200 counts as success. Any other code, including
								// other 2xx codes, posts null.
								if (httpResult.StatusCode != 200)
								{
									cx.Post(() => cb(null), null, null);
									return;
								}

								Base.ByteBuffer byteBuffer = await httpResult.GetByteBufferAsync(default(System.Threading.CancellationToken));
								// Only byteBuffer.Length bytes are copied, because the Data array
								// may be longer than the valid content.
								stream.Write(byteBuffer.Data, 0, byteBuffer.Length);
							}
						}

						else
						{
							// Sharing ReadWrite and Delete lets other processes keep writing,
							// renaming or deleting the file while it is read. A missing path
							// throws and ends in the catch block.
							using (System.IO.FileStream fileStream = System.IO.File.Open(url, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete))
							{
								fileStream.CopyTo(stream);
							}
						}
					}

					byte[] ret = stream.ToArray();
					int width;
					int height;
					int detectFormatResult;
					// The detector fills width and height from the bytes. detectFormatResult is
					// not read afterwards.
					Meltelio.ImageFormat fmt = Meltelio.Utils.DetectFormat(ret, out width, out height, out detectFormatResult);
					// The enum's default value marks unrecognised data, including an empty array
					// when no source branch wrote anything.
					if (fmt == default(Meltelio.ImageFormat))
					{
						Debug.WriteWarning("invalid file format: {0}", fmt);
						cx.Post(() => cb(null), null, null);
					}

					else
					{
						// width, height and the byte array are captured by the lambda, so the
						// callback receives exactly the values detected here.
						cx.Post(() => cb(new FakeBrokerImage(width, height, ret, fmt)), null, null);
					}
				}

				catch (Exception e)
				{
					// Logs the location together with the exception, then still notifies cb, so
					// callers always see an outcome on this path.
					Base.Log.WriteWarning("[root/load_image] error loading image ({0}): {1}", location, e);
					cx.Post(() => cb(null), null, null);
				}
			}
		}



		/// <summary>
		/// A piece of text paired with a flag marking whether it is a delimiter.
		/// </summary>
		public struct PerformedByToken
		{
			public bool IsDelimiter;
			public string Value;
		}
	}

	/// <summary>
	/// Implements the broker Image contract for bytes held in memory. Only OriginalWidth,
	/// OriginalHeight and OriginalFormat carry data. Url, Broker, ImageId, Seq, TempKey, Sizes,
	/// OriginalFeatures and DefaultAspect all return null.
	/// </summary>
	public class FakeBrokerImage : Zalsabex.Broker.Api.Image
	{
		private int? _w;
		private int? _h;
		private Zalsabex.Broker.Api.ImageFormat? _fmt;
		/// <summary>
		/// Keeps the array passed to the constructor as is, without copying it, so the caller and
		/// this object share one buffer.
		/// </summary>
		public byte[] Data;

		public FakeBrokerImage(int w, int h, byte[] data, Meltelio.ImageFormat fmt)
		{
			Data = data;
			_w = w;
			_h = h;
			// Translates the detector's format enum into the broker's enum case by case. For
			// example, Meltelio Png becomes broker Png.
			switch (fmt)
			{
			 case Meltelio.ImageFormat.Jpeg :
				 _fmt = Zalsabex.Broker.Api.ImageFormat.Jpeg;
				 break;
			 case Meltelio.ImageFormat.Png :
				 _fmt = Zalsabex.Broker.Api.ImageFormat.Png;
				 break;
			 case Meltelio.ImageFormat.Gif :
				 _fmt = Zalsabex.Broker.Api.ImageFormat.Gif;
				 break;
			 case Meltelio.ImageFormat.Bmp :
				 _fmt = Zalsabex.Broker.Api.ImageFormat.Bmp;
				 break;
			 case Meltelio.ImageFormat.Webm :
				 _fmt = Zalsabex.Broker.Api.ImageFormat.Webm;
				 break;
			// An Meltelio format with no broker counterpart leaves OriginalFormat null.
			default:
				 _fmt = null;
				 break;
			}
		}
		public string Url
		{
			get
			{
				return null;
			}
		}
		public Zalsabex.Broker.Api.Broker Broker
		{
			get
			{
				return null;
			}
		}
		public long? ImageId
		{
			get
			{
				return null;
			}
		}
		public int? Seq
		{
			get
			{
				return null;
			}
		}
		public string TempKey
		{
			get
			{
				return null;
			}
		}
		public int? OriginalWidth
		{
			get
			{
				return _w;
			}
		}
		public int? OriginalHeight
		{
			get
			{
				return _h;
			}
		}
		public int? Sizes
		{
			get
			{
				return null;
			}
		}
		public Zalsabex.Broker.Api.ImageFormat? OriginalFormat
		{
			get
			{
				return _fmt;
			}
		}
		public Zalsabex.Broker.Api.ImageFeatures OriginalFeatures
		{
			get
			{
				return null;
			}
		}
		public string DefaultAspect
		{
			get
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Pairs a tag with a selected value so that views can bind to both.
	/// </summary>
	public class TagRet
	{
		public Zalsabex.Broker.Api.TagLite Tag;
		public string Selected;

		public Zalsabex.Broker.Api.TagLite property_tag
		{
			get
			{
				return Tag;
			}
		}

		public string property_selected
		{
			get
			{
				return Selected;
			}
			set
			{
				// The field is set before the notification so listeners read the new value.
				// Writing the Selected field directly bypasses the notification.
				Selected = value;
				RootBase.Instance.NotifyChanged(this);
			}
		}
	}

	public static class ServiceLinkHelper
	{
		private static Regex _linkRegex;
		static ServiceLinkHelper()
		{
			// Because of ExplicitCapture, only the named groups are captured. Each match starts
			// with an even run of backslashes that is not itself preceded by a backslash, so the
			// bracket that follows is unescaped. After that, either "[[", a lazy link up to the
			// first "|", and lazy text up to a "]]" not preceded by an odd number of backslashes,
			// or a single "[" or "]". An escaped "\[" never matches and passes through untouched.
			_linkRegex = new Regex(@"((?<!\\)(\\\\)*)(((?<link_start>\[\[)(?<link>.+?)\|(?<text>.+?)(?<!\\)((?<!\\)(\\\\)*)(\]\]))|(?<solo_ctrlchar>(\[|\])))", RegexOptions.ExplicitCapture  | RegexOptions.Compiled);
		}
		/// <summary>
		/// Copies the text between matches unchanged. Each link becomes
		/// "[s:style][r:n:link]text[/][/]" with n counting links from 0. Each stray bracket gets a
		/// backslash. For example, with style "b", "see [[u|here]] a[b" becomes "see
		/// [s:b][r:0:u]here[/][/] a\[b".
		/// </summary>
		public static string FormatLinksAndEscapeText(string text, string style)
		{
			if (text == null)
			{
				return null;
			}

			MatchCollection matchCollection = _linkRegex.Matches(text);
			// With nothing to rewrite, the same string instance is returned.
			if (matchCollection.Count == 0)
			{
				return text;
			}

			StringBuilder stringBuilder = new StringBuilder();
			int num = 0;
			int num2 = 0;
			using (IEnumerator<Match> enumerator = ((IEnumerable<Match>)matchCollection).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Match current = enumerator.Current;
					GroupCollection groups = current.Groups;
					Group group = groups["link_start"];
					if (group.Success)
					{
						// Uses the group's index rather than the match index, so any backslash
						// pairs that the match consumed before "[[" are still copied into the
						// output by the append below.
						int index = group.Index;
						string value = groups["link"].Value;
						string value2 = groups["text"].Value;
						if (index > num)
						{
							stringBuilder.Append(text, num, index - num);
						}

						stringBuilder.Append(string.Concat(new object[]
						                                   {
							                                   "[s:",
							                                   style,
							                                   "][r:",
							                                   num2++,
							                                   ":",
							                                   value,
							                                   "]",
							                                   value2,
						                                   	"[/][/]"
						                                   }));
					}

					else
					{
						Group group2 = groups["solo_ctrlchar"];
						// A "[[" with no matching "|...]]" fails the link alternative, so each of
						// its brackets is matched here separately and escaped.
						if (group2.Success)
						{
							int index2 = group2.Index;
							if (index2 > num)
							{
								stringBuilder.Append(text, num, index2 - num);
							}

							stringBuilder.Append("\\" + group2.Value);
						}
					}

					// Skips past the whole match, including its leading backslash pairs, which the
					// append above has already copied.
					num = current.Index + current.Length;
				}
			}

			if (num < text.Length)
			{
				stringBuilder.Append(text, num, text.Length - num);
			}

			return stringBuilder.ToString();
		}
		/// <summary>
		/// Replaces each link with its text part, leaves stray brackets in place, then removes the
		/// backslash before "[", "]" and "|" in the whole result. For example, "[[u|Hi]] \[x\]"
		/// becomes "Hi [x]".
		/// </summary>
		public static string RemoveLinks(string text)
		{
			if (text == null)
			{
				return null;
			}

			MatchCollection matchCollection = _linkRegex.Matches(text);
			if (matchCollection.Count == 0)
			{
				return text;
			}

			StringBuilder stringBuilder = new StringBuilder();
			int num = 0;
			using (IEnumerator<Match> enumerator = ((IEnumerable<Match>)matchCollection).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Match current = enumerator.Current;
					GroupCollection groups = current.Groups;
					Group group = groups["link_start"];
					if (group.Success)
					{
						int index = group.Index;
						string value = groups["text"].Value;
						if (index > num)
						{
							stringBuilder.Append(text, num, index - num);
						}

						stringBuilder.Append(value);
						// Only link matches advance num. Solo-bracket matches are skipped, so
						// their characters are copied later with the surrounding text.
						num = current.Index + current.Length;
					}
				}
			}

			// Appending unconditionally is fine: when num equals the length, this appends zero
			// characters.
			stringBuilder.Append(text, num, text.Length - num);

			return stringBuilder.ToString().Replace("\\[", "[").Replace("\\]", "]").Replace("\\|", "|");
		}
	}


	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.AutocompleteParameters))]
	[Zendazo.ExposePropertyAttribute("include_hidden", "IncludeHidden")]
	[Zendazo.ExposePropertyAttribute("terms", "Terms")]
	[Zendazo.ExposePropertyAttribute("max_count", "MaxCount")]
	public static class brooexposure_BROKERAutocompleteParameters
	{
		/// <summary>
		/// Copies only the profile's ProfileId onto the parameters; nothing else from the Profile
		/// is used.
		/// </summary>
		public static void property_set_profile(AutocompleteParameters o, Profile p)
		{
			o.ProfileId = p.ProfileId;
		}

	}

	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.DiscoverResult))]
	[Zendazo.ExposePropertyAttribute("works", "Works")]
	[Zendazo.ExposePropertyAttribute("main_performers", "MainPerformers")]
	[Zendazo.ExposePropertyAttribute("albums_released_in_the_past", "AlbumsReleasedInThePast")]
	[Zendazo.ExposePropertyAttribute("recently_imported_albums", "RecentlyImportedAlbums")]
	[Zendazo.ExposePropertyAttribute("recently_released_albums", "RecentlyReleasedAlbums")]
	[Zendazo.ExposePropertyAttribute("blast_from_past_albums", "BlastFromPastAlbums")]
	[Zendazo.ExposePropertyAttribute("albums_from_much_played_style", "AlbumsFromMuchPlayedStyle")]
	[Zendazo.ExposePropertyAttribute("track_collaborations", "TrackCollaborations")]
	[Zendazo.ExposePropertyAttribute("collaborators", "Collaborators")]
	[Zendazo.ExposePropertyAttribute("labels", "Labels")]
	[Zendazo.ExposePropertyAttribute("style_decades", "StyleDecades")]
	[Zendazo.ExposePropertyAttribute("label_decades", "LabelDecades")]
	[Zendazo.ExposePropertyAttribute("styles", "Styles")]
	[Zendazo.ExposePropertyAttribute("decades", "Decades")]
	[Zendazo.ExposePropertyAttribute("hot_tracks", "HotTracks")]
	public static class brooexposure_BROKERDiscoverResult
	{
		/// <summary>
		/// A per-result counter that starts at 0 for any DiscoverResult it has not seen yet.
		/// </summary>
		private static AttachedProperty<DiscoverResult, int> SeqProperty;

		static brooexposure_BROKERDiscoverResult()
		{
			SeqProperty = new AttachedProperty<DiscoverResult, int>(delegate (DiscoverResult dd)
			{
				return 0;
			});
		}
		/// <summary>
		/// Calls the handler once immediately, so the counter is already 1 and a notification has
		/// fired when the subscription starts. Pair each Subscribe with one Unsubscribe: a second
		/// Subscribe adds the handler again, and each change then bumps the counter twice.
		/// </summary>
		public static void Subscribe(DiscoverResult dd, Zendazo.BrooContext cx)
		{
			ev_changed(dd);
			dd.Changed += ev_changed;
		}
		public static void Unsubscribe(DiscoverResult dd, Zendazo.BrooContext cx)
		{
			// Removing the handler leaves the counter at its last value.
			dd.Changed -= ev_changed;
		}
		/// <summary>
		/// Raising the counter gives bindings a value that differs after each change. NotifyChanged
		/// then tells RootBase.Instance that this result has changed.
		/// </summary>
		private static void ev_changed(DiscoverResult dd)
		{
			int seq = SeqProperty.Get(dd);
			SeqProperty.Set(dd, seq+1);
			RootBase.Instance.NotifyChanged(dd);
		}
		public static int property_get_seq(DiscoverResult dd)
		{
			return SeqProperty.Get(dd);
		}


		/// <summary>
		/// Disposes through an IDisposable cast. A result that does not implement IDisposable makes
		/// the cast throw InvalidCastException.
		/// </summary>
		public static void method_discard(DiscoverResult dd)
		{
			((IDisposable)(dd)).Dispose();
		}

	}


	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.VolumeNormalizationData))]
	[Zendazo.ExposePropertyAttribute("source", "Source")]
	public static class brooexposure_BROKERVolumeNormalizationData
	{
		/// <summary>
		/// Each getter here returns null when its value is absent. Otherwise it formats the value
		/// with one decimal place in the current culture, for example a gain of -6.25 as "-6.3dB"
		/// or "-6.2dB" depending on rounding.
		/// </summary>
		public static string property_get_track_gain_db(VolumeNormalizationData data)
		{
			if (data.TrackGainDb != null)
			{
				return String.Format("{0:F1}dB", data.TrackGainDb);
			}
			return null;
		}

		public static string property_get_track_peak_db(VolumeNormalizationData data)
		{
			if (data.TrackPeakDb != null)
			{
				// Peaks from a REPLAYGAIN source carry the "dBTP" suffix and all others "dB". For
				// example, -0.34 from ReplayGain becomes "-0.3dBTP".
				return String.Format("{0:F1}{1}", data.TrackPeakDb, data.Source == VolumeNormalizationDataSource.REPLAYGAIN ? "dBTP" : "dB");
			}
			return null;
		}

		public static string property_get_album_gain_db(VolumeNormalizationData data)
		{
			if(data.AlbumGainDb != null)
			{
				return String.Format("{0:F1}dB", data.AlbumGainDb);
			}
			return null;
		}

		public static string property_get_album_peak_db(VolumeNormalizationData data)
		{
			if(data.AlbumPeakDb != null)
			{
				return String.Format("{0:F1}{1}", data.AlbumPeakDb, data.Source == VolumeNormalizationDataSource.REPLAYGAIN ? "dBTP" : "dB");
			}
			return null;
		}
	}

	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.ExtendedTrackInfo))]
	[Zendazo.ExposePropertyAttribute("track", "Track")]
	[Zendazo.ExposePropertyAttribute("content_source", "ContentSource")]
	[Zendazo.ExposePropertyAttribute("view_on_service_url", "ViewOnServiceUrl")]

	[Zendazo.ExposePropertyAttribute("format", "Format")]
	[Zendazo.ExposePropertyAttribute("sample_rate", "SampleRate")]
	[Zendazo.ExposePropertyAttribute("bits_per_sample", "BitsPerSample")]
	[Zendazo.ExposePropertyAttribute("channels", "Channels")]
	[Zendazo.ExposePropertyAttribute("bitrate", "Bitrate")]
	[Zendazo.ExposePropertyAttribute("is_corrupt", "IsCorrupt")]
	[Zendazo.ExposePropertyAttribute("user_visible_path", "UserVisiblePath")]
	[Zendazo.ExposePropertyAttribute("is_lossless", "IsLossless")]
	[Zendazo.ExposePropertyAttribute("mqa_sample_rate", "MQASampleRate")]
	[Zendazo.ExposePropertyAttribute("import_date", "ImportDate")]
	[Zendazo.ExposePropertyAttribute("loudness_range", "LoudnessRange")]
	[Zendazo.ExposePropertyAttribute("volume_normalization_data", "VolumeNormalizationData")]
	public static class brooexposure_BROKERExtendedTrackInfo
	{
		public static IList<Tuple<string, string>> property_get_file_tags(ExtendedTrackInfo eti)
		{
			if (eti.FileTagsMulti != null)
			{
				// A null FileTagsMulti yields null rather than an empty list.
				return Zalsabex.Extensions.CleanFileTagsForDisplay(eti.FileTagsMulti);
			}
			return null;
		}
		/// <summary>
		/// A path is offered only when the current broker has the same MachineId as the local
		/// broker. LocalPath is preferred, UserVisiblePath is the fallback when PathInfo is null,
		/// and a remote broker yields null.
		/// </summary>
		public static string property_get_navigable_path(ExtendedTrackInfo eti)
		{
			if (RootBase.Instance.Broker.MachineId == ((Broker)RootBase.Instance.LocalBroker).MachineId)
			{
				if (eti.PathInfo == null)
				{
					return eti.UserVisiblePath;
				}
				return eti.PathInfo.LocalPath;
			}
			return null;
		}
		public static DateTime? property_get_modification_time(ExtendedTrackInfo eti)
		{
			// Converts to local time. Under DateTime rules, an Unspecified kind is treated as UTC
			// by ToLocalTime.
			return (eti.ModificationTime != null) ? new DateTime?(eti.ModificationTime.Value.ToLocalTime()) : null;
		}
		public static DateTime? property_get_creation_time(ExtendedTrackInfo eti)
		{
			return (eti.CreationTime != null) ? new DateTime?(eti.CreationTime.Value.ToLocalTime()) : null;
		}


	}
	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.BackgroundOperation))]
	[Zendazo.ExposePropertyAttribute("key_name", "KeyName")]
	[Zendazo.ExposePropertyAttribute("completed_items", "CompletedItems")]
	[Zendazo.ExposePropertyAttribute("total_items", "TotalItems")]
	[Zendazo.ExposePropertyAttribute("can_display_item_counts", "CanDisplayItemCounts")]
	public static class brooexposure_BROKERBackgroundOperation
	{
		/// <summary>
		/// These flags let a view tell a missing count apart from a count of zero.
		/// </summary>
		public static bool property_get_has_completed_items(BackgroundOperation bo)
		{
			return bo.CompletedItems != null;
		}
		public static bool property_get_has_total_items(BackgroundOperation bo)
		{
			return bo.TotalItems != null;
		}
	}
	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.ServiceLibrarySyncStatus))]
	public static class brooexposure_BROKERServiceLibrarySyncStatus
	{
		public static NullDateTime property_get_last_sync_time(ServiceLibrarySyncStatus o)
		{
			// The time is hidden while a sync is running and is wrapped in NullDateTime when
			// present.
			return (o.LastSyncTime != null && !o.IsWorking) ? new NullDateTime(o.LastSyncTime.Value.ToLocalTime()) : null;
		}
	}
	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.LoadStatus))]
	[Zendazo.ExposePropertyAttribute("is_startup", "IsStartup")]
	[Zendazo.ExposePropertyAttribute("is_transport_loading", "IsTransportLoading")]
	[Zendazo.ExposePropertyAttribute("is_library_loading", "IsLibraryLoading")]
	[Zendazo.ExposePropertyAttribute("is_library_upgrading_database", "IsLibraryUpgradingDatabase")]
	[Zendazo.ExposePropertyAttribute("is_library_cleaning_database", "IsLibraryCleaningDatabase")]
	[Zendazo.ExposePropertyAttribute("is_library_load_failed", "IsLibraryLoadFailed")]
	[Zendazo.ExposePropertyAttribute("is_library_load_incompatible", "IsLibraryLoadIncompatible")]
	[Zendazo.ExposePropertyAttribute("is_backup_in_progress", "IsBackupInProgress")]
	[Zendazo.ExposePropertyAttribute("is_database_corrupt", "IsDatabaseCorrupt")]
	public static class brooexposure_BROKERLoadStatus
	{
		public static bool property_get_loading(LoadStatus o)
		{
			// Only database upgrade, library loading and transport loading count as loading.
			// Cleaning, backup and failure flags do not.
			return o.IsLibraryUpgradingDatabase || o.IsLibraryLoading || o.IsTransportLoading;
		}
	}
	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.ClientData))]
	[Zendazo.ExposeMethodAttribute("put", "Put")]
	[Zendazo.ExposeMethodAttribute("delete", "Delete")]
	[Zendazo.ExposePropertyAttribute("data", "Data")]
	public static class brooexposure_BROKERBrokerClientData
	{
		public static object subscript_get(ClientData cd, string key)
		{
			// A missing key yields null instead of the exception the indexer would throw.
			if (cd.Data.ContainsKey(key))
			{
				return cd.Data[key];
			}
			return null;
		}

		public static int property_get_count(ClientData cd)
		{
			return cd.Data.Count;
		}
	}
	[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Broker))]
	[Zendazo.ExposePropertyAttribute("firmware_display_version", "FirmwareDisplayVersion")]
	[Zendazo.ExposePropertyAttribute("roonos_display_version", "ZalsabexOSDisplayVersion")]
	[Zendazo.ExposePropertyAttribute("vendor_software_display_version", "VendorSoftwareDisplayVersion")]
	[Zendazo.ExposePropertyAttribute("hardware_serial_number", "HardwareSerialNumber")]
	[Zendazo.ExposePropertyAttribute("hardware_vendor", "HardwareVendor")]
	[Zendazo.ExposePropertyAttribute("hardware_model", "HardwareModel")]
	[Zendazo.ExposePropertyAttribute("client_data", "ClientData")]
	[Zendazo.ExposePropertyAttribute("is_64_bit", "Is64Bit")]
	[Zendazo.ExposePropertyAttribute("platform", "Platform")]
	[Zendazo.ExposePropertyAttribute("settings", "Settings")]
	[Zendazo.ExposePropertyAttribute("broker_id", "BrokerId")]
	[Zendazo.ExposePropertyAttribute("machine_id", "MachineId")]
	[Zendazo.ExposePropertyAttribute("name", "Name")]
	[Zendazo.ExposePropertyAttribute("load_status", "LoadStatus")]
	[Zendazo.ExposePropertyAttribute("bgwork", "BackgroundWork")]
	[Zendazo.ExposePropertyAttribute("tidal", "Tidal")]
	[Zendazo.ExposePropertyAttribute("qobuz", "Qobuz")]
	[Zendazo.ExposePropertyAttribute("kkbox", "KKBox")]
	[Zendazo.ExposePropertyAttribute("zenvenex", "Zenvenex")]
	[Zendazo.ExposePropertyAttribute("dropbox", "Dropbox")]
	[Zendazo.ExposePropertyAttribute("songkick", "Songkick")]
	[Zendazo.ExposePropertyAttribute("library", "Library")]
	[Zendazo.ExposePropertyAttribute("locations", "Locations")]
	[Zendazo.ExposePropertyAttribute("accounts", "Accounts")]
	[Zendazo.ExposePropertyAttribute("app_type", "AppType")]
	[Zendazo.ExposePropertyAttribute("mobile", "Mobile")]
	[Zendazo.ExposePropertyAttribute("transport", "Transport")]
	[Zendazo.ExposePropertyAttribute("updates", "Updates")]
	[Zendazo.ExposePropertyAttribute("backups", "Backups")]
	[Zendazo.ExposePropertyAttribute("radio", "Radio")]
	[Zendazo.ExposePropertyAttribute("roonapi", "ZalsabexApi")]
	[Zendazo.ExposePropertyAttribute("sharing", "Sharing")]
	[Zendazo.ExposeMethodAttribute("relaunch", "Relaunch")]
	[Zendazo.ExposeMethodAttribute("exit", "Exit")]
	[Zendazo.ExposeMethodAttribute("gc_collect", "GCCollect")]
	public static class brooexposure_BROKERBroker
	{
		public static bool property_get_is_local(Broker broker)
		{
			return broker.IsLocal();
		}
		public static bool property_get_is_remote(Broker broker)
		{
			return broker.IsRemote();
		}
		// Does nothing unless the broker reports support for this. Otherwise it logs and sends the
		// current local time as a round-trip "o" string, which includes the local offset, together
		// with the UTC offset in minutes.
		public static void method_set_remote_local_timezone(Broker broker)
		{
			if (broker.RemoteLocalTimeZoneSupported)
			{
				DateTime now = DateTime.Now;

				string iso = now.ToString("o");
				// The offset comes from two separate clock reads and is not rounded, so UTC+2 can
				// arrive as a value such as 119.9999 rather than exactly 120.
				double offset = (now - DateTime.UtcNow).TotalMinutes;

				Base.Log.WriteInfo("sending local time zone to remote broker:");
				Base.Log.WriteInfo($"   datetime={now}");
				Base.Log.WriteInfo($"   iso=" + iso);
				Base.Log.WriteInfo($"   offset from utc minutes={offset}");

				broker.SetRemoteLocalTimeZone(iso, offset);
			}
		}
	}
	#pragma warning restore 219, 168, 1998
}
