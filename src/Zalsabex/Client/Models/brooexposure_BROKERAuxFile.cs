/*
 * Exposes aux file metadata to the Broo layer and adds opening, file-name and image-spec helpers.
 * method_open takes one path per file: a URL goes to method_open_web_url, a file on a remote
 * broker is downloaded to a temp file in the background and then opened, and a local file is
 * opened from local storage by its key.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Extension(typeof(Zalsabex.Broker.Api.AuxFile))]
	[ExposeProperty("aux_file_id", "AuxFileId")]
	[ExposeProperty("broker", "Broker")]
	[ExposeProperty("source", "Source")]
	[ExposeProperty("content_location", "ContentLocation")]
	[ExposeProperty("file_size", "FileSize")]
	[ExposeProperty("file_key", "FileKey")]
	[ExposeProperty("modification_time", "ModificationTime")]
	[ExposeProperty("creation_time", "CreationTime")]
	[ExposeProperty("type", "Type")]
	[ExposeProperty("image_properties", "ImageProperties")]
	[ExposeProperty("document_properties", "DocumentProperties")]
	[ExposeProperty("title", "Title")]
	[ExposeProperty("subtitle", "Subtitle")]
	[ExposeProperty("url", "Url")]
	public static class brooexposure_BROKERAuxFile
	{
		static readonly char[] _slashes = new[] { '\\', '/' };

		/// <summary>
		/// The checks run in order, so a URL wins even for remote files; if no known remote broker
		/// matches the broker id, or a local file has no FileKey, nothing happens.
		/// </summary>
		public static void method_open(Zalsabex.Broker.Api.AuxFile auxfile)
		{
			if (auxfile.Url != null)
			{
				RootBase.Instance.method_open_web_url(auxfile.Url);
			}
			else if (auxfile.Broker != RootBase.Instance.LocalBroker)
			{
				RemoteBroker broker =
					RootBase.Instance.LocalBroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(
						x => x.BrokerId == auxfile.Broker.BrokerId);

				if (broker != null)
				{
					string url = broker.GetAuxFileUrl(auxfile);
					string ext = Path.GetExtension(auxfile.ContentLocation.RelativePath)?.ToLower();
					// The download runs off the calling thread and method_open returns at once;
					// only a 200 response is saved, other statuses are ignored, and any exception
					// is only logged.
					Task.Run(async () =>
							 {
								 try
								 {
									 using (var hres = await Base.EasyHttp.GetAsync(new Base.EasyHttp.Params { Url = url }))
									 {
										 if (hres.StatusCode == 200)
										 {
											 var tmpdir = Path.GetTempPath();
											 if (!Directory.Exists(tmpdir))
												 Directory.CreateDirectory(tmpdir);
											 using (var s = hres.GetStream())
											 {
												 // GetTempFileName gives a unique name, and appending
												 // the lowercased original extension lets the opener
												 // choose an app by file type.
												 string tmp_path = Path.GetTempFileName() + ext;
												 using (var fs = File.OpenWrite(tmp_path))
												 {
													 await s.CopyToAsync(fs);
												 }
												 RootBase.OpenFileWithApp(tmp_path);
											 }
										 }
									 }
								 }
								 catch (Exception ex)
								 {
									 Eldelin.Debug.WriteWarning("failed to open auxfile: " + ex);
								 }
							 });
				}
			}
			else if (auxfile.FileKey != null)
			{
				try
				{
					RootBase.OpenFileWithApp(RootBase.Instance.LocalBroker.GetLocalStoragePath(
					                     auxfile.ContentLocation.LocationId,
					                     auxfile.FileKey.Value));
				}
				catch (Exception ex)
				{
					Eldelin.Debug.WriteWarning("failed to open auxfile: " + ex);
				}
			}
		}

		/// <summary>
		/// Returns the part after the last slash or backslash: a\b/c.pdf gives c.pdf, a name
		/// without slashes is returned whole, and a null path gives an empty string.
		/// </summary>
		public static string property_get_file_name(Zalsabex.Broker.Api.AuxFile o)
		{
			if (o.ContentLocation.RelativePath == null)
				return "";
			int nSlash = o.ContentLocation.RelativePath.LastIndexOfAny(_slashes);
			if (nSlash < 0)
				return o.ContentLocation.RelativePath;
			return o.ContentLocation.RelativePath.Substring(nSlash + 1);
		}

		public static ImageSpec method_get_spec(Zalsabex.Broker.Api.AuxFile o, float width, float height, float scaleFactor)
		{
			return RootBase.Instance.ImageHelper.GetImageSpec(o, width, height, scaleFactor);
		}
	}
}
