/*
 * Wraps the SM web service's REST calls. Each public method builds a URL with MakeURL, serializes
 * its input with m_JsonMaker, calls the pointer-based GET/PUT/POST helpers and parses the reply
 * with m_JsonParser. Reads return null on any non-OK status, most updates map failure to
 * SERVER_CONN_ERROR, and events, monitoring data and heartbeats go through asynchronous posts
 * whose return codes are passed through. State carries across calls: RegisterComponent records the
 * media gateway UUID used as the heartbeat's Uid, and each heartbeat keeps the processor time and
 * timestamp that the next CPU figure is based on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using CommonLib.Control;
using CommonLib.Control.Sector;
using CommonLib.IManager;
using CommonLib.IManager.Event;
using WebServiceStubDll;
using XmlLib;
using LogLib;

namespace DllSmClientMan
{
    partial class WebServiceManager
    {
        /// <summary>
        /// Empty until a MEDIA_GATEWAY registration succeeds; heartbeats sent before that carry the
        /// empty GUID.
        /// </summary>
        private Guid m_MediaGatewayUuid = Guid.Empty;
        private TimeSpan m_LastProcessorTime = TimeSpan.Zero;
        /// <summary>
        /// MinValue means there is no previous sample, so the first heartbeat reports 0% CPU.
        /// </summary>
        private DateTime m_LastResourceTime = DateTime.MinValue;

        /// <summary>
        /// The port depends on m_bUseSSL, and strPath is appended right after the port, so it has
        /// to begin with '/'.
        /// </summary>
        private string MakeURL(string strPath)
        {
            uint iHttpPort;
            if (m_bUseSSL)
                iHttpPort = m_nSSLPort;
            else
                iHttpPort = m_nPort;

            return m_strHttp + m_strAddress + ":" + iHttpPort + strPath;
        }

        /// <summary>
        /// Adapts the pointer-based GET: the response is written into a local string and handed out
        /// through the out parameter.
        /// </summary>
        private unsafe HTTP_STATUS_CODE GET(string strURL, out string strResponse)
        {
            string strResBuffer = "";
            HTTP_STATUS_CODE httpRes = GET(strURL, &strResBuffer);
            strResponse = strResBuffer;
            return httpRes;
        }

        /// <summary>
        /// Any method other than "PUT" is sent as POST; a null body is sent as zero bytes.
        /// </summary>
        private unsafe HTTP_STATUS_CODE SEND(string strMethod, string strURL, string strJson, out string strResponse)
        {
            string strResBuffer = "";
            byte[] bReqBuffer = Encoding.UTF8.GetBytes(strJson ?? "");
            HTTP_STATUS_CODE httpRes;

            if (strMethod == "PUT")
                httpRes = PUT(strURL, &strResBuffer, bReqBuffer);
            else
                httpRes = POST(strURL, &strResBuffer, bReqBuffer);

            strResponse = strResBuffer;
            return httpRes;
        }

        /// <summary>
        /// strJson must be non-null here, because Encoding.GetBytes throws on null. The response
        /// buffer is local and dropped.
        /// </summary>
        private unsafe int AsyncPOST(string strURL, string strJson, bool bResend)
        {
            string strResBuffer = "";
            return AsyncPOST(strURL, &strResBuffer, Encoding.UTF8.GetBytes(strJson), bResend);
        }

        /// <summary>
        /// m_strOID is cleared first, so a failed login leaves it empty. Success needs both HTTP OK
        /// and a non-empty m_strSessionID after the call.
        /// </summary>
        public unsafe int LogInRequest(BaseComponent component, string strClientIp)
        {
            string strURL = MakeURL("/V1/Session");
            string strResBuffer = "";

            m_strOID = "";
            HTTP_STATUS_CODE httpRes = POST_SESSION(strURL, &strResBuffer, Encoding.UTF8.GetBytes(m_JsonMaker.ConvertLoginRequest(component, strClientIp)));

            if (httpRes == HTTP_STATUS_CODE.HTTP_OK && !string.IsNullOrEmpty(m_strSessionID))
            {
                // The indexer throws KeyNotFoundException if the component has no OID parameter,
                // so the component must carry one.
                m_strOID = component.m_lstTempParam[TEMP_PARAM_KEY.OID];
                LogManager.OutputDebugString(1, this, string.Format("[INFO] LogInRequest OK : URL({0})", strURL));
                return (int)CommonLib.RES_CODE.OK;
            }

            LogManager.OutputDebugString(1, this, string.Format("[ERROR] LogInRequest Fail : URL({0}) HttpRes({1})", strURL, httpRes));
            return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
        }

        /// <summary>
        /// Returns Guid.Empty on failure. Only a MEDIA_GATEWAY registration updates
        /// m_MediaGatewayUuid.
        /// </summary>
        public Guid RegisterComponent(CHANNEL_TYPE nType, string strOID)
        {
            string strURL = MakeURL("/v3/components/register");
            string strResponse;

            HTTP_STATUS_CODE httpRes = SEND("POST", strURL, m_JsonMaker.ConvertComponentRegisterQuery(nType, strOID), out strResponse);
            if (httpRes != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] RegisterComponent Fail : URL({0}) HttpRes({1})", strURL, httpRes));
                return Guid.Empty;
            }

            Guid uuid = m_JsonParser.ConvertComponentRegisterResult(strResponse);
            if (nType == CHANNEL_TYPE.MEDIA_GATEWAY)
            {
                m_MediaGatewayUuid = uuid;
            }
            return uuid;
        }

        public Dictionary<uint, List<Guid>> GetEventFilter()
        {
            string strURL = MakeURL("/V1/EventFilter");
            string strResponse;

            if (GET(strURL, out strResponse) != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] GetEventFilter Fail : URL({0})", strURL));
                return null;
            }
            return m_JsonParser.ConvertEventFilter(strResponse);
        }

        public List<Guid> GetComponentList(Guid parentUuid)
        {
            string strURL = MakeURL("/v3/components?parent=" + parentUuid.ToString());
            string strResponse;

            if (GET(strURL, out strResponse) != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] GetComponentList Fail : URL({0})", strURL));
                return null;
            }
            return m_JsonParser.ConvertComponentList(strResponse, CHANNEL_TYPE.NONE);
        }

        public BaseComponent GetComponent(Guid uuid, CHANNEL_TYPE nType, Guid parentUuid)
        {
            string strURL = MakeURL("/v3/components/" + uuid.ToString());
            string strResponse;

            if (GET(strURL, out strResponse) != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] GetComponent Fail : URL({0}) Type({1})", strURL, nType));
                return null;
            }
            return m_JsonParser.ConvertComponent(strResponse, new BaseUnit(parentUuid, Guid.Empty));
        }

        public Dictionary<BaseChannel, List<BaseEntity>> GetChannels(Guid uuid)
        {
            string strURL = MakeURL("/v3/components/" + uuid.ToString() + "/channels");
            string strResponse;

            if (GET(strURL, out strResponse) != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] GetChannels Fail : URL({0})", strURL));
                return null;
            }
            // The queried component becomes the parent unit, and ConvertChannels gives every
            // channel its UUID as ParentUuid.
            return m_JsonParser.ConvertChannels(strResponse, new BaseUnit(uuid, Guid.Empty));
        }

        public int UpdateComponent(ref BaseComponent component)
        {
            string strURL = MakeURL("/v3/components/" + component.Uuid.ToString());
            string strResponse;

            HTTP_STATUS_CODE httpRes = SEND("PUT", strURL, m_JsonMaker.ConvertComponent(component), out strResponse);
            if (httpRes != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] UpdateComponent Fail : URL({0}) HttpRes({1})", strURL, httpRes));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }

            // The component is passed by ref, so MatchComponentUuid can change the caller's
            // reference from the response.
            m_JsonParser.MatchComponentUuid(strResponse, ref component);
            return (int)CommonLib.RES_CODE.OK;
        }

        // The SM keeps for the channels' component exactly the channels sent, and gives the new ones their UUIDs.
        public int UpdateChannels(ref List<BaseChannel> lstChannel, ref List<BaseEntity> lstEntity)
        {
            // An empty list is rejected as INVALID_UID, because the target component's UUID comes
            // from the first channel.
            if (lstChannel.Count == 0)
            {
                return (int)CommonLib.RES_CODE.INVALID_UID;
            }

            Dictionary<BaseChannel, List<BaseEntity>> dicChannel = new Dictionary<BaseChannel, List<BaseEntity>>();
            foreach (BaseChannel channel in lstChannel)
            {
                // Entities are grouped by ParentUuid, so an entity whose parent is not in
                // lstChannel is not sent. Adding the same channel object twice makes
                // Dictionary.Add throw.
                dicChannel.Add(channel, lstEntity.FindAll(entity => entity.ParentUuid == channel.Uuid));
            }

            // The first channel's ParentUuid picks the URL for the whole list.
            BaseUnit parentUnit = new BaseUnit(lstChannel[0].ParentUuid, Guid.Empty);
            string strURL = MakeURL("/v3/components/" + parentUnit.Uuid.ToString() + "/channels");
            string strResponse;

            HTTP_STATUS_CODE httpRes = SEND("PUT", strURL, m_JsonMaker.ConvertChannelList(dicChannel), out strResponse);
            if (httpRes != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] UpdateChannels Fail : URL({0}) HttpRes({1})", strURL, httpRes));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }

            m_JsonParser.MatchChannelsUuid(strResponse, dicChannel, parentUnit);
            return (int)CommonLib.RES_CODE.OK;
        }

        /// <summary>
        /// CPU usage is the processor time used since the last call divided by the elapsed wall
        /// time times the core count, capped at 100. For example, 8000 ms of CPU over 10 s on 4
        /// cores gives 8000*100/40000 = 20%.
        /// </summary>
        public int ResourceMonitorSendRequest()
        {
            string strURL = MakeURL("/V1/Heartbeat");
            using Process process = Process.GetCurrentProcess();
            DateTime now = DateTime.UtcNow;
            TimeSpan processorTime = process.TotalProcessorTime;
            double dElapsedMs = (now - m_LastResourceTime).TotalMilliseconds * Environment.ProcessorCount;

            HealthMonitoringData data = new HealthMonitoringData();
            data.Uid = m_MediaGatewayUuid.ToString();
            data.Type = (ulong)CHANNEL_TYPE.MEDIA_GATEWAY;
            data.CurrentTime = ConvertDateTimeToTimeT(now);
            // Shifting the working set by 20 bits gives MiB; for example, 524288000 bytes gives
            // 500.
            data.MemoryUsage = (ulong)(process.WorkingSet64 >> 20);
            // The cast to ulong truncates, so 19.9 is reported as 19.
            data.ProcessorUsage = m_LastResourceTime == DateTime.MinValue ? 0 : (ulong)Math.Min(100.0, (processorTime - m_LastProcessorTime).TotalMilliseconds * 100.0 / dElapsedMs);
            m_LastProcessorTime = processorTime;
            m_LastResourceTime = now;

            HealthMonitoringList healthList = new HealthMonitoringList();
            healthList.HealthMonitoring.Add(data);

            unsafe
            {
                string strResBuffer = "";
                // The heartbeat is serialized with default JsonConvert settings, not
                // m_JsonSerializerSettings.
                return AsyncPOST_Heartbeat(strURL, &strResBuffer, Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(healthList)));
            }
        }

        public int SendEventMessage(EventObj EvtObj)
        {
            // An event without an EventInfo as its first data item is sent with the fields of a
            // new default EventInfo.
            EventInfo info = (EvtObj.m_lstData.Count > 0 ? EvtObj.m_lstData[0] as EventInfo : null) ?? new EventInfo();

            string strJson = m_JsonMaker.MakeEventMessage(info.m_nSourceType, (uint)EvtObj.m_nCommand, EvtObj.m_Uuid, info.m_ComponentUuid, info.m_strClassName, info.m_strUserID, info.m_strKeyword, info.m_nOccurrenceTime, EvtObj.m_nParam, (uint)EvtObj.m_nSubCommand, info.m_ElementUuid, info.m_dicExtInfo);
            return AsyncPOST(MakeURL("/V1/Event"), strJson, true);
        }

        // Sends again, once, the events that the SM refused while the session was lost.
        public void ResendAuthorityFailEvents()
        {
            List<string> lstEvent;
            // The list is copied and cleared under the lock and posted outside it, so posting
            // never holds the lock, and failures added during the resend wait for a later call.
            lock (authorityFailEventList)
            {
                lstEvent = new List<string>(authorityFailEventList);
                authorityFailEventList.Clear();
            }

            foreach (string strJson in lstEvent)
            {
                AsyncPOST(MakeURL("/V1/Event"), strJson, false);
            }
        }

        /// <summary>
        /// The JSON converter and path are picked by runtime type; anything unmatched is treated as
        /// a DBUpdateMsg, and the as cast gives null for other types.
        /// </summary>
        public int SendMonitoringData(BaseObj data)
        {
            string strPath, strJson;

            if (data is SnmpInfo)
            {
                strPath = "/V1/HealthMonitoring";
                strJson = m_JsonMaker.ConvertHealthMonitoring((SnmpInfo)data);
            }
            else if (data is MonitoringInfoList)
            {
                strPath = "/V1/Status";
                strJson = m_JsonMaker.ConvertDashboardData((MonitoringInfoList)data);
            }
            else if (data is DVRSnmpInfo)
            {
                strPath = "/V1/Status";
                strJson = m_JsonMaker.ConvertDashboardData((DVRSnmpInfo)data);
            }
            else if (data is NVRSnmpInfo)
            {
                strPath = "/V1/Status";
                strJson = m_JsonMaker.ConvertDashboardData((NVRSnmpInfo)data);
            }
            else if (data is DriveGroupInfo)
            {
                strPath = "/V1/RaidInfo";
                strJson = m_JsonMaker.ConvertRaidInfo((DriveGroupInfo)data);
            }
            else
            {
                strPath = "/V1/DBUpdate";
                strJson = m_JsonMaker.ConvertDBUpdateMsg(data as DBUpdateMsg);
            }

            // If a converter returns null, nothing is posted and OK is returned.
            if (strJson == null)
            {
                return (int)CommonLib.RES_CODE.OK;
            }
            return AsyncPOST(MakeURL(strPath), strJson, false);
        }

        public List<TalkFileInfo> GetTalkTable()
        {
            string strURL = MakeURL("/V1/TalkFile");
            string strResponse;

            if (GET(strURL, out strResponse) != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] GetTalkTable Fail : URL({0})", strURL));
                return null;
            }
            return m_JsonParser.ConvertTalkFileInfoList(strResponse);
        }

        public int ConfirmRtspAuthority(RtspAuthority rtspAuthority)
        {
            string strURL = MakeURL("/V1/UserRight/Rtsp");
            string strResponse;

            HTTP_STATUS_CODE httpRes = SEND("POST", strURL, m_JsonMaker.ConvertRtspAuthority(rtspAuthority), out strResponse);
            if (httpRes == HTTP_STATUS_CODE.HTTP_OK)
            {
                return (int)CommonLib.RES_CODE.OK;
            }

            LogManager.OutputDebugString(1, this, string.Format("[ERROR] ConfirmRtspAuthority Fail : URL({0}) HttpRes({1})", strURL, httpRes));
            // A connection failure maps to SERVER_CONN_ERROR; any other non-OK status, such as a
            // refusal, maps to AUTHORITY_ERROR.
            return httpRes == HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL ? (int)CommonLib.RES_CODE.SERVER_CONN_ERROR : (int)CommonLib.RES_CODE.AUTHORITY_ERROR;
        }

        public PresetGroupCtrl GetPresetGroup(Guid camUuid)
        {
            string strURL = MakeURL("/V1/PresetGroup/" + camUuid.ToString());
            string strResponse;

            if (GET(strURL, out strResponse) != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] GetPresetGroup Fail : URL({0})", strURL));
                return null;
            }
            // ConvertPresetGroup returns null if the body deserializes to null, so callers get
            // null for that as well as for HTTP failure.
            return m_JsonParser.ConvertPresetGroup(strResponse, camUuid);
        }

        public int UpdateLicense(License license)
        {
            string strURL = MakeURL("/V1/License");
            string strResponse;

            HTTP_STATUS_CODE httpRes = SEND("PUT", strURL, m_JsonMaker.ConvertLicenseInfo(license), out strResponse);
            if (httpRes != HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] UpdateLicense Fail : URL({0}) HttpRes({1})", strURL, httpRes));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }
            return (int)CommonLib.RES_CODE.OK;
        }
    }
}
