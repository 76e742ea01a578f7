// Stand-in for the maker's LogLib, DataCenterLib, NetworkLib, WebServiceStubDll and XmlLib: only what DllSmClientMan calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using CommonLib;

namespace LogLib
{
    public enum SUB_LOG_TYPE { SUB_LOG_ERROR = 1 }

    public enum MSGTYPE { MSGTYPE_ERROR = 1 }

    // Writes the log to Log/DllSmClientMan.log beside the program, level 1 also to the console's error output;
    // levels above LogLevel (settings, default 3) are left out.
    public static class LogManager
    {
        private static readonly object m_objLock = new object();
        private static readonly int m_nLogLevel = SystemConfig.GetValue("LogLevel", 3);

        public static void OutputDebugString(int nLevel, object sender, string strMessage)
        {
            if (nLevel > m_nLogLevel)
            {
                return;
            }
            string strLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, nLevel, sender == null ? "" : sender.GetType().Name, strMessage);
            lock (m_objLock)
            {
                string strFolder = Path.Combine(AppContext.BaseDirectory, "Log");
                Directory.CreateDirectory(strFolder);
                File.AppendAllText(Path.Combine(strFolder, "DllSmClientMan.log"), strLine + Environment.NewLine);
            }
            if (nLevel <= 1)
            {
                Console.Error.WriteLine(strLine);
            }
        }

        public static void OutputDebugString(MSGTYPE nType, object sender, string strMessage)
        {
            OutputDebugString((int)nType, sender, strMessage);
        }

        public static void OutputDebugString(string strMessage)
        {
            OutputDebugString(1, null, strMessage);
        }

        public static void OutputDebugString(string strMessage, SUB_LOG_TYPE nType)
        {
            OutputDebugString(nType == SUB_LOG_TYPE.SUB_LOG_ERROR ? 1 : 3, null, strMessage);
        }
    }
}

namespace DataCenterLib
{
    public class DataCenter
    {
    }

    // The media gateway's data center, handed to its managers.
    public class MGDataCenter : DataCenter
    {
    }
}

namespace NetworkLib
{
    // Where and as whom a client logs in.
    public class LogInInfo
    {
        public string m_strServerAddress;
        public uint m_nServerPort;
    }
}

namespace WebServiceStubDll
{
    public enum HTTP_STATUS_CODE { HTTP_SERVER_CONN_FAIL = 0, HTTP_OK = 200, HTTP_BAD_REQUEST = 400 }

    public class AsyncRequest
    {
        public HttpWebRequest webRequest;
        public string requestJson;
        public bool resend;

        public AsyncRequest(HttpWebRequest request, string strRequestJson, bool bResend)
        {
            webRequest = request;
            requestJson = strRequestJson;
            resend = bResend;
        }
    }

    public static class WebServiceStub
    {
        // The password a component logs in with: SHA-256 of the secret, hex.
        public static string EncryptPassword(string strPassword)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(strPassword ?? ""));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}

namespace XmlLib
{
    public enum MONITORING_UNIT_STATUS { DISCONNECTED = 0, CONNECTED = 1, RECORDING = 2, REC_PAUSED = 3, EVENT_DETECTED = 4 }

    public enum MONITORING_DISK_STATUS { NO_DISK = 0, GOOD = 1, FULL = 2, UNDER_RAID = 3, FAIL = 4 }

    public enum DvrSnmpErrorCode : uint { STATUS_STATE_CODE_OK = 0 }

    public enum NvrSnmpErrorCode : uint { STATUS_STATE_CODE_OK = 0 }

    public class SnmpData
    {
        public Guid m_Uuid;
        public Guid m_ParentUuid;
        public long m_nCreateTime;
        public string m_sName;
        public string m_sNameExt;
        public ulong m_nResCode;
        public ulong m_nSubType;
        public int m_nCPU;
        public int m_nMemory;
        public int m_nBPS;
        public int m_nHDD;
        public ulong m_nDiskTotalSize;
        public ulong m_nDiskFreeSize;
        public string m_strAddress;
    }

    [Serializable]
    public class SnmpInfo : BaseObj
    {
        public List<SnmpData> m_lstSnmpData = new List<SnmpData>();
    }

    public class SnmpDiskInfo
    {
        public List<string> m_lstStrHDDCheck = new List<string>();
        public List<string> m_lstStrHDDFullStatus = new List<string>();
        public List<string> m_lstStrHDDFailStatus = new List<string>();
        public List<string> m_lstStrHDDTotalSize = new List<string>();

        // Pads the four lists to the longest, so that every disk index has each value.
        public void PadToMax()
        {
            int nMax = Math.Max(Math.Max(m_lstStrHDDCheck.Count, m_lstStrHDDFullStatus.Count), Math.Max(m_lstStrHDDFailStatus.Count, m_lstStrHDDTotalSize.Count));
            foreach (List<string> lst in new[] { m_lstStrHDDCheck, m_lstStrHDDFullStatus, m_lstStrHDDFailStatus, m_lstStrHDDTotalSize })
            {
                while (lst.Count < nMax)
                {
                    lst.Add("NOT-INSTALLED");
                }
            }
        }
    }

    public class SnmpCameraInfo
    {
        public Guid m_Uuid;
        public Guid m_ParentUuid;
        public long m_nType;
        public uint m_nStatus;
    }

    public class RecorderSnmpData
    {
        public Guid m_Uuid;
        public Guid m_ParentUuid;
        public long m_nChannelType;
        public uint m_nResCode;
        public int m_nDeviceStatus;
        public List<SnmpDiskInfo> m_lstDiskInfo = new List<SnmpDiskInfo>();
        public List<SnmpCameraInfo> m_lstCameraInfo = new List<SnmpCameraInfo>();

        protected void PadDisks()
        {
            foreach (SnmpDiskInfo info in m_lstDiskInfo)
            {
                info.PadToMax();
            }
        }
    }

    public class DVRSnmpData : RecorderSnmpData
    {
        public void GetMaxDisk2() { PadDisks(); }
    }

    public class NVRSnmpData : RecorderSnmpData
    {
        public void GetMaxDisk() { PadDisks(); }
    }

    [Serializable]
    public class DVRSnmpInfo : BaseObj
    {
        public List<DVRSnmpData> m_lstDvrSnmpData = new List<DVRSnmpData>();
    }

    [Serializable]
    public class NVRSnmpInfo : BaseObj
    {
        public List<NVRSnmpData> m_lstNvrSnmpData = new List<NVRSnmpData>();
    }
}
