// STAND-IN, not the real product: a small local replacement for the IXMEFEN and IXMEFEN monitor SOAP web
// services, which cannot be had here. Written from the callers in 001/004/005 only.
//
// Start:  mono ixmefen-server.exe <port> <usersfile> <packagefolder>
//   listens on http://127.0.0.1:<port>/ and answers SOAP 1.1 RPC/encoded POSTs to any path ending in
//   /services/IXMEFENService or /services/IXMEFENMonitorService (replies in the namespace of the request).
//   <usersfile>: see users.txt beside this file (registered users, logins, paper-out accounts).
//   <packagefolder>: every sent package is stored as <packagefolder>/<id>/<filename> (attachments un-compressed).
//   GET http://127.0.0.1:<port>/view/<id> plays a recipient opening package <id>: it becomes VIEWED.
// State (package statuses, monitor sites) lives in memory; ids go on from the highest folder in <packagefolder>.
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace IxmefenServer
{
	/// <summary>
	/// Main needs exactly three arguments, builds a Server, starts it and then sleeps forever, so
	/// the process runs until it is killed. A background thread accepts each connection and queues
	/// it on the thread pool. Handle parses the body into a Request, which follows href="#id"
	/// multi-refs and turns xsi:nil into null. It then calls Ixmefen or Monitor under the one
	/// shared lock and wraps the returned string, escaped, in an xsd:string return element; any
	/// exception becomes a SOAP fault with status 500. Every operation except serviceVersion first
	/// checks in0 and in1 against the users file, comparing with the Base64 MD5 of the clear
	/// password when in2 is true. Attachments are gunzipped when flagged before anything is
	/// written, so a bad one leaves no package folder behind.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if(args.Length != 3)
			{
				Console.Error.WriteLine("usage: ixmefen-server.exe <port> <usersfile> <packagefolder>");
				return 1;
			}
			Server server = new Server(int.Parse(args[0]), args[1], args[2]);
			server.Start();
			Console.WriteLine("ixmefen-server (stand-in) listening on http://127.0.0.1:" + args[0] + "/");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}

	/// <summary>
	/// The stand-in server: HttpListener on 127.0.0.1, state guarded by one lock.
	/// </summary>
	public class Server
	{
		private const string NS_SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string NS_ENC = "http://schemas.xmlsoap.org/soap/encoding/";
		private const string NS_XSI = "http://www.w3.org/2001/XMLSchema-instance";
		private const string DATEFORMAT = "yyyy-MM-dd HH:mm:ss";
		private static string[] IXMEFEN_OPS = {"serviceVersion", "isRegisteredUser", "areRegisteredUsers",
			"areRegisteredUsersEx", "sendPackage", "sendPackageEx", "sendPackageEx2", "sendPackageEx3",
			"getExtendedPackageStatus", "getExtendedPackageStatusEx", "getPackageTrackingIds"};
		private static string[] MONITOR_OPS = {"serviceVersion", "monitorRegister", "monitorPing", "monitorReport",
			"monitorDetail", "monitorDeregister"};

		private HttpListener m_listener;
		private Thread m_thread;
		private string m_sPackageDir;
		private Hashtable m_mapPasswords = new Hashtable(StringComparer.OrdinalIgnoreCase);	// name -> clear password or null
		private Hashtable m_mapPackages = new Hashtable();	// id -> Package
		private Hashtable m_mapSites = new Hashtable();		// site id -> Site
		private int m_nNextId = 1;
		private int m_nNextSite = 1;
		private object m_lock = new object();

		private class Package
		{
			public string Id, Owner, From, Subject, Body;
			public string[] To;
			public ArrayList Files = new ArrayList();
			public DateTime Received, Viewed = DateTime.MinValue;
		}

		private class Site
		{
			public string Name, Address, Email, Version, ConfigPath, Config;
			public int PingMinutes, ReportMinutes, Total, LastCount;
			public DateTime LastPing;
		}

		public Server(int nPort, string sUsersFile, string sPackageDir)
		{
			foreach(string sLine in File.ReadAllLines(sUsersFile))
			{
				string s = sLine.Trim();
				if(s.Length == 0 || s.StartsWith("#"))
				{
					continue;
				}
				string[] arrParts = s.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
				m_mapPasswords[arrParts[0]] = arrParts.Length > 1 ? arrParts[1] : null;
			}
			m_sPackageDir = sPackageDir;
			Directory.CreateDirectory(sPackageDir);
			foreach(string sDir in Directory.GetDirectories(sPackageDir))
			{
				int nId;
				if(int.TryParse(Path.GetFileName(sDir), out nId) && nId >= m_nNextId)
				{
					m_nNextId = nId + 1;
				}
			}
			m_listener = new HttpListener();
			m_listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
		}

		public void Start()
		{
			m_listener.Start();
			m_thread = new Thread(new ThreadStart(Listen));
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		public void Stop()
		{
			m_listener.Close();
		}

		private void Listen()
		{
			while(true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = m_listener.GetContext();
				}
				catch(Exception)
				{
					return;	// closed
				}
				ThreadPool.QueueUserWorkItem(new WaitCallback(Handle), ctx);
			}
		}

		private void Handle(object state)
		{
			HttpListenerContext ctx = (HttpListenerContext) state;
			int nStatus = 200;
			string sType = "text/xml; charset=utf-8";
			string sReply;
			try
			{
				string sPath = ctx.Request.Url.AbsolutePath.TrimEnd('/');
				if(ctx.Request.HttpMethod == "GET" && sPath.IndexOf("/view/") >= 0)
				{
					sType = "text/plain; charset=utf-8";
					sReply = View(sPath.Substring(sPath.LastIndexOf('/') + 1));
					if(sReply == null)
					{
						nStatus = 404;
						sReply = "no such package";
					}
				}
				else if(ctx.Request.HttpMethod == "POST" && (sPath.EndsWith("/services/IXMEFENService")
					|| sPath.EndsWith("/services/IXMEFENMonitorService")))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(ctx.Request.InputStream);
					Request req = new Request(doc);
					string sResult;
					lock(m_lock)
					{
						sResult = sPath.EndsWith("/services/IXMEFENService") ? Ixmefen(req) : Monitor(req);
					}
					if(sResult == null)
					{
						throw new ApplicationException("No such operation: " + req.Op.LocalName);
					}
					sReply = Envelope("<ns1:" + req.Op.LocalName + "Response soapenv:encodingStyle=\"" + NS_ENC
						+ "\" xmlns:ns1=\"" + Escape(req.Op.NamespaceURI) + "\"><" + req.Op.LocalName
						+ "Return xsi:type=\"xsd:string\">" + Escape(sResult) + "</" + req.Op.LocalName
						+ "Return></ns1:" + req.Op.LocalName + "Response>");
				}
				else
				{
					nStatus = 404;
					sType = "text/plain; charset=utf-8";
					sReply = "not found";
				}
			}
			catch(Exception exp)
			{
				nStatus = 500;
				sReply = Envelope("<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>"
					+ Escape(exp.Message) + "</faultstring></soapenv:Fault>");
			}
			byte[] arrData = Encoding.UTF8.GetBytes(sReply);
			ctx.Response.StatusCode = nStatus;
			ctx.Response.ContentType = sType;
			ctx.Response.ContentLength64 = arrData.Length;
			ctx.Response.OutputStream.Write(arrData, 0, arrData.Length);
			ctx.Response.Close();
		}

		#region IXMEFENService

		private string Ixmefen(Request req)
		{
			string sOp = req.Op.LocalName;
			if(Array.IndexOf(IXMEFEN_OPS, sOp) < 0)
			{
				return null;
			}
			if(sOp == "serviceVersion")
			{
				return "ixmefen-server stand-in 1.0";
			}
			string sLogin = Login(req);
			if(sLogin != null)
			{
				return sLogin;
			}
			string sUser = req.Str("in0");
			switch(sOp)
			{
				case "isRegisteredUser":
					return m_mapPasswords.ContainsKey(req.Str("in3") ?? "") ? "YES"
						: "NO: " + req.Str("in3") + " is not a registered user";
				case "areRegisteredUsers":
				case "areRegisteredUsersEx":
					ArrayList listCheck = new ArrayList(req.StrArray("in3"));
					if(sOp == "areRegisteredUsersEx" && req.Str("in4") != null && req.Str("in4").Length > 0)
					{
						listCheck.Add(req.Str("in4"));
					}
					string sUnknown = Unknown((string[]) listCheck.ToArray(typeof(string)));
					return sUnknown == null ? "YES" : "NO: Unknown users: " + sUnknown;
				case "sendPackage":
				case "sendPackageEx":
				case "sendPackageEx2":
				case "sendPackageEx3":
					return Send(req, sUser, sOp == "sendPackageEx3");
				case "getExtendedPackageStatus":
				case "getExtendedPackageStatusEx":
					Package pkg = (Package) m_mapPackages[req.Str("in3") ?? ""];
					if(pkg == null || string.Compare(pkg.Owner, sUser, true) != 0)
					{
						return "ERROR: No such package " + req.Str("in3");
					}
					return StatusXml(pkg);
				case "getPackageTrackingIds":
					return TrackingIds(sUser, (req.Str("in3") ?? "ALL").ToUpper());
			}
			return null;
		}

		/// <summary>
		/// Checks the caller's login: in0 user, in1 password (the Base64 MD5 hash when in2 is true).
		/// </summary>
		private string Login(Request req)
		{
			string sUser = req.Str("in0") ?? "";
			string sPass = req.Str("in1") ?? "";
			string sClear = (string) m_mapPasswords[sUser];
			if(sClear != null)
			{
				if(req.Bool("in2"))
				{
					sClear = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(sClear)));
				}
				if(sClear == sPass)
				{
					return null;
				}
			}
			return "ERROR: Invalid user name or password for " + sUser;
		}

		private string Unknown(string[] arrUsers)
		{
			ArrayList listUnknown = new ArrayList();
			foreach(string s in arrUsers)
			{
				if(s == null || !m_mapPasswords.ContainsKey(s))
				{
					listUnknown.Add(s);
				}
			}
			if(arrUsers.Length == 0)
			{
				listUnknown.Add("(no users)");
			}
			return listUnknown.Count == 0 ? null : string.Join(", ", (string[]) listUnknown.ToArray(typeof(string)));
		}

		private string Send(Request req, string sUser, bool bXmlReply)
		{
			string[] arrTo = req.StrArray("in4");
			string sUnknown = Unknown(arrTo);
			if(sUnknown != null)
			{
				return "ERROR: Unknown recipients: " + sUnknown;
			}
			Package pkg = new Package();
			pkg.Owner = sUser;
			pkg.From = req.Str("in3") ?? sUser;
			pkg.To = arrTo;
			pkg.Subject = req.Str("in5");
			pkg.Body = req.Str("in7");
			pkg.Received = DateTime.UtcNow;
			// Attachments are un-compressed first, so that a bad one stores nothing.
			ArrayList listNames = new ArrayList();
			ArrayList listData = new ArrayList();
			foreach(XmlElement att in req.Items("in8"))
			{
				if(att == null)
				{
					continue;
				}
				string sName = Path.GetFileName(Request.Text(Request.Field(att, "filename")) ?? "attachment");
				byte[] arrContent = Convert.FromBase64String(Request.Text(Request.Field(att, "content")) ?? "");
				if(Request.Text(Request.Field(att, "compressed")) == "true")
				{
					try
					{
						arrContent = Gunzip(arrContent);
					}
					catch(Exception exp)
					{
						return "ERROR: Attachment " + sName + " cannot be un-compressed: " + exp.Message;
					}
				}
				if(listNames.Contains(sName))
				{
					sName = listNames.Count + "_" + sName;
				}
				listNames.Add(sName);
				listData.Add(arrContent);
			}
			pkg.Id = (m_nNextId++).ToString();
			string sDir = Path.Combine(m_sPackageDir, pkg.Id);
			Directory.CreateDirectory(sDir);
			for(int i = 0; i < listNames.Count; i++)
			{
				File.WriteAllBytes(Path.Combine(sDir, (string) listNames[i]), (byte[]) listData[i]);
				pkg.Files.Add(listNames[i]);
			}
			m_mapPackages[pkg.Id] = pkg;
			return bXmlReply ? "<id>" + pkg.Id + "</id>" : pkg.Id;
		}

		private static byte[] Gunzip(byte[] arrData)
		{
			using(GZipStream gz = new GZipStream(new MemoryStream(arrData), CompressionMode.Decompress))
			{
				MemoryStream ms = new MemoryStream();
				gz.CopyTo(ms);
				return ms.ToArray();
			}
		}

		private static string Status(Package pkg)
		{
			return pkg.Viewed != DateTime.MinValue ? "VIEWED" : "RECEIVED";
		}

		private string StatusXml(Package pkg)
		{
			StringBuilder sb = new StringBuilder("<PackageReport><PackageDetail>");
			sb.Append("<Id>" + pkg.Id + "</Id><CompanyName></CompanyName>");
			sb.Append("<EmailAddress>" + Escape(pkg.From) + "</EmailAddress>");
			sb.Append("<RecipientInformation></RecipientInformation>");
			sb.Append("<Recipientemail1>" + Escape(pkg.To.Length > 0 ? pkg.To[0] : "") + "</Recipientemail1>");
			sb.Append("<Subject>" + Escape(pkg.Subject ?? "") + "</Subject></PackageDetail>");
			sb.Append("<PackageStatus><Status>" + Status(pkg) + "</Status>");
			sb.Append("<Received>" + pkg.Received.ToString(DATEFORMAT) + "</Received>");
			sb.Append("<Viewed>" + (pkg.Viewed != DateTime.MinValue ? pkg.Viewed.ToString(DATEFORMAT) : "") + "</Viewed></PackageStatus>");
			foreach(string sName in pkg.Files)
			{
				sb.Append("<Attachment><Name>" + Escape(sName) + "</Name></Attachment>");
			}
			sb.Append("</PackageReport>");
			return sb.ToString();
		}

		private string TrackingIds(string sUser, string sType)
		{
			StringBuilder sb = new StringBuilder("<IdList>");
			foreach(Package pkg in m_mapPackages.Values)
			{
				if(string.Compare(pkg.Owner, sUser, true) == 0
					&& (sType == "ALL" || sType == "OPEN" || sType == Status(pkg)))
				{
					sb.Append("<PackageId><Id>" + pkg.Id + "</Id></PackageId>");
				}
			}
			return sb.Append("</IdList>").ToString();
		}

		/// <summary>
		/// A recipient opens the package (plain HTTP GET): it becomes VIEWED.
		/// </summary>
		private string View(string sId)
		{
			lock(m_lock)
			{
				Package pkg = (Package) m_mapPackages[sId];
				if(pkg == null)
				{
					return null;
				}
				if(pkg.Viewed == DateTime.MinValue)
				{
					pkg.Viewed = DateTime.UtcNow;
				}
				return "Package " + pkg.Id + ": " + pkg.Subject + "\n" + string.Join("\n", (string[]) pkg.Files.ToArray(typeof(string))) + "\n";
			}
		}

		#endregion

		#region IXMEFENMonitorService

		private string Monitor(Request req)
		{
			string sOp = req.Op.LocalName;
			if(Array.IndexOf(MONITOR_OPS, sOp) < 0)
			{
				return null;
			}
			if(sOp == "serviceVersion")
			{
				return "ixmefen-server stand-in monitor 1.0";
			}
			string sLogin = Login(req);
			if(sLogin != null)
			{
				return sLogin;
			}
			string sSiteId = req.Str("in3") ?? "";
			Site site = (Site) m_mapSites[sSiteId];
			if(sOp == "monitorRegister" && sSiteId.Length == 0)
			{
				site = new Site();
				sSiteId = "SITE" + (m_nNextSite++);
				m_mapSites[sSiteId] = site;
			}
			if(site == null)
			{
				return "ERROR: No such client " + sSiteId;
			}
			switch(sOp)
			{
				case "monitorRegister":
					site.Name = req.Str("in4");
					site.Address = req.Str("in5");
					site.PingMinutes = req.Int("in6");
					site.ReportMinutes = req.Int("in7");
					site.Email = req.Str("in8");
					site.LastPing = DateTime.UtcNow;
					return sSiteId;
				case "monitorPing":
					site.LastPing = DateTime.UtcNow;
					return "OK";
				case "monitorReport":
					site.Total = req.Int("in4");
					site.LastCount = req.Int("in5");
					return "OK";
				case "monitorDetail":
					site.Version = req.Str("in4");
					site.ConfigPath = req.Str("in5");
					site.Config = req.Str("in6");
					return "OK";
				case "monitorDeregister":
					m_mapSites.Remove(sSiteId);
					return "OK";
			}
			return null;
		}

		#endregion

		private static string Envelope(string sBody)
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soapenv:Envelope xmlns:soapenv=\"" + NS_SOAP
				+ "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"" + NS_XSI + "\"><soapenv:Body>"
				+ sBody + "</soapenv:Body></soapenv:Envelope>";
		}

		private static string Escape(string s)
		{
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		/// <summary>
		/// One SOAP 1.1 RPC/encoded request: the operation element and its multi-ref (id/href) elements.
		/// </summary>
		private class Request
		{
			public XmlElement Op;
			private Hashtable m_mapRefs = new Hashtable();

			public Request(XmlDocument doc)
			{
				XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
				nsm.AddNamespace("soap", NS_SOAP);
				XmlNode body = doc.SelectSingleNode("/soap:Envelope/soap:Body", nsm);
				if(body == null)
				{
					throw new ApplicationException("Not a SOAP 1.1 envelope");
				}
				foreach(XmlElement e in body.SelectNodes(".//*[@id]"))
				{
					m_mapRefs[e.GetAttribute("id")] = e;
				}
				foreach(XmlNode n in body.ChildNodes)
				{
					if(n is XmlElement && Op == null && !((XmlElement) n).HasAttribute("id"))
					{
						Op = (XmlElement) n;
					}
				}
				if(Op == null)
				{
					throw new ApplicationException("No operation in the SOAP body");
				}
			}

			/// <summary>
			/// Follows href="#id"; null for xsi:nil.
			/// </summary>
			private XmlElement Resolve(XmlElement e)
			{
				while(e != null && e.GetAttribute("href").StartsWith("#"))
				{
					e = (XmlElement) m_mapRefs[e.GetAttribute("href").Substring(1)];
				}
				if(e != null && (e.GetAttribute("nil", NS_XSI) == "true" || e.GetAttribute("nil", NS_XSI) == "1"))
				{
					return null;
				}
				return e;
			}

			public static XmlElement Field(XmlElement parent, string sName)
			{
				foreach(XmlNode n in parent.ChildNodes)
				{
					if(n is XmlElement && n.LocalName == sName)
					{
						return (XmlElement) n;
					}
				}
				return null;
			}

			public static string Text(XmlElement e)
			{
				return e == null ? null : e.InnerText;
			}

			/// <summary>
			/// A parameter (unqualified inN); omitted or nil gives null.
			/// </summary>
			public XmlElement Param(string sName)
			{
				return Resolve(Field(Op, sName));
			}

			public string Str(string sName)
			{
				return Text(Param(sName));
			}

			public bool Bool(string sName)
			{
				string s = Str(sName);
				return s == "true" || s == "1";
			}

			public int Int(string sName)
			{
				string s = Str(sName);
				return s == null ? 0 : XmlConvert.ToInt32(s);
			}

			/// <summary>
			/// The items of an array parameter, resolved (nil items are null); none for a null array.
			/// </summary>
			public ArrayList Items(string sName)
			{
				ArrayList list = new ArrayList();
				XmlElement arr = Param(sName);
				if(arr != null)
				{
					foreach(XmlNode n in arr.ChildNodes)
					{
						if(n is XmlElement)
						{
							list.Add(Resolve((XmlElement) n));
						}
					}
				}
				return list;
			}

			public string[] StrArray(string sName)
			{
				ArrayList list = new ArrayList();
				foreach(XmlElement e in Items(sName))
				{
					list.Add(Text(e));
				}
				return (string[]) list.ToArray(typeof(string));
			}
		}
	}
}
