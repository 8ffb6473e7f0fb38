/*
 * Supplies placeholder artwork for items without their own image, picking a bundled JPEG from the
 * "GenericImages" resource folder. GenericImages chooses by object type: genres and albums go by
 * genre name, performers and venues get fixed images, and playlists, tags, works and unknown
 * objects get one of five numbered images chosen by hash. GenericImage wraps a file path, caches
 * named images in a static dictionary under a lock, and compares by path. Building GenericImages
 * checks the folder first, so a missing file fails at startup rather than at first display.
 */
using System;
using Zalsabex.Broker.Api;
using System.IO;
using System.Linq;
using Zalsabex.Client;
using System.Text;
using System.Collections.Generic;
using Zendazo;
using QuameRio;

namespace Zalsabex.Client.Models
{
	public class GenericImages
	{
		/// <summary>
		/// Each required name is combined with the folder path and removed from the set of files
		/// actually present. The match is exact string equality, so the combined path must have the
		/// same form that Directory.GetFiles returns. The first failed removal throws. In the dev
		/// environment, whatever is left in the set is an unlisted file, and all of them are
		/// reported in one exception.
		/// </summary>
		public GenericImages(RootBase root)
		{
			_prefixpath = AppEnvironment.PathForResource("GenericImages", true);
			var allfiles = new HashSet<string>(Directory.GetFiles(_prefixpath));
			foreach(var file in _required_files.Select(x=> Path.Combine(_prefixpath, x)))
			{
				if(!allfiles.Remove(file))
				{
					throw new Exception(string.Format("missing generic image {0}", file));
				}
			}
			if(AppEnvironment.IsDevEnvironment)
			{
				// sb stays null until the first extra file, so a null builder after the loop means
				// the folder held only required files.
				StringBuilder sb = null;
				foreach(var file in allfiles)
				{
					if(sb == null)
					{
						sb = new StringBuilder();
						sb.AppendFormat("extra files in generic images folder: {0}", file);
					}
					else
					{
                        sb.AppendFormat(", {0}", file);
                    }
                }
                if(sb != null)
                {
                    throw new Exception(sb.ToString());
                }
            }
        }
        
        /// <summary>
        /// Type checks run in order and the first match wins; a track is shown with its album's
        /// image. Any other object falls back to a numbered image hashed from the object, so it
        /// gets the same file while its hash code stays the same.
        /// </summary>
        public GenericImage GetObject(object o)
		{
			if(o == null)
			{
				return null;
			}
			if(o is Playlist)				return Get((Playlist)o);
			if(o is AlbumLite)				return Get((AlbumLite)o);
			if(o is TrackLite)				return Get(((TrackLite)o).Album);
			if(o is PerformerLite)			return Get((PerformerLite)o);
			if(o is GenreLite)				return Get((GenreLite)o);
			if(o is ZenvenexVenue)				return Get((ZenvenexVenue)o);
			return GenericImage.Random(o.GetHashCode());
		}
		/// <summary>
		/// Two combined genre names are split between two images by the low bit of the key's hash
		/// code, so one key lands on the same side within a run. Other names go to GetFromType,
		/// which returns null for names it has no file for.
		/// </summary>
		public GenericImage GetGenre(string name, string key)
		{
			switch(name)
			{
				case "Comedy/Spoken":           return GenericImage.GetFromType ((key.GetHashCode() & 1) == 1 ? "Spoken" : "Comedy");
				case "Pop/Rock":                return GenericImage.GetFromType ((key.GetHashCode() & 1) == 1 ? "Rock" : "Pop");
			}
			return GenericImage.GetFromType(name);
		}
		public GenericImage Get(Tag tag)
		{
			return GenericImage.Random(tag.TagId.GetHashCode());
		}
		/// <summary>
		/// Climbs the parent chain until a level-0 genre or a missing parent, so a subgenre uses
		/// its root genre's image. The root name is also the split key. An unknown root gets a
		/// numbered image hashed from the name.
		/// </summary>
		public GenericImage Get(GenreLite genre)
		{
			while(genre.Level != 0 && genre.Parent != null)
				genre = genre.Parent;
			var img = GetGenre(genre.Name, genre.Name);
			if(img != null)
				return img;
			return GenericImage.Random(genre.Name.GetHashCode());
		}

