// Stand-in for the launcher's app catalogue and update server (AppServlet/), not the server itself: a small HTTP
// server on loopback that answers from the built program folder. The catalogue lists the apps laid out in
// AppFiles\<id>\AppInfo.xml (or a newer <id>.<version>.zip put in AppStoreServer\Packages\) and the controllers in
// ControllersFiles\<id>\; the system versions are those of the
// program's update.xml, or newer ones put as <id>.<version>.zip in AppStoreServer\Packages\. It listens on the
// host and port of the first AppManagerServer address in GlobalPermanentData.xml, which must be loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AppStoreServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string root = args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory;
            Uri address = ServerAddress(root);
            if (address == null || !IPAddress.IsLoopback(IPAddress.Parse(address.Host == "localhost" ? "127.0.0.1" : address.Host)))
            {
                Console.Error.WriteLine("AppManagerServer in GlobalPermanentData.xml must be a loopback address (http://127.0.0.1:<port>/).");
                return 1;
            }
            Server server = new Server(root, address.Port);
            server.Start();
            Console.WriteLine("App catalogue and update server on " + address + "AppServlet/ for " + root);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>The first address of the launcher's AppManagerServer setting.</summary>
        public static Uri ServerAddress(string root)
        {
            string file = Path.Combine(root, "GlobalPermanentData.xml");
            if (!File.Exists(file))
                return null;
            XElement setting = XDocument.Load(file).Descendants("property").FirstOrDefault(p => (string)p.Attribute("key") == "AppManagerServer");
            string first = setting == null ? "" : ((string)setting.Attribute("value") ?? "").Split('|')[0].Trim();
            Uri uri;
            return Uri.TryCreate(first, UriKind.Absolute, out uri) ? uri : null;
        }
    }

    public class Server
    {
        private readonly string root;
        private readonly TcpListener listener;

        public Server(string root, int port)
        {
            this.root = root;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string requestLine = ReadLine(stream);
                    Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
                    {
                        int at = line.IndexOf(':');
                        if (at > 0)
                            headers[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
                    }
                    byte[] body = new byte[headers.ContainsKey("Content-Length") ? int.Parse(headers["Content-Length"]) : 0];
                    for (int read = 0; read < body.Length;)
                        read += stream.Read(body, read, body.Length - read);
                    if (headers.ContainsKey("Content-Encoding") && headers["Content-Encoding"] == "gzip" && body.Length > 0)
                        body = Gunzip(body);
                    string[] parts = requestLine.Split(' ');
                    Uri url = new Uri("http://loopback" + parts[1]);
                    Dictionary<string, string> query = url.Query.TrimStart('?').Split('&').Where(q => q.Contains("="))
                        .ToDictionary(q => Uri.UnescapeDataString(q.Substring(0, q.IndexOf('='))), q => Uri.UnescapeDataString(q.Substring(q.IndexOf('=') + 1)));
                    string command = url.AbsolutePath.Substring(url.AbsolutePath.LastIndexOf('/') + 1);
                    byte[] answer;
                    string type;
                    if (Answer(command, query, Encoding.UTF8.GetString(body), out answer, out type))
                        Write(stream, "200 OK", type, answer);
                    else
                        Write(stream, "404 Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
                }
                catch (Exception ex)
                {
                    Write(stream, "500 Internal Server Error", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        /// <summary>AppList (the catalogue), AppManagerInfoMulti (system versions), AppManagerBinary, AppBinary, AppScreen.</summary>
        public bool Answer(string command, Dictionary<string, string> query, string body, out byte[] answer, out string type)
        {
            type = "application/json; charset=utf-8";
            answer = null;
            string value;
            switch (command)
            {
                case "AppList":
                    answer = Encoding.UTF8.GetBytes(Catalogue().ToString(Formatting.None));
                    return true;
                case "AppManagerInfoMulti":
                    answer = Encoding.UTF8.GetBytes(SystemVersions((string)JObject.Parse(body)["NAME"]).ToString(Formatting.None));
                    return true;
                case "AppManagerBinary":
                    type = "application/zip";
                    return Package(Get(query, "NAME"), Get(query, "VER"), out answer);
                case "AppBinary":
                    type = "application/zip";
                    return Package(Get(query, "ID"), Get(query, "VER"), out answer) || Folder(Get(query, "ID"), Get(query, "VER"), out answer);
                case "AppScreen":
                    type = "image/png";
                    value = Path.Combine(root, "AppStoreServer", "AppScreens", Path.GetFileName(Get(query, "FILE")));
                    if (!File.Exists(value))
                        return false;
                    answer = File.ReadAllBytes(value);
                    return true;
                default:
                    return false;
            }
        }

        private static string Get(Dictionary<string, string> query, string key)
        {
            string value;
            return query.TryGetValue(key, out value) ? value : "";
        }

        private static Dictionary<string, string> Properties(string file)
        {
            return File.Exists(file) ? XDocument.Load(file).Descendants("property")
                .GroupBy(p => (string)p.Attribute("key")).ToDictionary(g => g.Key, g => (string)g.Last().Attribute("value") ?? "") : new Dictionary<string, string>();
        }

        private static string Prop(Dictionary<string, string> properties, string key, string defaultValue = "")
        {
            string value;
            return properties.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// The catalogue: every app of AppFiles (category CATE of its AppInfo.xml, default 1; its version the newer of its
        /// APPVER and its newest &lt;id&gt;.&lt;version&gt;.zip in the packages folder, which AppBinary serves) and every
        /// controller (category -1).
        /// </summary>
        public JObject Catalogue()
        {
            JArray add = new JArray();
            HashSet<string> categories = new HashSet<string>();
            string appFiles = Path.Combine(root, "AppFiles");
            foreach (string dir in Directory.Exists(appFiles) ? Directory.GetDirectories(appFiles) : new string[0])
            {
                string infoFile = Path.Combine(dir, "AppInfo.xml");
                Dictionary<string, string> info = Properties(infoFile);
                if (!info.ContainsKey("APPVER"))
                    continue;
                string cate = Prop(info, "CATE", "1");
                categories.Add(cate);
                string package = NewestPackage(Path.GetFileName(dir));
                add.Add(new JObject
                {
                    ["ID"] = Path.GetFileName(dir), ["NAME"] = Prop(info, "APPNAME", Path.GetFileName(dir)),
                    ["VER"] = package != null && Newer(package, info["APPVER"]) ? package : info["APPVER"],
                    ["CATE"] = cate, ["TIME"] = File.GetLastWriteTime(infoFile).ToString("yyyy-MM-dd HH:mm:ss"), ["STATUS"] = "12",
                    ["FORCE"] = "0", ["DES"] = Prop(info, "DESCRIPTION", Prop(info, "APPNAME"))
                });
            }
            string controllers = Path.Combine(root, "ControllersFiles");
            foreach (string dir in Directory.Exists(controllers) ? Directory.GetDirectories(controllers) : new string[0])
            {
                add.Add(new JObject
                {
                    ["ID"] = Path.GetFileName(dir), ["NAME"] = Path.GetFileName(dir), ["VER"] = Prop(Properties(Path.Combine(dir, "SettingInfo.xml")), "VERSION"),
                    ["CATE"] = "-1", ["TIME"] = Directory.GetLastWriteTime(dir).ToString("yyyy-MM-dd HH:mm:ss"), ["STATUS"] = "12"
                });
            }
            JArray cates = new JArray(categories.OrderBy(c => c).Select(c => new JObject { ["CATE"] = c, ["DES"] = "Category " + c + "||" }));
            return new JObject { ["CATE"] = cates, ["DEL"] = new JArray(), ["HIDE"] = new JArray(), ["ADD"] = add };
        }

        /// <summary>
        /// The version of each asked system component (names joined by ','): the newest <id>.<version>.zip of the
        /// packages folder, else the current version the program's update.xml records for that key.
        /// </summary>
        public JObject SystemVersions(string names)
        {
            Dictionary<string, string> update = Properties(Path.Combine(root, "update.xml"));
            string appm = Prop(update, "AppManagerKey");
            Dictionary<string, string> current = new Dictionary<string, string>();
            current[Prop(update, "UpdateManagerKey")] = Prop(update, "UpdateManagerCurrVer");
            current[Prop(update, "TCoreKey")] = Prop(update, "TCoreCurrVer");
            current[appm] = Prop(update, "AppManagerCurrVer");
            current[appm + ".PermanentData"] = Prop(update, "PermanentDataCurrVer");
            current[appm + ".Files"] = Prop(update, "FilesCurrVer");
            JArray info = new JArray();
            foreach (string name in (names ?? "").Split(',').Concat(current.Keys).Where(n => n != "").Distinct())
            {
                string version = NewestPackage(name);
                if (version == null && !current.TryGetValue(name, out version))
                    continue;
                info.Add(new JObject { ["NAME"] = name, ["VER"] = version, ["UPDINFO"] = "NULL" });
            }
            return new JObject { ["INFO"] = info };
        }

        private string PackageFolder { get { return Path.Combine(root, "AppStoreServer", "Packages"); } }

        private string NewestPackage(string name)
        {
            if (!Directory.Exists(PackageFolder))
                return null;
            return Directory.GetFiles(PackageFolder, name + ".*.zip").Select(f => Path.GetFileNameWithoutExtension(f).Substring(name.Length + 1))
                .Where(v => v.Split('.').All(p => p.All(char.IsDigit)))
                .OrderByDescending(v => new Version(string.Join(".", (v + ".0.0").Split('.').Take(4)))).FirstOrDefault();
        }

        /// <summary>Whether version a is above b (numeric parts; one that is not a version counts as 0.0).</summary>
        private static bool Newer(string a, string b)
        {
            Version x, y;
            return Version.TryParse(string.Join(".", (a + ".0.0").Split('.').Take(4)), out x)
                && (!Version.TryParse(string.Join(".", (b + ".0.0").Split('.').Take(4)), out y) || x > y);
        }

        private bool Package(string name, string version, out byte[] answer)
        {
            answer = null;
            if (name == "" || name != Path.GetFileName(name))
                return false;
            if (version == "")
                version = NewestPackage(name);
            string file = version == null ? "" : Path.Combine(PackageFolder, name + "." + version + ".zip");
            if (!File.Exists(file))
                return false;
            answer = File.ReadAllBytes(file);
            return true;
        }

        /// <summary>The laid-out app (or controller) zipped, when the asked version is the one laid out (or none asked).</summary>
        private bool Folder(string id, string version, out byte[] answer)
        {
            answer = null;
            if (id == "" || id != Path.GetFileName(id))
                return false;
            string dir = Path.Combine(root, "AppFiles", id);
            string laid = Prop(Properties(Path.Combine(dir, "AppInfo.xml")), "APPVER", null);
            if (laid == null)
            {
                dir = Path.Combine(root, "ControllersFiles", id);
                laid = Prop(Properties(Path.Combine(dir, "SettingInfo.xml")), "VERSION");
            }
            if (!Directory.Exists(dir) || (version != "" && version != laid))
                return false;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                        zip.CreateEntryFromFile(file, file.Substring(dir.Length + 1).Replace('\\', '/'));
                answer = ms.ToArray();
            }
            return true;
        }

        private static byte[] Gunzip(byte[] data)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                gz.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    sb.Append((char)b);
            return sb.ToString();
        }

        private static void Write(Stream stream, string status, string type, byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
