/*
 * Fetches a station or show description from TuneIn's OPML service and turns it into ChannelData.
 * DescribeStationOrShow builds the request URL and passes a callback to ExecuteRequest.
 * ExecuteRequest sends an HTTP request with a ten-second timeout, loads the body as XML and wraps
 * it in _OPMLResponse. That wrapper reads the head status and then either the fault text or the
 * title and body nodes. The callback walks the body outlines and answers with channel data,
 * NotFound or NetworkError.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Base;

using Eldelin.Broker.Api;

using EX=System.Exception;

namespace Eldelin.Broker.Radio {

/* Top-level element: <opml version="1">

   Status, with HTTP-ish values:

        <head>
            <status>200</status>
        </head>

   Error conditions:

        <head>
            <status>400</status>
            <fault>Something bad</fault>
        </head>

   Details:

        <body>
            <outline type="object" guide_id="s21573" item="station">
                <station>
                    <name>Soma FM - Groove Salad</name>
                    <logo size="large">http://radiotime-logos.s3.amazonaws.com/s21573.png</logo>
                    <url>http://somafm.com</url>
                </station>
            </outline>
        </body>

        <body>
            <outline type="object" guide_id="t273248044" item="topic">
                <topic>
                    <title>Into the Blue (S18E07)</title>
                    <logo>http://gonf-logos.s3.amazonaws.com/t273248044.jpg</logo>
                    <location>Los Angeles</location>
                </topic>
            </outline>
        </body>

*/

public static class TuneIn
{
  #region Radiotime API

    /// <summary>
    /// The status of a reply. OK means success. InternalError covers failures on this side
    /// (transport, read or parse). RemoteFailure means the OPML head reported a status other than
    /// 200.
    /// </summary>
    private enum RadioTimeOPMLStatus
    {
        Invalid,
        OK,
        InternalError,
        RemoteFailure
    }

    /// <summary>
    /// Holds one reply. IsError is true for every status except OK. Only an OK reply sets
    /// BodyNodes, and it sets Title only when the head has one.
    /// </summary>
    private class _OPMLResponse
    {
        public readonly RadioTimeOPMLStatus Status;
        public readonly string ErrorText;
        public readonly string Title;

        public readonly XmlNodeList BodyNodes;

        public bool IsError
        {
            get { return this.Status != RadioTimeOPMLStatus.OK; }
        }

        /// <summary>
        /// The error form used when no usable document exists. Title and BodyNodes stay null, so
        /// callers check IsError first.
        /// </summary>
        public _OPMLResponse( string errortext )
        {
            this.Status = RadioTimeOPMLStatus.InternalError;
            this.ErrorText = errortext;
        }

        /// <summary>
        /// A missing status element counts as 200. A non-numeric status makes Convert.ToInt32
        /// throw, and ExecuteRequest catches that as a parse error.
        /// </summary>
        public _OPMLResponse( XmlDocument doc ) 
        {
            XmlNode staNode = doc.SelectSingleNode("/opml/head/status");

            // For example, <status>400</status> gives 400, not 200, so Status becomes
            // RemoteFailure and the fault text is read.
            if ((staNode == null ? 200 : Convert.ToInt32(staNode.InnerText)) != (int)System.Net.HttpStatusCode.OK)
            {
                this.Status = RadioTimeOPMLStatus.RemoteFailure;
                // Without a fault element, SelectSingleNode returns null and the InnerText access
                // throws, so the catch stores placeholder text.
                try {
                    this.ErrorText = doc.SelectSingleNode("/opml/head/fault").InnerText;
                }
                catch {
                    this.ErrorText = "<no fault tag present>";
                }
            }
            else
            {
                this.Status = RadioTimeOPMLStatus.OK;
                XmlNode titleNode = doc.SelectSingleNode("/opml/head/title");
                if (titleNode != null)
                    this.Title = titleNode.InnerText;
                // A document without /opml/body throws here, and the exception reaches the parse
                // catch in ExecuteRequest.
                this.BodyNodes = doc.SelectSingleNode("/opml/body").ChildNodes;
            }
        }
    }

    private static void ExecuteRequest(string url, Callback<_OPMLResponse> cb)
    {
        ExecuteRequest(url, "GET", cb);
    }

