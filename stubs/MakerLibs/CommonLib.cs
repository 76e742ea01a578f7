// Stand-in for the maker's CommonLib (managers, requests, settings, enums): only what DllSmClientMan calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using CommonLib.IManager;

namespace CommonLib
{
    public enum MAN_TYPE { UNKNOWN_MAN = 0, CONTROLLER_MAN = 1, SM = 2, SM_CLIENT_MAN = 3, SM_CLIENT = SM_CLIENT_MAN }

    public enum REQ_TYPE { NONE = 0, SERVICE_START, SERVICE_STOP, LOG_IN, LOG_OUT, CONFIG, DB_CONFIG, CONFIG_IMPORT, CONFIG_EXPORT, RTSP_AUTHORITY, DDNS_REGISTER, PTZ_CONTROL, UPDATE_LICENSE, MG_ACTION }

    public enum SUB_REQ_TYPE { NONE = 0, ADD_COMPONENT, DEL_COMPONENT, DEL_CHANNEL, SET_EVT_ACTION }

    public enum RES_CODE { OK = 0, SERVER_CONN_ERROR = 513, SESSION_IS_NOT_LENGTH = 1095, DELETE_OBJECT_ERROR = 1201, INVALID_UID = 1202, AUTHORITY_ERROR = 1203 }

    public enum SERVICE_STATUS { STOPPED = 0, STARTING, STARTED }

    public enum DATA_TYPE { NONE = 0, COMPONENT, CHANNEL, ENTITY }

    public enum TEMP_PARAM_KEY { OID = 0, PARENT_OID }

    [Serializable]
    public class BaseObj
    {
        public Dictionary<TEMP_PARAM_KEY, string> m_lstTempParam = new Dictionary<TEMP_PARAM_KEY, string>();

        public virtual DATA_TYPE DataType { get { return DATA_TYPE.NONE; } }
    }

    public class RequestObj
    {
        public REQ_TYPE m_nCommand;
        public SUB_REQ_TYPE m_nSubCommand;
        public int m_nSeqID;
        public RES_CODE m_nResCode;
        public List<BaseObj> m_lstData = new List<BaseObj>();
        private Stack<MAN_TYPE> m_stkRequestor = new Stack<MAN_TYPE>();

        public RequestObj()
        {
        }

        public RequestObj(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand)
        {
            m_nCommand = nCommand;
            m_nSubCommand = nSubCommand;
        }

        public void PushRequestor(MAN_TYPE nRequestor)
        {
            m_stkRequestor.Push(nRequestor);
        }

        public int PopRequestor(ref MAN_TYPE nRequestor)
        {
            if (m_stkRequestor.Count == 0)
            {
                return -1;
            }
            nRequestor = m_stkRequestor.Pop();
            return 0;
        }
    }

    // A manager: requests go to the peer's input sink, responses and events to the peer's input.
    public abstract class BaseMan : IDisposable
    {
        protected MAN_TYPE m_nManType;
        protected SERVICE_STATUS m_nStatus;
        private List<IManInput> m_lstInput = new List<IManInput>();
        private List<IManInputSink> m_lstInputSink = new List<IManInputSink>();
        private int m_nSeqID;

        public IManInput GetInput()
        {
            lock (m_lstInput) { return m_lstInput.FirstOrDefault(); }
        }

        public void AddInput(IManInput Input)
        {
            lock (m_lstInput) { m_lstInput.Add(Input); }
        }

        public void AddInputSink(IManInputSink Sink)
        {
            lock (m_lstInputSink) { m_lstInputSink.Add(Sink); }
        }

        public void ClearInputSink()
        {
            lock (m_lstInputSink) { m_lstInputSink.Clear(); }
        }

        public IManInputSink GetInputSink(MAN_TYPE nDestManType)
        {
            lock (m_lstInputSink) { return m_lstInputSink.FirstOrDefault(s => s.DestManType == nDestManType); }
        }

        public IManInputSink[] GetInputSinkList()
        {
            lock (m_lstInputSink) { return m_lstInputSink.ToArray(); }
        }

        public int GetNextSeqID()
        {
            return System.Threading.Interlocked.Increment(ref m_nSeqID);
        }

