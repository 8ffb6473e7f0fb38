/*
 * Extension methods that expose AuxFile and AuxFileImageProperties members to script code, and add
 * a file name, an aspect ratio and an open action. method_open picks one of three paths: a web
 * URL, a download from a remote broker into a temp file, or a file in local storage. Both file
 * paths hand the file to the system's default app, and failures are only logged as warnings.
 */
using Zendazo;
using QuameRio;
using Meltelio;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Base;
using System.Net.Http;
using System.IO;
using CalriRio;

namespace Eldelin.Client.Models
{
	[Extension(typeof(AuxFile))]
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
		/// <summary>
		/// A non-null Url takes priority over any stored content. A file owned by another broker is
		/// fetched over HTTP; otherwise it is opened from local storage.
		/// </summary>
		public static void method_open(AuxFile auxfile)
		{
			void open_url()
			{
				RootBase.Instance.method_open_web_url(auxfile.Url);
			}

			void open_aux_file()
			{
				// Without a FileKey there is no local path to build, so nothing opens and nothing
				// is logged.
				if (auxfile.FileKey.HasValue)
				{
					try
					{
						Base.Utils.OpenFileWithApp(RootBase.Instance.LocalBroker
							.GetLocalStoragePath(auxfile.ContentLocation.LocationId, auxfile.FileKey.Value));
					}
					catch (Exception ex)
					{
						Eldelin.Debug.WriteWarning("failed to open auxfile: " + ex);
					}
				}
			}


			if (auxfile.Url != null)
			{
				open_url();
				return;
			}

			if (auxfile.Broker != RootBase.Instance.LocalBroker)
			{

				// Brokers are matched by BrokerId, not by reference. If no connected remote broker
				// has that id, the method returns without opening anything.
				var remotebroker = RootBase.Instance.LocalBroker.DistributedBroker.AllRemoteBrokers
					.FirstOrDefault((x) => x.BrokerId == auxfile.Broker.BrokerId);

				if (remotebroker == null)
				{
					return;
				}

				string url = remotebroker.GetAuxFileUrl(auxfile);
				// The extension is read here so the temp file keeps it and the system picks the
				// right app for it.
				var ext = Path.GetExtension(auxfile.ContentLocation.RelativePath)?.ToLower();

				// The download runs as a detached task, so method_open returns before it finishes.
				// Every error inside is caught and logged, so none reaches the caller.
				_ = Task.Run(async () =>
				{
					try
					{
						using (var hres = await EasyHttp.GetAsync(new Base.EasyHttp.Params { Url = url }))
						{
							// Any status other than 200 is dropped silently and no file is
							// written.
							if (hres.StatusCode == (int)HttpStatusCode.OK)
							{
								var folder = Path.GetTempPath();

								if (!Directory.Exists(folder))
								{
									Directory.CreateDirectory(folder);
								}

								using (var s = hres.GetStream())
								{
									var tmp_path = Path.GetTempFileName() + ext;
							
									using (var fs = File.OpenWrite(tmp_path))
									{
										await s.CopyToAsync(fs);
									}

									Base.Utils.OpenFileWithApp(tmp_path);

								}
							}
						}
					}
					catch(Exception ex)
					{
						Eldelin.Debug.WriteWarning("failed to open auxfile: " + ex);
					}
				});
			}

			else
			{
				open_aux_file();
			}
		}

		/// <summary>
		/// Returns the text after the last '\' or '/'. For "music/a\cover.jpg" the index points at
		/// '\', so the result is "cover.jpg". A path with no separator is returned whole, and a
		/// null path gives "".
		/// </summary>
		public static string property_get_file_name(AuxFile o)
		{
			if(o.ContentLocation.RelativePath==null)
			{
				return "";
			}

			var idx = o.ContentLocation.RelativePath.LastIndexOfAny(new char[] { '\\', '/' });
			if(idx < 0)
			{
				return o.ContentLocation.RelativePath;
			}

			return o.ContentLocation.RelativePath.Substring(idx+1);
		}

		public static ImageSpec method_get_spec(AuxFile o, float width, float height, float scaleFactor)
		{
			return RootBase.Instance.ImageHelper.GetImageSpec(o, width, height, scaleFactor);
		}
	}

	[Extension(typeof(AuxFileImageProperties))]
	[ExposeProperty("format", "Format")]
	[ExposeProperty("width", "Width")]
	[ExposeProperty("height", "Height")]
	[ExposeProperty("bpp", "Bpp")]
	[ExposeProperty("type", "Type")]
	public static class brooexposure_BROKERAuxFileImageProperties
	{
		/// <summary>
		/// Both values are cast to double first, so 1920 by 1080 gives 1.777… rather than an
		/// integer quotient. A zero Height gives Infinity or NaN instead of throwing.
		/// </summary>
		public static double? property_get_aspect_ratio(AuxFileImageProperties o)
		{
			return (double)o.Width / (double)o.Height;
		}
	}
}