    /// <summary>
    /// This method is async void, so callers cannot await it. The reply arrives only through cb,
    /// which runs inside the using block before the response is disposed.
    /// </summary>
    private static async void ExecuteRequest(string url, string method, Callback<_OPMLResponse> cb)
    {
        var hparams = new EasyHttp.Params { 
            Url = url,
            TimeOut = TimeSpan.FromSeconds(10)
        };

        using( var hres = await EasyHttp.GetAsync(hparams))
        {
            if (hres.StatusCode == (int)System.Net.HttpStatusCode.OK)
            {
                // The body is read only on HTTP 200. A read failure is logged and becomes an
                // InternalError reply carrying the exception message.
                string d;
                try
                {
                    d = await hres.GetStringAsync();
                }
                catch (Exception err)
                {
                    Log.WriteWarning("[tunein] exception reading response body for '" + url + "': " + err.Message);
                    cb(new _OPMLResponse(err.Message));
                    return;
                }
                // The text is converted back to UTF-8 bytes and loaded from a stream. Any XML or
                // head-parsing exception goes to the catch below.
                try
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.Load(new MemoryStream(Encoding.UTF8.GetBytes(d)));
                    _OPMLResponse response = new _OPMLResponse(xdoc);
                    cb(response);
                }
                catch( EX err) {
                    // Logs the URL, the whole body indented line by line between separator rules,
                    // and the exception, then answers with the exception message.
                    StringBuilder sb = new StringBuilder();
                    
                    sb.AppendLine("Error in data returned from TuneIn Radio");
                    sb.AppendLine("Got Exception for URL [" + url + "]:");
                    sb.AppendLine("----------------------------------------------------------------------------");
                    
                    foreach(string s in d.Split('\n'))
                        sb.AppendLine("    " + s);
                    
                    sb.AppendLine("----------------------------------------------------------------------------");
                    sb.AppendLine("Exception: " + err);
                    sb.AppendLine("----------------------------------------------------------------------------");
                    Log.WriteError(sb.ToString());
                    cb(new _OPMLResponse(err.Message));
                }
            }
            else if (hres.StatusCode == 998)
            {
                // 998 is handled as a network timeout and 999 below as a network error; each is
                // logged and reported with its own error text.
                Log.WriteWarning("[tunein] network timeout for '" + url + "'");
                cb(new _OPMLResponse("NetworkTimeout"));
            }
            else if (hres.StatusCode == 999)
            {
                Log.WriteWarning("[tunein] network error for '" + url + "'");
                cb(new _OPMLResponse("NetworkError"));
            }
            else
            {
                // Any other status yields text such as "HTTP 404", without logging.
                cb(new _OPMLResponse("HTTP " + hres.StatusCode));
            }
        }
    }

    /// <summary>
    /// Trims the text and maps an empty result to null. For example, " Jazz " becomes "Jazz" and "
    /// " becomes null.
    /// </summary>
    private static string _FixInnerText(string p)
    {
        p = p.Trim();
        return p == "" ? null : p;
    }

    /// <summary>
    /// Requests a description of stationid in mp3 and aac formats. Every error reply, whether from
    /// transport, parsing or a non-200 OPML status, is answered as NetworkError.
    /// </summary>
    public static void DescribeStationOrShow(string stationid, ResultCallback<Zalsabex.Broker.Api.ChannelData> cb)
    {
        string url = $"http://opml.radiotime.com/Describe.ashx?id={stationid}&formats=mp3,aac";
        ExecuteRequest( url, response => {
            if (response.IsError)
            {
                cb(Base.Status.NetworkError);
                return;
            }

            // An exception while reading the body, such as an outline whose first child is not an
            // element, is logged and answered as NotFound.
            try
            { 
                var cd = new Zalsabex.Broker.Api.ChannelData();

                // Only element children named outline with type="object" are read; text, comments
                // and other outlines are skipped.
                foreach (XmlNode xnode in response.BodyNodes)
                {
                    if (xnode is XmlElement e && e.Name == "outline" &&
                        e.GetAttribute("type") == "object")
                    {
                        var node = e.FirstChild as XmlElement;
                        var isShow = node.Name =="show";
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            if (child is XmlElement el)
                            {
                                // Fields are copied by element name, and unknown names are
                                // ignored. Both name and title set Name, so whichever comes later
                                // wins.
                                switch (el.Name)
                                {
                                    case "name":
                                        cd.Name = _FixInnerText(el.InnerText);
                                        break;

                                    case "title":
                                        cd.Name = _FixInnerText(el.InnerText);
                                        break;

                                    case "logo":
                                        cd.Image = Zalsabex.Broker.ImageCollection.GetApiImageFromUrl(_FixInnerText(el.InnerText));
                                        break;

                                    case "url":
                                        cd.Website = _FixInnerText(el.InnerText);
                                        break;

                                    case "band":
                                        cd.Band = _FixInnerText(el.InnerText);
                                        break;

                                    case "frequency":
                                        cd.Frequency = _FixInnerText(el.InnerText);
                                        break;

                                    case "location":
                                        cd.Location = _FixInnerText(el.InnerText);
                                        break;

                                    case "language":
                                        // Only one language is kept; a second language element
                                        // replaces the first.
                                        cd.Languages = new[] { _FixInnerText(el.InnerText) };
                                        break;

                                    case "description":
                                        cd.Description = _FixInnerText(el.InnerText);
                                        break;
                                }
                            }
                        }

                        // Success needs a non-null Name and an element that is not a show.
                        // <station><name>X</name></station> succeeds, while a show or a blank name
                        // gives NotFound. The tune URL reuses stationid with the same formats, and
                        // the id is recorded as a TuneIn station Sooid.
                        if (cd.Name != null && !isShow)
                        {
                            cd.MediaUrls.Add($"http://opml.radiotime.com/Tune.ashx?id={stationid}&formats=mp3,aac");
                            cd.SourceIds.Add(new Sooid(Zalsabex.SooidType.TuneInStation, stationid));
                            cb(cd);
                        }
                        else
                        {
                            cb(Base.Status.NotFound);
                        }
                    }
                }
            }
            catch(Exception err)
            {
                Log.WriteWarning("Error Prasing TuneIn Radio station description: " + err);
                cb(Base.Status.NotFound);
            }
        });
    }
  #endregion
}

}