        // Sends a request to the manager of type nDestMan through that manager's sink facing this one.
        public int RequestEx(ref RequestObj ReqObj, MAN_TYPE nDestMan)
        {
            IManInputSink pSink = GetInputSink(nDestMan);
            if (pSink == null || pSink.Input == null)
            {
                return 1077;
            }
            IManInputSink pPeerSink = pSink.Input.Owner.GetInputSink(m_nManType);
            if (pPeerSink == null)
            {
                return 1077;
            }
            ReqObj.PushRequestor(m_nManType);
            return pPeerSink.Request(ref ReqObj);
        }

        public virtual int Request(ref RequestObj ReqObj) { return 0; }
        public virtual int OnResponse(RequestObj ResObj) { return 0; }
        public virtual int OnResponseEx(RequestObj ResObj) { return OnResponse(ResObj); }
        public virtual int OnEvent(EventObj EvtObj) { return 0; }
        public virtual int OnMedia(MediaObj MedObj) { return 0; }
        public virtual int StartService() { m_nStatus = SERVICE_STATUS.STARTED; return 0; }
        public virtual int StopService() { m_nStatus = SERVICE_STATUS.STOPPED; return 0; }
        public virtual int AcceptInput(IManInput Input) { return 0; }

        public void Dispose()
        {
            ClearInputSink();
            lock (m_lstInput) { m_lstInput.Clear(); }
        }
    }

    // Settings: "Key=Value" lines of SystemConfig.ini beside the program (AppContext.BaseDirectory).
    public static class SystemConfig
    {
        private static Dictionary<string, string> m_dicValue;

        private static Dictionary<string, string> Values
        {
            get
            {
                if (m_dicValue == null)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    string strPath = Path.Combine(AppContext.BaseDirectory, "SystemConfig.ini");
                    if (File.Exists(strPath))
                    {
                        foreach (string strLine in File.ReadAllLines(strPath))
                        {
                            int nPos = strLine.IndexOf('=');
                            if (nPos > 0 && !strLine.TrimStart().StartsWith("#"))
                            {
                                dic[strLine.Substring(0, nPos).Trim()] = strLine.Substring(nPos + 1).Trim();
                            }
                        }
                    }
                    m_dicValue = dic;
                }
                return m_dicValue;
            }
        }

        public static string GetValue(string strKey, string strDefault)
        {
            string strValue;
            return Values.TryGetValue(strKey, out strValue) ? strValue : strDefault;
        }

        public static int GetValue(string strKey, int nDefault)
        {
            int nValue;
            return int.TryParse(GetValue(strKey, ""), out nValue) ? nValue : nDefault;
        }
    }

    public static class DEF_VALUE
    {
        public static readonly string DDNS_URL = SystemConfig.GetValue("DDNSAddress", "127.0.0.1");
    }

    // This machine's network interfaces.
    public static class CommUtil
    {
        private static IEnumerable<NetworkInterface> UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private static IEnumerable<string> IPv4Of(NetworkInterface nic)
        {
            return nic.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Select(a => a.Address.ToString());
        }

        private static string MacOf(NetworkInterface nic)
        {
            return string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
        }

        public static List<string> GetIPAddressList()
        {
            return UpInterfaces().SelectMany(IPv4Of).ToList();
        }

        public static List<string> GetMacAddressList()
        {
            return UpInterfaces().Where(n => n.GetPhysicalAddress().GetAddressBytes().Length == 6).Select(MacOf).ToList();
        }

        public static string GetIPAddressFromMac(string strMac)
        {
            string strWanted = strMac.Replace("-", ":").ToLowerInvariant();
            NetworkInterface nic = UpInterfaces().FirstOrDefault(n => MacOf(n) == strWanted || MacOf(n).Replace(":", "") == strWanted);
            return nic == null ? "" : (IPv4Of(nic).FirstOrDefault() ?? "");
        }
    }

    public class IPolisInfo
    {
        public string Address;
    }

    // Asks the iPolis DDNS server (DEF_VALUE.DDNS_URL) for the address registered for an ID.
    public static class IPolisDDNS
    {
        public static IPolisInfo GetAddress(int nPort, string strID)
        {
            IPolisInfo info = new IPolisInfo();
            info.Address = "";
            using (TcpClient client = new TcpClient(DEF_VALUE.DDNS_URL, nPort))
            {
                NetworkStream stream = client.GetStream();
                byte[] bRequest = Encoding.ASCII.GetBytes(string.Format("DIRQUERY BMSP/0.3 \r\nID:{0}\r\n\r\n", strID));
                stream.Write(bRequest, 0, bRequest.Length);
                string strAnswer = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
                foreach (string strLine in strAnswer.Split("\r\n"))
                {
                    if (strAnswer.StartsWith("BMSP/0.3 200") && strLine.StartsWith("IP:"))
                    {
                        info.Address = strLine.Substring(3).Trim();
                    }
                }
            }
            return info;
        }
    }

    public class TalkFileInfo
    {
        public int m_nIndex;
        public int m_nRev;
        public int m_nFileSize;
        public int m_nFileType;
        public string m_strFileName;
        public string m_strUniqueName;
    }

    public class DBUpdateMsg : BaseObj
    {
        public List<string> lstUuid = new List<string>();
        public string uuid;
        public string parentUuid;
        public ulong object_type;
        public ulong operation;
    }
}