		public GenericImage Get(PerformerLite performer)
		{
			return GenericImage.GetFromType("generic_artist");
		}

		public GenericImage Get(Playlist playlist)
		{
			return GenericImage.Random(playlist.PlaylistId.GetHashCode());
		}

		/// <summary>
		/// Genres are tried in listed order and the first with a known image wins. The album title
		/// is the split key, so one album keeps the same Pop or Rock choice. With no genres, or no
		/// known ones, it falls back to the generic album image.
		/// </summary>
		public GenericImage Get(AlbumLite album)
		{
			foreach(var genre in album.Genres)
			{
				var img = GetGenre(genre, album.Title);
				if(img != null)
					return img;
			}
			return GenericImage.GetFromType("generic_album");
		}

		public GenericImage Get(ZenvenexVenue venue)
		{
			return GenericImage.GetFromType("generic_venue");
		}
		
		public GenericImage Get(WorkLite work)
		{
			return GenericImage.Random(work.WorkId.GetHashCode());
		}

		private string _prefixpath;
		/// <summary>
		/// The startup check covers only the files listed here, so any file named by CreateFromType
		/// or Random needs an entry.
		/// </summary>
		private static readonly string[] _required_files = new [] {
										"AudioBook-SpokenWord.jpg",
										"Blues.jpg",
										"Cajun-Zydeco.jpg",
										"Childrens.jpg",
										"Classical.jpg",
										"Comedy.jpg",
										"Country.jpg",
										"Dance-Electronica.jpg",
										"Folk.jpg",
										"Gospel-Christian.jpg",
										"Holiday.jpg",
										"Jazz.jpg",
										"Latin.jpg",
										"Pop.jpg",
										"RandB-Funk-Soul.jpg",
										"Rap-HipHop-Urban.jpg",
										"Reggae-Dub-Ska.jpg",
										"Rock.jpg",
										"Soundtracks.jpg",
										"Vocal-EasyListening.jpg",
										"World.jpg",
										"Generic01.jpg",
										"Generic02.jpg",
										"Generic03.jpg",
										"Generic04.jpg",
										"Generic05.jpg",
										"Generic_album.jpg",
										"Generic_artist.jpg",
										"Generic_venue.jpg",
										"DailyPicks_Background.jpg"
										};

	}

	public class GenericImage
	{
		private static string _prefixpath = AppEnvironment.PathForResource("GenericImages", true);
		private static object _lock = new object();
		/// <summary>
		/// Shared by all instances and threads. A null result for an unknown name is cached too, so
		/// later misses skip CreateFromType.
		/// </summary>
		private static Dictionary<string, GenericImage> _cache = new Dictionary<string, GenericImage>();

		/// <summary>
		/// Lookup and creation both run under the one lock, so concurrent callers asking for the
		/// same type get the same instance.
		/// </summary>
		public static GenericImage GetFromType(string type)
		{
			lock(_lock)
			{
				GenericImage ret;
				if(!_cache.TryGetValue(type, out ret))
				{
					ret = CreateFromType(type);
					_cache[type] = ret;
				}
				return ret;
			}
		}
		
