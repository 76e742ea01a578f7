// Stand-in for the video-surveillance management server (SM): not a rebuild of it, a plain stand-in that lets the project's code run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmStandIn
{
    public class SmServer
    {
        private readonly object m_lock = new object();
        private readonly JObject m_data;
        private readonly string m_strSmGuid;
        private readonly Dictionary<string, string> m_oidToGuid = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> m_components = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> m_componentMg = new Dictionary<string, string>();
        private readonly Dictionary<string, JArray> m_channels = new Dictionary<string, JArray>();
        private readonly HashSet<string> m_sessions = new HashSet<string>();
        private readonly List<JObject> m_events = new List<JObject>();
        private readonly Dictionary<string, List<JObject>> m_monitoring =
            new[] { "HealthMonitoring", "Status", "RaidInfo", "DBUpdate" }.ToDictionary(k => k, k => new List<JObject>());
        private readonly List<string> m_deleted = new List<string>();
        private JObject m_lastLicense;
        private int m_nLogins;

        private HttpListener m_listener;
        private Thread m_thread;

        public SmServer(string strDataFile)
        {
            m_data = (JObject)Parse(File.ReadAllText(strDataFile));
            m_strSmGuid = (string)m_data["smGuid"];
            foreach (JObject mg in m_data["mediaGateways"])
            {
                m_oidToGuid[(string)mg["oid"]] = Norm((string)mg["guid"]);
            }
            foreach (JObject src in m_data["components"])
            {
                // a device: the data file's fields over default values; "mg" = oid of the media gateway holding it ("" = none)
                string strGuid = Norm((string)src["guid"]);
                JObject comp = MakeComponent(strGuid, (string)src["oid"], 3);
                Merge(comp, src);
                comp.Remove("mg");
                comp.Remove("channels");
                m_components[strGuid] = comp;
                m_componentMg[strGuid] = (string)src["mg"] ?? "";
                m_channels[strGuid] = new JArray(((JArray)src["channels"] ?? new JArray()).Select(ch => MakeChannel((JObject)ch)));
            }
        }

        // ---- control ----

        public void Start(int nPort)
        {
            m_listener = new HttpListener();
            m_listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
            m_listener.Start();
            HttpListener listener = m_listener;
            m_thread = new Thread(() => AcceptLoop(listener));
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void Stop()
        {
            HttpListener listener = m_listener;
            m_listener = null;
            if (listener != null)
            {
                listener.Close();
            }
            if (m_thread != null)
            {
                m_thread.Join(5000);
                m_thread = null;
            }
        }

        public void DropSessions()
        {
            lock (m_lock)
            {
                m_sessions.Clear();
            }
        }

        // ---- read access for tests (copies, taken under the lock) ----

        public int LoginCount
        {
            get { return Locked(() => m_nLogins); }
        }

        public int SessionCount
        {
            get { return Locked(() => m_sessions.Count); }
        }

        public List<JObject> GetEvents()
        {
            return Locked(() => m_events.ConvertAll(e => (JObject)e.DeepClone()));
        }

        // kind ("HealthMonitoring", "Status", "RaidInfo", "DBUpdate") -> bodies received
        public Dictionary<string, List<JObject>> GetMonitoring()
        {
            return Locked(() => m_monitoring.ToDictionary(p => p.Key, p => p.Value.ConvertAll(e => (JObject)e.DeepClone())));
        }

        public List<JObject> GetMonitoring(string strKind)
        {
            return Locked(() => m_monitoring.ContainsKey(strKind) ? m_monitoring[strKind].ConvertAll(e => (JObject)e.DeepClone()) : new List<JObject>());
        }

        // guid -> component as held now (data file, registrations and PUTs)
        public Dictionary<string, JObject> GetComponents()
        {
            return Locked(() => m_components.ToDictionary(p => p.Key, p => (JObject)p.Value.DeepClone()));
        }

        // channels held for a component; null if the component is unknown
        public JArray GetChannels(string strComponentGuid)
        {
            return Locked(() => m_channels.ContainsKey(Norm(strComponentGuid)) ? (JArray)m_channels[Norm(strComponentGuid)].DeepClone() : null);
        }

        // guids removed by DELETE /v3/components/{guid} or /v3/servers/{guid}
        public List<string> GetDeletedIds()
        {
            return Locked(() => new List<string>(m_deleted));
        }

        // the last PUT /V1/License body; null if none
        public JObject GetLastLicense()
        {
            return Locked(() => m_lastLicense == null ? null : (JObject)m_lastLicense.DeepClone());
        }

        private T Locked<T>(Func<T> func)
        {
            lock (m_lock)
            {
                return func();
            }
        }

        // ---- HTTP ----

        private void AcceptLoop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                HttpListenerRequest req = ctx.Request;
                string strBody = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                Print("[SM] " + req.HttpMethod + " " + req.Url.PathAndQuery + (strBody.Length > 0 ? Environment.NewLine + strBody : ""));
                object result;
                try
                {
                    result = Route(req, strBody);
                }
                catch (Exception ex)
                {
                    result = ex is JsonException || ex is InvalidCastException ? 400 : 500;
                    Print("[SM] " + result + ": " + ex.Message);
                }
                // result: null = 200 without body, int = that status without body, JToken = JSON, byte[] = a file
                byte[] bytes = new byte[0];
                ctx.Response.StatusCode = result is int ? (int)result : 200;
                if (result is int)
                {
                    Print("[SM]   -> " + result);
                }
                if (result is byte[])
                {
                    bytes = (byte[])result;
                    ctx.Response.ContentType = "application/octet-stream";
                }
                else if (result is JToken)
                {
                    bytes = Encoding.UTF8.GetBytes(((JToken)result).ToString(Formatting.None));
                    ctx.Response.ContentType = "application/json";
                }
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Print("[SM] connection error: " + ex.Message);
            }
        }

        private object Route(HttpListenerRequest req, string strBody)
        {
            string strMethod = req.HttpMethod;
            string strPath = req.Url.AbsolutePath;
            string[] seg = strPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (strMethod == "POST" && strPath == "/V1/Session")
            {
                return Login((JObject)Parse(strBody));
            }
            string strSession = FindSession(req);
            if (strSession == null)
            {
                return 401;
            }
            lock (m_lock)
            {
                switch (strMethod + " " + strPath)
                {
                    case "DELETE /V1/Session":
                        m_sessions.Remove(strSession);
                        return null;
                    case "POST /v3/components/register":
                        return Register((JObject)Parse(strBody));
                    case "GET /V1/EventFilter":
                        return new JObject(new JProperty("Event", m_data["eventFilter"].DeepClone()));
                    case "GET /v3/components":
                        return ListComponents(req.QueryString["parent"]);
                    case "POST /V1/Heartbeat":
                        return null;
                    case "POST /V1/Event":
                        m_events.Add((JObject)Parse(strBody));
                        return null;
                    case "POST /V1/HealthMonitoring":
                    case "POST /V1/Status":
                    case "POST /V1/RaidInfo":
                    case "POST /V1/DBUpdate":
                        JToken body = Parse(strBody);
                        m_monitoring[seg[1]].Add(body as JObject ?? new JObject(new JProperty("Body", body)));
                        return null;
                    case "POST /V1/UserRight/Rtsp":
                        return CheckRtsp((JObject)Parse(strBody)) ? null : (object)403;
                    case "PUT /V1/License":
                        m_lastLicense = (JObject)Parse(strBody);
                        return null;
                    case "GET /V1/TalkFile":
                        JArray files = new JArray();
                        foreach (JObject file in m_data["talkFiles"])
                        {
                            JObject info = (JObject)file.DeepClone();
                            info.Remove("content");
                            info["FileSize"] = Encoding.UTF8.GetByteCount((string)file["content"]);
                            files.Add(info);
                        }
                        return new JObject(new JProperty("FileInfo", files));
                }
                string strGuid = seg.Length > 2 ? Norm(seg[2]) : null;
                if (seg.Length == 3 && seg[0] == "v3" && (seg[1] == "components" || seg[1] == "servers"))
                {
                    return ComponentRequest(strMethod + " " + seg[1], strGuid, strBody);
                }
                if (seg.Length == 4 && seg[0] == "v3" && seg[1] == "components" && seg[3] == "channels" && m_components.ContainsKey(strGuid))
                {
                    if (strMethod == "GET")
                    {
                        return m_channels[strGuid].DeepClone();
                    }
                    if (strMethod == "PUT")
                    {
                        return PutChannels(strGuid, (JArray)Parse(strBody));
                    }
                }
                if (strMethod == "GET" && seg.Length == 3 && seg[0] == "V1" && seg[1] == "PresetGroup")
                {
                    JArray groups = new JArray(m_data["presetGroups"].Where(g => Norm((string)g["CamID"]) == strGuid).Select(g => g.DeepClone()));
                    return new JObject(new JProperty("PresetGroup", groups));
                }
                if (strMethod == "GET" && seg.Length == 4 && seg[0] == "v1" && seg[1] == "system" && seg[2] == "filedownload")
                {
                    JToken file = m_data["talkFiles"].FirstOrDefault(f => ((long)f["Index"]).ToString() == seg[3]);
                    return file == null ? (object)404 : Encoding.UTF8.GetBytes((string)file["content"]);
                }
            }
            return 404;
        }

        private object Login(JObject body)
        {
            if (string.IsNullOrEmpty((string)body["password"]))
            {
                return 401;
            }
            string strSession = Guid.NewGuid().ToString("N");
            lock (m_lock)
            {
                m_sessions.Add(strSession);
                m_nLogins++;
            }
            return JObject.FromObject(new
            {
                SessionId = strSession, UID = m_strSmGuid, HeartbeatInterval = 5, ServerType = 1, LicenseCap = "",
                LicenseFeatureID = 0, PasswordChangePeriod = 0, UserGroupUID = ""
            });
        }

        // The session id from the cookie Session_ID or from "Authorization: TSMC base64(sessionId:hmac)"; null if none is live.
        private string FindSession(HttpListenerRequest req)
        {
            List<string> candidates = new List<string>();
            if (req.Cookies["Session_ID"] != null)
            {
                candidates.Add(req.Cookies["Session_ID"].Value);
            }
            string strAuth = req.Headers["Authorization"];
            if (strAuth != null && strAuth.StartsWith("TSMC "))
            {
                try
                {
                    candidates.Add(Encoding.UTF8.GetString(Convert.FromBase64String(strAuth.Substring(5).Trim())).Split(':')[0]);
                }
                catch (FormatException)
                {
                }
            }
            return Locked(() => candidates.FirstOrDefault(id => m_sessions.Contains(id)));
        }

        private object Register(JObject body)
        {
            string strOid = (string)body["oid"] ?? "";
            string strGuid;
            if (!m_oidToGuid.TryGetValue(strOid, out strGuid))
            {
                strGuid = m_components.Where(p => (string)p.Value["oid"] == strOid).Select(p => p.Key).FirstOrDefault() ?? Guid.NewGuid().ToString();
                m_oidToGuid[strOid] = strGuid;
            }
            if (!m_components.ContainsKey(strGuid))
            {
                m_components[strGuid] = MakeComponent(strGuid, strOid, body["type"] != null ? (long)body["type"] : 2);
                m_channels[strGuid] = new JArray();
            }
            return new JObject(new JProperty("UID", strGuid));
        }

        private object ListComponents(string strParent)
        {
            JArray list = new JArray();
            foreach (KeyValuePair<string, JObject> pair in m_components)
            {
                string strMgOid;
                string strMgGuid = null;
                if (m_componentMg.TryGetValue(pair.Key, out strMgOid) && strMgOid != "")
                {
                    m_oidToGuid.TryGetValue(strMgOid, out strMgGuid);
                }
                if (strParent == null ? strMgGuid != null : strMgGuid == Norm(strParent))
                {
                    list.Add(Minimal(pair.Value));
                }
            }
            return list;
        }

        private object ComponentRequest(string strRequest, string strGuid, string strBody)
        {
            switch (strRequest)
            {
                case "GET components":
                    return m_components.ContainsKey(strGuid) ? m_components[strGuid].DeepClone() : (object)404;
                case "PUT components":
                    JObject component = (JObject)Parse(strBody);
                    m_components[strGuid] = component;
                    if (!m_channels.ContainsKey(strGuid))
                    {
                        m_channels[strGuid] = new JArray();
                    }
                    return new JObject { ["name"] = component["name"], ["type"] = component["type"], ["guid"] = strGuid, ["oid"] = component["oid"], ["createTime"] = component["createTime"] };
                case "DELETE components":
                case "DELETE servers":
                    if (!m_components.Remove(strGuid))
                    {
                        return 404;
                    }
                    m_channels.Remove(strGuid);
                    m_componentMg.Remove(strGuid);
                    m_deleted.Add(strGuid);
                    return null;
            }
            return 404;
        }

        private object PutChannels(string strGuid, JArray channels)
        {
            JArray answer = new JArray();
            foreach (JObject ch in channels)
            {
                EnsureGuid(ch);
                JArray entities = new JArray();
                foreach (JObject entity in (JArray)ch["entities"] ?? new JArray())
                {
                    EnsureGuid(entity);
                    entities.Add(new JObject(new JProperty("guid", entity["guid"]), new JProperty("oid", entity["oid"]), new JProperty("type", entity["type"])));
                }
                JObject min = Minimal(ch);
                min["entities"] = entities;
                answer.Add(min);
            }
            m_channels[strGuid] = channels;
            return answer;
        }

        // RFC 2617 digest without qop: MD5(MD5(user:realm:password):nonce:MD5(command:uri))
        private bool CheckRtsp(JObject body)
        {
            string strUser = (string)body["User"];
            JToken user = m_data["users"].FirstOrDefault(u => (string)u["id"] == strUser);
            JObject auth = body["Authentication"] as JObject;
            if (user == null || auth == null)
            {
                return false;
            }
            string strHa1 = Md5Hex(strUser + ":" + (string)auth["Realm"] + ":" + (string)user["password"]);
            string strHa2 = Md5Hex((string)auth["Command"] + ":" + (string)auth["Uri"]);
            string strExpected = Md5Hex(strHa1 + ":" + (string)auth["Nonce"] + ":" + strHa2);
            return string.Equals(strExpected, (string)auth["Response"], StringComparison.OrdinalIgnoreCase);
        }

        // ---- helpers ----

        private static string Md5Hex(string strText)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(strText))).ToLowerInvariant();
        }

        private static void EnsureGuid(JObject obj)
        {
            Guid guid;
            if (!Guid.TryParse((string)obj["guid"], out guid) || guid == Guid.Empty)
            {
                obj["guid"] = Guid.NewGuid().ToString();
            }
        }

        private static JObject Minimal(JObject obj)
        {
            return new JObject(new JProperty("name", obj["name"]), new JProperty("type", obj["type"]), new JProperty("guid", obj["guid"]),
                new JProperty("oid", obj["oid"]), new JProperty("createTime", obj["createTime"]));
        }

        // Guids as keys: lower-case "D" form when it is a guid, else as given.
        private static string Norm(string strGuid)
        {
            Guid guid;
            return Guid.TryParse(strGuid, out guid) ? guid.ToString() : strGuid;
        }

        private static JToken Parse(string strJson)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(strJson)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JToken.ReadFrom(reader);
            }
        }

        private static void Merge(JObject target, JObject source)
        {
            target.Merge(source, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        }

        private static JObject MakeNetworkInfo()
        {
            return JObject.FromObject(new
            {
                addressList = new { tcp = "", wan = "", https = "", http = "", rtsp = "" },
                addressType = 0, ddnsID = "", ddnsPassword = "", devProtocolType = 0, id = "", macAddress = "",
                medProtocolType = 0, modelName = "", modelType = "", password = "",
                portList = new { tcpPort = 0, wanPort = 0, httpsPort = 0, httpPort = 0, rtspPort = 0 },
                priority = 0, useDdns = false, useSSL = false, vendorName = "", version = "",
                additionalPasswordList = new { password1 = "", password2 = "", password3 = "" }
            });
        }

        private static JObject MakeComponent(string strGuid, string strOid, long nType)
        {
            JObject comp = JObject.FromObject(new
            {
                capability = 0, description = "", disable = false, extension = false, guid = strGuid, name = strOid, name2 = "",
                networkInfo = new { }, oid = strOid, ordering = 0, peerAddress = "", recorderType = 0, subType = "",
                timeZone = new { bias = 0, useDst = false, startDst = "", endDst = "", gmt = 0 },
                transcoderLicense = false, transcoderEnable = false, transcoderMaxCpuUsage = 0, transcoderMaxMemoryUsage = 0,
                type = nType, userAuthorityKey = "", configurable = false, createTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
            comp["networkInfo"] = MakeNetworkInfo();
            return comp;
        }

        private static JObject MakeChannel(JObject src)
        {
            JObject ch = JObject.FromObject(new
            {
                angle = 0.0, audioOn = false, capability = 0, covert = false, description = "", disable = false,
                entities = new object[0], profile = new { high = 0, medium = 0, low = 0, record = 0, recordEvent = 0 },
                extension = false, guid = "", installType = 0, name = "", name2 = "", oid = "", ordering = 0, peerAddress = "",
                subType = 0, type = 5, videoOn = true, ptzCap = 0, shortCut = "", lensType = 0, mediaProtocol = 0, relayType = 0,
                createTime = 0, networkInfo = new { }
            });
            ch["networkInfo"] = MakeNetworkInfo();
            Merge(ch, src);
            JArray entities = new JArray();
            foreach (JObject srcEntity in (JArray)src["entities"] ?? new JArray())
            {
                JObject entity = JObject.FromObject(new
                {
                    audioCodecCap = 0, bitsPerSample = 0, capability = 0, channel = 0, codec = 0, frameSize = 0, guid = "",
                    playCap = 0, sampleRate = 0, slowSpeedCap = 0, speedCap = 0, streamType = 0, oid = "", type = 1,
                    version = "", videoCodecCap = 0
                });
                Merge(entity, srcEntity);
                entities.Add(entity);
            }
            ch["entities"] = entities;
            return ch;
        }

        private static readonly object s_consoleLock = new object();

        internal static void Print(string strText)
        {
            lock (s_consoleLock)
            {
                Console.WriteLine(strText);
            }
        }
    }
}