namespace CommonLib.IManager
{
    public class EventObj
    {
        public CommonLib.IManager.Event.EVENT_TYPE m_nCommand;
        public CommonLib.IManager.Event.SUB_EVENT_TYPE m_nSubCommand;
        public Guid m_Uuid;
        public uint m_nParam;
        public List<BaseObj> m_lstData = new List<BaseObj>();

        public EventObj(CommonLib.IManager.Event.EVENT_TYPE nCommand, CommonLib.IManager.Event.SUB_EVENT_TYPE nSubCommand)
        {
            m_nCommand = nCommand;
            m_nSubCommand = nSubCommand;
        }
    }

    public class MediaObj
    {
        public List<byte> m_lstData = new List<byte>();
    }

    // What a manager offers to others: they deliver responses, events and media through it.
    public abstract class IManInput
    {
        protected MAN_TYPE m_nManType;
        protected MAN_TYPE m_nDestManType;
        protected BaseMan m_BaseMan;

        public MAN_TYPE ManType { get { return m_nManType; } }
        public BaseMan Owner { get { return m_BaseMan; } }

        public virtual int OnResponse(RequestObj ResObj) { return m_BaseMan.OnResponse(ResObj); }
        public virtual int OnEvent(EventObj EvtObj) { return m_BaseMan.OnEvent(EvtObj); }
        public virtual int OnMedia(MediaObj MedObj) { return m_BaseMan.OnMedia(MedObj); }
    }

    // A manager's end towards one peer: takes the peer's requests, hands responses and events on to the peer's input.
    public abstract class IManInputSink
    {
        protected MAN_TYPE m_nManType;
        protected MAN_TYPE m_nDestManType;
        protected BaseMan m_BaseMan;
        protected IManInput m_Input;

        public MAN_TYPE DestManType { get { return m_nDestManType; } }
        public IManInput Input { get { return m_Input; } }

        public virtual int AcceptInput(IManInput Input)
        {
            m_Input = Input;
            m_nDestManType = Input.ManType;
            return 0;
        }

        public virtual int Request(ref RequestObj ReqObj) { return m_BaseMan.Request(ref ReqObj); }
        public virtual int OnResponse(RequestObj ResObj) { return m_Input.OnResponse(ResObj); }
        public virtual int OnEvent(EventObj EvtObj) { return m_Input.OnEvent(EvtObj); }
        public virtual int OnMedia(MediaObj MedObj) { return m_Input.OnMedia(MedObj); }
    }
}

namespace CommonLib.IManager.Event
{
    public enum EVENT_TYPE { NONE = 0, MOTION = 1, ALARM_IN = 2, VIDEO_LOSS = 3, MONITORING = 100 }

    public enum SUB_EVENT_TYPE { NONE = 0, START = 1 }

    // What an event tells besides its type and source (the data of an EventObj).
    public class EventInfo : BaseObj
    {
        public uint m_nSourceType;
        public Guid m_ComponentUuid;
        public Guid m_ElementUuid;
        public string m_strClassName;
        public string m_strUserID;
        public string m_strKeyword;
        public long m_nOccurrenceTime;
        public Dictionary<string, string> m_dicExtInfo = new Dictionary<string, string>();
    }
}