		private static GenericImage CreateFromType(string type)
		{
			switch(type)
			{
				case "Cajun":           	return new GenericImage(Path.Combine(_prefixpath, "Cajun-Zydeco.jpg"));
				case "Blues":           	return new GenericImage(Path.Combine(_prefixpath, "Blues.jpg"));
				case "Children's":      	return new GenericImage(Path.Combine(_prefixpath, "Childrens.jpg"));
				case "Classical":       	return new GenericImage(Path.Combine(_prefixpath, "Classical.jpg"));
				case "Comedy":          	return new GenericImage(Path.Combine(_prefixpath, "Comedy.jpg"));
				case "Spoken":				return new GenericImage(Path.Combine(_prefixpath, "AudioBook-SpokenWord.jpg"));
				case "Country":         	return new GenericImage(Path.Combine(_prefixpath, "Country.jpg"));
				case "Easy Listening":  	return new GenericImage(Path.Combine(_prefixpath, "Vocal-EasyListening.jpg"));
				case "Electronic":      	return new GenericImage(Path.Combine(_prefixpath, "Dance-Electronica.jpg"));
				case "Folk":            	return new GenericImage(Path.Combine(_prefixpath, "Folk.jpg"));
				case "Holiday":         	return new GenericImage(Path.Combine(_prefixpath, "Holiday.jpg"));
				case "International":   	return new GenericImage(Path.Combine(_prefixpath, "World.jpg"));
				case "Jazz":            	return new GenericImage(Path.Combine(_prefixpath, "Jazz.jpg"));
				case "Latin":           	return new GenericImage(Path.Combine(_prefixpath, "Latin.jpg"));
				case "Pop":             	return new GenericImage(Path.Combine(_prefixpath, "Pop.jpg"));
				case "Rock":            	return new GenericImage(Path.Combine(_prefixpath, "Rock.jpg"));
				case "R&B":             	return new GenericImage(Path.Combine(_prefixpath, "RandB-Funk-Soul.jpg"));
				case "Rap":             	return new GenericImage(Path.Combine(_prefixpath, "Rap-HipHop-Urban.jpg"));
				case "Reggae":          	return new GenericImage(Path.Combine(_prefixpath, "Reggae-Dub-Ska.jpg"));
				case "Religious":       	return new GenericImage(Path.Combine(_prefixpath, "Gospel-Christian.jpg"));
				// This file is in the required list, so its presence is checked at
				// startup.
				case "Stage & Screen":  	return new GenericImage(Path.Combine(_prefixpath, "Soundtracks.jpg"));
				case "Vocal":           	return new GenericImage(Path.Combine(_prefixpath, "Vocal-EasyListening.jpg"));
				case "dailypicks_background":return new GenericImage(Path.Combine(_prefixpath, "DailyPicks_Background.jpg"));
				case "generic_album":   	return new GenericImage(Path.Combine(_prefixpath, "Generic_album.jpg"));
				case "generic_artist":  	return new GenericImage(Path.Combine(_prefixpath, "Generic_artist.jpg"));
				case "generic_venue":   	return new GenericImage(Path.Combine(_prefixpath, "Generic_venue.jpg"));
				default:
					return null;
			}
		}
		
		/// <summary>
		/// Maps any hash to Generic01 through Generic05: the absolute value modulo 5, plus one,
		/// padded to two digits. For example, 7 gives 7 % 5 = 2, plus one, so Generic03.jpg; -12
		/// also gives 3. Results are not cached, but Equals compares paths, so two calls with the
		/// same hash give equal images.
		/// </summary>
		public static GenericImage Random(int hash)
		{
			return new GenericImage(Path.Combine(_prefixpath, string.Format("Generic{0:00}.jpg", (Math.Abs(hash) % 5) + 1)));
		}

		private string _path;

		private GenericImage(string path)
		{
			_path = path;
		}
		
		public ImageSpec GetImageSpec()
		{
			return new FileImageSpec(_path, 512);
		}
		
		public override bool Equals(object o)
		{
			if(o == null)
				return false;
			if((o is GenericImage) == false)
				return false;
			return ((GenericImage)o)._path == _path;
		}

		public override int GetHashCode()
		{
			return _path.GetHashCode();
		}
	}
}
