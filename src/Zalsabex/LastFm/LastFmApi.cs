/*
 * Talks to the Last.fm web service and turns its XML replies into objects. Login and
 * GetUserInformation call Request, which uses _Query to sign the parameters and send them by POST
 * or GET, and gives back the reply body or null on any failure. Login stores the returned session
 * key in SessionKey, and _Query adds it as the sk parameter to later calls, so Login must succeed
 * before calls that need a session. ParseResponse walks a reply with a forward-only reader and
 * hands each album or image element to the Album and Image constructors, which read up to their
 * own end tag and leave the reader on the next sibling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

using Zalsabex.Platform;
using Base;
using Zalsabex;

namespace Zalsabex.LastFm
{

   public class WebServices
   {
      /// <summary>
      /// Endpoint used by Login and by the Request overload that takes no root URL.
      /// </summary>
      const string ROOTURL = "https://ws.audioscrobbler.com/2.0/";
      /// <summary>
      /// Caps the error text copied into the log line, so a 300-character message is logged as its
      /// first 256 characters.
      /// </summary>
      const int MAXERRORTEXTLEN = 256;
      /// <summary>
      /// Set by Login. When it is non-empty, _Query sends it as sk and includes it in the
      /// signature.
      /// </summary>
      public string SessionKey { get; set; }

      /// <summary>
      /// Does the network work on a thread pool thread and posts cb back to the caller's context.
      /// Success is reported only when a session key was found; every other path reports
      /// UnexpectedError.
      /// </summary>
      public void Login(string username, string password, Action<string> cb)
      {
         // Captured before the switch to the pool thread, so that each callback can be posted back
         // to the thread that called Login.
         CallingThread cx = CallingThread.Current;
         ThreadPool.QueueUserWorkItem(async d =>
         {
            Base.Status status = Base.Status.Success;
            try
            {
               // The credentials go out as signed POST fields, and a null reply means Request has
               // already logged the failure.
               string xml = await Request(ROOTURL, "auth.getMobileSession", new[] { "username", username, "password", password }, true);
               if (xml == null)
               {
                  Base.Log.WriteError("last.fm login failed");
                  cx.Post(() => cb(Base.Status.UnexpectedError));
                  return;
               }
               try
               {
                  XmlDocument xml_doc = new XmlDocument();
                  xml_doc.LoadXml(xml);
                  XmlNode node = xml_doc.SelectSingleNode("/lfm/session/key");
                  if (node == null)
                  {
                     Base.Log.WriteError("last.fm login response did not contain a session key");
                     cx.Post(() => cb(Base.Status.UnexpectedError));
                     return;
                  }
                  // Stored before the callback is posted, so cb already sees the new key.
                  SessionKey = node.InnerText;
                  cx.Post(() => cb(status));
               }
               catch (Exception e)
               {
                  Base.Log.WriteError("error logging into last.fm: {0}", e.ToString());
                  cx.Post(() => cb(Base.Status.UnexpectedError));
               }
            }
            catch
            {
               // Catches anything that escapes Request or the inner handler, so that cb is still
               // called once.
               cx.Post(() => cb(Base.Status.UnexpectedError));
            }
         });
      }

      public Task<string> Request(string method, IList<string> pairs, bool usepost = true)
         => Request(ROOTURL, method, pairs, usepost);

      /// <summary>
      /// Returns the body only on HTTP 200. Any other status is logged with the Last.fm error code
      /// and message where they can be found, and null is returned. Exceptions are also logged and
      /// give null, so a null result is the only failure signal callers get.
      /// </summary>
      public async Task<string> Request(string rooturl, string method, IList<string> pairs, bool usepost = true)
      {
         try
         {
            using (Base.IHttpResult result = await _Query(rooturl, method, pairs, usepost))
            {
               if (result.StatusCode == 200)
               {
                  return await result.GetStringAsync();
               }
               else
               {
                  // The body is read even on failure, because it may carry the Last.fm error
                  // element.
                  string failure_xml = await result.GetStringAsync();
                  string error_code = null;
                  string error_message = null;
                  try
                  {
                     XmlDocument doc = new XmlDocument();
                     // An empty or malformed body makes LoadXml throw XmlException, which is
                     // swallowed below so that the regex fallback can run.
                     doc.LoadXml(failure_xml ?? "");
                     XmlNode error_node = doc.SelectSingleNode("/lfm/error");
                     if (error_node != null)
                     {
                        error_code = error_node.Attributes?["code"]?.Value;
                        error_message = error_node.InnerText?.Trim();
                        if (error_message != null && error_message.Length > MAXERRORTEXTLEN)
                           error_message = error_message.Substring(0, MAXERRORTEXTLEN);
                     }
                  }
                  catch (System.Xml.XmlException) { /* invalid xml is handled with regex, backup... */ }
                  // Fallback for bodies that are not well-formed XML. For example, a cut-off body
                  // containing <error code="9"> still gives code 9, but no message.
                  if (String.IsNullOrEmpty(error_code))
                  {
                     System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(failure_xml ?? "", "<error\\s+code=\"(\\d+)\"");
                     if (match.Success)
                        error_code = match.Groups[1].Value;
                  }
                  Base.Log.WriteError($"lastfm RequestAsync failed for method={method} (HTTP {result.StatusCode})"
                     + (String.IsNullOrEmpty(error_code) ? "" : $" lastfm error code={error_code}")
                     + (String.IsNullOrEmpty(error_message) ? "" : $" lastfm error={error_message}")
                  );
               }
            }
         }
         catch(Exception x)
         {
            Base.Log.WriteException("Exception in request to last.fm", x);
         }
         return null;
      }

      /// <summary>
      /// Asynchronous, but returns nothing to await, so every exception is caught here and reported
      /// through cb. Unlike Login, cb is called directly and not posted to a captured context.
      /// </summary>
      public async void GetUserInformation(Base.ResultCallback<UserInfo> cb)
      {
         try
         {
            // No user parameter is passed, so only method, api_key and, if it is set, sk are sent.
            String response = await Request("user.getInfo", new string[] { });
            if( response == null)
            {
               Base.Log.WriteError("empty reply while getting user information from last.fm");
               cb(Base.Status.UnexpectedError);
               return;
            }
            try
            {
               UserInfo info = new UserInfo();
               XmlDocument xml_doc = new XmlDocument();
               xml_doc.LoadXml(response);
               // Only the large image is looked at. ImageUrl stays unset if there is none.
               XmlNode node = xml_doc.SelectSingleNode("/lfm/user/image[@size='large']");
               if(node != null && !String.IsNullOrEmpty(node.InnerText))
               {
                  info.ImageUrl = node.InnerText;
               }
               node = xml_doc.SelectSingleNode("/lfm/user/name");
               if(node != null && !String.IsNullOrEmpty(node.InnerText))
               {
                  info.Username = node.InnerText;
               }
               else
               {
                  // Username is never left null, while Name may stay null when realname is missing
                  // or empty.
                  info.Username = "";
               }
               node = xml_doc.SelectSingleNode("/lfm/user/realname");
               if(node != null && !String.IsNullOrEmpty(node.InnerText))
               {
                  info.Name = node.InnerText;
               }
               cb(info);
            }
            catch (Exception e)
            {
               Base.Log.WriteError("error getting user information from last.fm: {0}", e.ToString());
               cb(Base.Status.UnexpectedError);
            }
         }
         catch
         {
            cb(Base.Status.UnexpectedError);
         }
      }

      // private
      Task<Base.IHttpResult> _Query(String rooturl, string method, IList<string> pairs, bool usepost)
      {
         // Builds the signed parameter set and starts the HTTP call. pairs must alternate name and
         // value, because an odd count indexes past the end at pairs[i + 1].
         List<QueryParameter> parameters = new List<QueryParameter>();

         for (int i = 0; i < pairs.Count; i = i + 2)
         {
            parameters.Add(new QueryParameter(pairs[i], pairs[i + 1]));
         }

         // method, api_key and sk are parameters like any other, so they are sorted and signed
         // along with the caller's pairs.
         parameters.Add(new QueryParameter("method", method));
         parameters.Add(new QueryParameter("api_key", _consumerKey));
         if (!String.IsNullOrEmpty(SessionKey))
            parameters.Add(new QueryParameter("sk", SessionKey));

         // The signature depends on this order: names are sorted ordinally, and equal names are
         // ordered by value, so the same input always gives the same signature.
         parameters.Sort(new QueryParameterComparer());

         // Name and value are joined with no separators or escaping. For example, api_key=k and
         // method=m give "api_keykmethodm", and the secret is added at the end.
         StringBuilder sb = new StringBuilder();
         foreach (QueryParameter p in parameters)
         {
            sb.AppendFormat("{0}{1}", p.Name, p.Value);
         }
         sb.Append(_consumerSecret);

         // The MD5 digest is written as 32 lowercase hex characters.
         string api_sig = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(sb.ToString()))).ToLowerInvariant();

         // The same URL-encoded string is the POST body or the GET query. api_sig is appended
         // after signing and is not part of the hashed text.
         var url = new StringBuilder();
         foreach (QueryParameter p in parameters)
         {
            url.AppendFormat("&{0}={1}", p.Name, UrlEncoding.Encode(p.Value));
         }
         url.AppendFormat("&api_sig={0}", api_sig);

         var sUrl = usepost ? rooturl : (rooturl + "?" + url.ToString());
         // Every request uses a 30-second timeout and the external client user agent.
         return Base.EasyHttp.QueryAsync(
             usepost ? HttpMethod.Post : HttpMethod.Get,
             new Base.EasyHttp.Params
             {
                Url = sUrl,
                UserAgent = ClientUserAgent.Instance.External,
                TimeOut = TimeSpan.FromSeconds(30),
                Content = usepost ? Base.EasyHttp.ContentFromString(url.ToString(), "application/x-www-form-urlencoded") : null
             }
         );
      }

      /// <summary>
      /// Returns a list of Album and Image objects in document order, or null for a failed status
      /// that has no error element. A failed reply that has an error element throws
      /// LastFmException, which is not caught here.
      /// </summary>
      public static List<object> ParseResponse(string xml)
      {
         List<object> response = new List<object>();

         XmlTextReader xr = new XmlTextReader(new System.IO.StringReader(xml));
         // With DTD processing prohibited, a DOCTYPE raises XmlException, which is logged below
         // while the items read so far are returned.
         xr.DtdProcessing = DtdProcessing.Prohibit;

         try
         {
            xr.MoveToContent();

            // The root element must be lfm, otherwise the reply is treated as invalid XML.
            if (!xr.IsStartElement() || xr.Name != "lfm")
            {
               throw new XmlException("invalid xml");
            }

            if (xr["status"] == "failed")
            {
               xr.Read();
               while (xr.IsStartElement())
               {
                  if (xr.Name == "error")
                     throw new LastFmException(Convert.ToInt32(xr["code"]), xr.ReadInnerXml().Trim());
                  xr.Skip();
               }
               // A null result tells a failed reply with no error element apart from an empty list
               // on success.
               return null;
            }

            xr.Read();

            while (xr.IsStartElement())
            {
               switch (xr.Name)
               {
                  case "album":
                     response.Add(new Album(xr));
                     break;
                  // The images wrapper holds only image elements, and each child is handed to
                  // Image. The Read after the loop consumes the wrapper's end tag.
                  case "images":
                     xr.Read();
                     while (xr.IsStartElement())
                     {
                        response.Add(new Image(xr));
                     }
                     xr.Read();
                     break;
                  default:
                     xr.Skip();
                     break;
               }
            }

            // Consumes the lfm end tag.
            xr.Read();
         }
         catch (XmlException e)
         {
            // On malformed XML, the items parsed before the error are still returned.
            Eldelin.Debug.WriteError("invalid lastfm xml: " + e);
         }

         return response;
      }

      /// <summary>
      /// _consumerKey is sent as api_key. _consumerSecret is never sent and is only hashed into
      /// api_sig.
      /// </summary>
      string _consumerKey = "YOUR_API_KEY";
      string _consumerSecret = "YOUR_API_SECRET";

      /// <summary>
      /// An immutable name and value pair.
      /// </summary>
      class QueryParameter
      {
         string name;
         string value;

         public QueryParameter(string name, string value)
         {
            this.name = name;
            this.value = value;
         }

         public string Name
         {
            get { return name; }
         }

         public string Value
         {
            get { return value; }
         }
      }

      class QueryParameterComparer : IComparer<QueryParameter>
      {
         #region IComparer<QueryParameter> Members

         public int Compare(QueryParameter x, QueryParameter y)
         {
            // Equal names fall back to an ordinal comparison of values, so duplicate names still
            // get a fixed order.
            if (x.Name == y.Name)
            {
               return string.Compare(x.Value, y.Value, StringComparison.Ordinal);
            }
            else
            {
               return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
            }
         }
         #endregion

      }

   }

   /// <summary>
   /// Carries the numeric Last.fm error code and its text. For example, code 4 with "Invalid" gives
   /// the message "Invalid (error 4)".
   /// </summary>
   public class LastFmException : ApplicationException
   {
      public int ErrorCode
      {
         get;
         private set;
      }
      public string ErrorMessage
      {
         get;
         private set;
      }

      public LastFmException(int errcode, string s)
         : base(s + " (error " + errcode + ")")
      {
         this.ErrorCode = errcode;
         this.ErrorMessage = s;
      }
   }

   public class Utils
   {
      /// <summary>
      /// ReadInnerXml moves the reader past the element, so callers can loop to the next sibling.
      /// Text that is only whitespace gives null.
      /// </summary>
      public static string GetNodeText(XmlTextReader xr)
      {
         string text = xr.ReadInnerXml().Trim(); // we Trim() here
         return text.Length > 0 ? text : null;
      }

      /// <summary>
      /// Returns -1 when the element is empty, while a non-numeric value makes int.Parse throw
      /// FormatException.
      /// </summary>
      public static int GetNodeInt(XmlTextReader xr)
      {
         string text = GetNodeText(xr);

         if (text == null)
         {
            return -1;
         }

         return int.Parse(text);
      }

      public static NullDate GetNodeDate(XmlTextReader xr)
      {
         NullDate d = new NullDate();
         string text = GetNodeText(xr);
         return d;
      }

      /// <summary>
      /// Parses and re-serializes the XML with indentation. Invalid input makes LoadXml throw.
      /// </summary>
      public static string PrettifyXml(string xml)
      {
         XmlDocument xmlDoc = new XmlDocument();
         xmlDoc.LoadXml(xml);
         System.IO.StringWriter sw = new System.IO.StringWriter();
         XmlTextWriter xmlTextWriter = new XmlTextWriter(sw)
         {
            Formatting = Formatting.Indented
         };
         xmlDoc.WriteContentTo(xmlTextWriter);
         return sw.GetStringBuilder().ToString();
      }
   }

   /// <summary>
   /// The reader must be on an album start tag. The constructor reads the children and consumes the
   /// end tag.
   /// </summary>
   public class Album
   {
      /// <summary>
      /// Declaration order is the ranking used by s &gt; ImageSize, so extralarge beats large.
      /// </summary>
      public enum Size
      {
         small,
         medium,
         large,
         extralarge
      }

      public string Name;
      public string Artist;
      public string Id;
      public string MbId;
      public string Url;
      public NullDate ReleaseDate;
      public string Image;
      public Size ImageSize;
      /// <summary>
      /// Left at 0 when the element is absent, and set to -1 when it is present but empty.
      /// </summary>
      public int Listeners;
      public int PlayCount;

      public Album(XmlTextReader xr)
      {
         xr.Read();
         while (xr.IsStartElement())
         {
            string name = xr.Name;
            switch (name)
            {
               case "name":
                  Name = Utils.GetNodeText(xr);
                  break;
               case "artist":
                  Artist = Utils.GetNodeText(xr);
                  break;
               case "id":
                  Id = Utils.GetNodeText(xr);
                  break;
               case "mbid":
                  MbId = Utils.GetNodeText(xr);
                  break;
               case "url":
                  Url = Utils.GetNodeText(xr);
                  break;
               case "releasedate":
                  ReleaseDate = Utils.GetNodeDate(xr);
                  break;
               case "image":
                  // The size attribute must name a member of Size, otherwise Enum.Parse throws.
                  // With sizes small, then large, then medium, the large URL is the one kept.
                  Size s = Enum.Parse<Size>(xr["size"]);
                  if (Image == null || s > ImageSize)
                  {
                     Image = Utils.GetNodeText(xr);
                     ImageSize = s;
                  }
                  else
                  {
                     // Skip is needed here because the element was not consumed, and the loop
                     // would otherwise see it again.
                     xr.Skip();
                  }
                  break;
               case "listeners":
                  Listeners = Utils.GetNodeInt(xr);
                  break;
               case "playcount":
                  PlayCount = Utils.GetNodeInt(xr);
                  break;
               default:
                  xr.Skip();
                  break;
            }
         }
         // Consumes the album end tag.
         xr.Read();
      }
   }


   /// <summary>
   /// Reads one image element and keeps the URL of its largest listed size, together with its vote
   /// counts.
   /// </summary>
   public class Image
   {
      /// <summary>
      /// Declaration order is the ranking, so largesquare ranks above large but below extralarge.
      /// </summary>
      public enum Size
      {
         small,
         medium,
         large,
         largesquare,
         extralarge,
         original
      }

      public string Url;
      public Size ImageSize;
      public int UpVotes;
      public int DownVotes;

      public Image(XmlTextReader xr)
      {
         xr.Read();
         while (xr.IsStartElement())
         {
            string name = xr.Name;
            switch (name)
            {
               case "sizes":
                  xr.Read();
                  while (xr.IsStartElement())
                  {
                     // Tracks whether GetNodeText already moved the reader. If it did not, the
                     // element is skipped so the loop does not stop on it.
                     bool consumed = false;
                     try
                     {
                        Size s = Enum.Parse<Size>(xr["name"]);
                        if (Url == null || s > ImageSize)
                        {
                           Url = Utils.GetNodeText(xr);
                           ImageSize = s;
                           consumed = true;
                        }
                     }
                     catch (Exception e)
                     {
                        // An unknown or missing size name is logged, and that element is skipped.
                        Eldelin.Debug.WriteWarning("while parsing lastfm image: " + e.ToString());
                     }
                     if (!consumed)
                        xr.Skip();
                  }
                  xr.Read();
                  break;
               case "votes":
                  xr.Read();
                  // Missing vote elements leave the counts at 0, and empty ones give -1.
                  while (xr.IsStartElement())
                  {
                     switch (xr.Name)
                     {
                        case "thumbsup":
                           UpVotes = Utils.GetNodeInt(xr);
                           break;
                        case "thumbsdown":
                           DownVotes = Utils.GetNodeInt(xr);
                           break;
                        default:
                           xr.Skip();
                           break;
                     }
                  }
                  xr.Read();
                  break;
               default:
                  xr.Skip();
                  break;
            }
         }
         xr.Read();
      }

      public override string ToString()
      {
         return Url + " upvotes: " + UpVotes + " downvotes: " + DownVotes;
      }
   }
}
