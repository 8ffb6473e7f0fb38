/*
 * Represents one UPnP service parsed from a device description's <service> element and invokes its
 * actions over SOAP. The internal constructor reads the type, id and URLs from an XmlTextReader,
 * resolving relative URLs against a base URL, and rejects an incomplete entry. DoAction builds a
 * SOAP envelope from name/value pairs, POSTs it to the control URL and turns the reply into an
 * ActionResult. Subscribe opens an event subscription at the eventSubURL, and Schema fetches the
 * SCPD on first use.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Audio.UPnP {
	public class Service : IUpnpEventSource
  {
    private string _servicetype;
    private int _version;
    private string _serviceid;
    private Uri _controlurl;
    private Uri _eventsuburl;
    private Uri _scpdurl;
    private Schema _schema;

    IUpnpSubscription IUpnpEventSource.Subscribe()
    {
      return Subscribe();
    }

    public EventSubscription Subscribe()
    {
			var s = new EventSubscription(_eventsuburl);
			s.Subscribe();
			return s;
		}

    /// <summary>
    /// -1 means no override; a set value replaces the parsed version in the namespace and
    /// SOAPAction header that DoAction builds.
    /// </summary>
    private int _overrideversion = -1;

    internal Service(string baseurl, XmlTextReader r)
    {
      // Reads until the closing </service> tag; running out of input first throws
      // InvalidDeviceInfoException.
      if(r.Read())
      {
				while(true)
				{
					if(r.NodeType == XmlNodeType.Element)
					{
                                                if(r.Name == "serviceType") {
					  var t = r.ReadElementString();
					  int li;
					  // Splits a trailing numeric version off the type:
					  // urn:schemas-upnp-org:service:AVTransport:1 becomes
					  // urn:schemas-upnp-org:service:AVTransport with version 1. If the tail is
					  // not a number, the whole string stays the type and TryParse leaves the
					  // version at 0.
					  if((li = t.LastIndexOf(':')) > -1 && int.TryParse(t.Substring(li+1), out _version))
						  t = t.Substring(0, li);
					  _servicetype = t;
					  // ReadElementString has already moved the reader past the element, so
					  // continue skips the Read below, which would otherwise drop the next node.
					  continue;
                                        }
						else if(r.Name == "serviceId")
						{
							_serviceid = r.ReadElementString();
							continue;
						}
						else if(r.Name == "controlURL")
						{
							_controlurl = new Uri(_Combine(baseurl, r.ReadElementString()));
							continue;
						}
						else if(r.Name == "eventSubURL")
						{
							var eventsub = r.ReadElementString();
							// A blank eventSubURL leaves the URL null, which _Validate then
							// rejects.
							if(eventsub.Trim() != "")
								_eventsuburl = new Uri(_Combine(baseurl, eventsub));
							continue;
						}
						else if(r.Name == "SCPDURL")
						{
							_scpdurl = new Uri(_Combine(baseurl, r.ReadElementString()));
							continue;
						}
					}
					else if(r.NodeType == XmlNodeType.EndElement && r.Name == "service")
					{
						_Validate(); return;
					}
					if(!r.Read()) break;
				}
			}
			throw new InvalidDeviceInfoException("missing closing </service> tag");
		}

		string _Combine(string baseurl, string p)
    {
			if(p.StartsWith("http://", StringComparison.Ordinal))
				return p;
    		if(!p.StartsWith('/'))
    			p = "/" + p;
			return baseurl + p;
		}

		public void OverrideVersion(int version)
    {
			_overrideversion = version;
		}

		/// <summary>
		/// Downloaded from SCPDUri on first access over HTTP/1.0 without keep-alive, then cached;
		/// clearing the resolver stops external resources from being fetched during parsing.
		/// </summary>
		public Schema Schema
		{
			get
      {
				if(_schema == null)
				{
					var r = WebRequest.Create(SCPDUri);
					((HttpWebRequest)r).ProtocolVersion = HttpVersion.Version10;
					((HttpWebRequest)r).KeepAlive = false;
					using(var resp = r.GetResponse())
					{
						var xr = new XmlTextReader(resp.GetResponseStream());
						xr.XmlResolver = null;
						_schema = new Schema(xr);
					}
				}
				return _schema;
			}
		}

		/// <summary>
		/// Version and ServiceVersion both report the parsed version and ignore any override.
		/// </summary>
		public int Version
    {
			get { return _version; }
		}

		private int _EffectiveVersion
    {
			get { return _overrideversion != -1 ? _overrideversion : _version; }
		}

		public Task<ActionResult> DoActionAsync(string actionname, params string[] args)
    {
			return Task.Run(() => DoAction(actionname, args));
		}

		public ActionResult DoAction(string actionname, params string[] args)
    {
			// Arguments arrive as flattened name/value pairs, e.g. InstanceID, 0, Speed, 1; an odd
			// count cannot pair up and throws.
			if(args.Length%2 != 0)
				throw new ArgumentException("Incorrect args count");
			byte[] rawpayload;
      // For example urn:schemas-upnp-org:service:AVTransport:1; the SOAPAction header below is
      // this value, a #, and the action name, all in quotes.
      var serviceType = ServiceType + ":" + _EffectiveVersion.ToString();
      var soapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
			using (var ms = new MemoryStream())
			{
				var settings = new XmlWriterSettings {Encoding = new UTF8Encoding(false), Indent = true, IndentChars = "\t"};
				using (var xml = XmlWriter.Create(ms, settings))
				{
          xml.WriteStartDocument();
					xml.WriteStartElement("s", "Envelope", soapNamespace);
					xml.WriteAttributeString("encodingStyle", soapNamespace, "http://schemas.xmlsoap.org/soap/encoding/");
					xml.WriteStartElement("Body", soapNamespace);
					xml.WriteStartElement("u", actionname, serviceType);
					for(var i = 0; i < args.Length; i += 2)
					{
						var argname = args[i]; var argvalue = args[i + 1];
						xml.WriteStartElement(argname, ""); // force no namespace
						xml.WriteString(argvalue);
						xml.WriteEndElement();
					}
					xml.WriteEndElement();
					xml.WriteEndElement();
					xml.WriteEndElement();
					xml.WriteEndDocument();
					xml.Close();
					rawpayload = ms.ToArray();
				}
      }

      var hr = (HttpWebRequest)WebRequest.Create(ControlUri);

			// Sets the limit on the ServicePoint that requests to this control URI's host share.
			hr.ServicePoint.ConnectionLimit = 10;
			// send request
			hr.Method = "POST";
			hr.ContentType = "text/xml; charset=\"utf-8\"";
			hr.Headers["SOAPAction"] = "\"" + serviceType + "#" + actionname + "\"";
			HttpWebResponse resp;
			string sresp = null;
			try
			{
				using(Stream s = hr.GetRequestStream())
					s.Write(rawpayload, 0, rawpayload.Length);
				resp = (HttpWebResponse)hr.GetResponse();
			}
			catch(WebException we)
			{
				// A WebException that carries an HTTP response falls through so the error body is
				// read below; without a response, the failure reports the exception's status.
				resp = (HttpWebResponse)we.Response;
				if(resp == null)
				{
					Log.WriteWarning("[upnp/service] DoAction Request: {0}", we.Message);
					return new ActionResult(true, "doaction request return statuscode: " + we.Status);
				}
			}
			catch(Exception e)
			{
        Log.WriteWarning("[upnp/service] DoAction Request: {0}", e.Message);
				return new ActionResult(true, e.Message);
			}
			try
			{
				using(var sr = new StreamReader(resp.GetResponseStream()))
					sresp = sr.ReadToEnd();
				// Any status other than 200 becomes a failed result whose message is the raw
				// response body.
				if(resp.StatusCode != HttpStatusCode.OK)
          return new ActionResult(true, sresp);
      }
      catch(Exception e)
			{
        Log.WriteWarning("[upnp/service] DoAction Response: {0}", e.Message);
				return new ActionResult(true, e.Message);
			}
			// These flags track whether the reader is inside the SOAP Body and inside the
			// <action>Response element. Only child elements of that response are stored, by local
			// name, so a repeated name keeps its last value.
			var inbody = false;
			var inresponse = false;
			ActionResult ret = new ActionResult(false, null);
			using (var sr = new XmlTextReader(new StringReader(sresp)))
      {
        sr.XmlResolver = null;
        if(sr.Read())
				{
					while(true)
					{
						if(sr.NodeType == XmlNodeType.Element)
						{
							if (sr.NamespaceURI.StartsWith(soapNamespace, StringComparison.Ordinal) && sr.LocalName == "Body")
								inbody = true;
							else if (inbody == false)	{}
							else if(sr.LocalName == actionname + "Response")
								inresponse = true;
							else if (inresponse == false) {}
							else
							{
								ret[sr.LocalName] = sr.ReadElementString();
								continue;
							}
						}
						else if(sr.NodeType == XmlNodeType.EndElement)
						{
							if (sr.NamespaceURI.StartsWith(soapNamespace, StringComparison.Ordinal)&& sr.LocalName == "Body")
								inbody = false;
							else if (inbody && sr.LocalName == actionname + "Response")
								inresponse = false;
						}
						if(!sr.Read()) break;
					}
				}
			}
			// A 200 reply that lacks the expected Response element yields an empty result that is
			// not marked failed.
			return ret;
		}

		public string ServiceType
    {
			get { return _servicetype; }
		}

		public int ServiceVersion
    {
			get { return _version; }
		}

		public string ServiceId
    {
			get { return _serviceid; }
		}

    public Uri ControlUri
    {
			get { return _controlurl; }
		}

    public Uri SCPDUri
    {
			get { return _scpdurl; }
		}
		
		void _Validate()
    {
			if(_controlurl == null) throw new InvalidDeviceInfoException("Service: missing controlURL");
			if(_eventsuburl == null) throw new InvalidDeviceInfoException("Service: missing eventSubURL");
			if(_scpdurl == null) throw new InvalidDeviceInfoException("Service: missing SCPDURL");
			if(_servicetype == null) throw new InvalidDeviceInfoException("Service: missing serviceType");
			if(_serviceid == null) throw new InvalidDeviceInfoException("Service: missing serviceId");
		}

		public override string ToString()
    {
			return "Service={ ServiceType=" + ServiceType +
			  " ServiceVersion=" + ServiceVersion.ToString() +
				" ServiceId=" + ServiceId +
				" ControlUri=" + ControlUri +
				" SCPDUri=" + SCPDUri + " }";			
		}

	}
}
