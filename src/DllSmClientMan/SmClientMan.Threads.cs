/*
 * Routes requests from peer managers to a handler chosen by their command, and sorts incoming
 * events into two locked queues: monitoring-type data in one, all other events in the other. A
 * connect loop keeps retrying three steps until they all succeed: resolve the media gateway
 * address from the configured MAC address, build the gateway, and log in to the SM web service.
 * Login registers the gateway, fetches the event filter and, on the first success only, loads and
 * connects every component. Setting m_bLogined is login's last step, and it is what lets the two
 * sender loops start draining their queues. m_bConnectMGMTThread stops the connect loop, and
 * m_bThread stops both sender loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CommonLib;
using LogLib;
using CommonLib.IManager;
using CommonLib.Control.Sector;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using NetworkLib;
using XmlLib;

namespace DllSmClientMan
{
    public partial class SmClientMan
    {
        /// <summary>
        /// Returns the chosen handler's result code, or logs the request and returns 4101 when no
        /// case returns.
        /// </summary>
        public override int Request(ref RequestObj ReqObj)
        {
            switch (ReqObj.m_nCommand)
            {
                case REQ_TYPE.SERVICE_START:
                    return Req_ServiceStart(ReqObj);
                case REQ_TYPE.SERVICE_STOP:
                    return Req_ServiceStop(ReqObj);
                case REQ_TYPE.LOG_IN:
                    return Req_LogIn(ReqObj);
                case REQ_TYPE.LOG_OUT:
                    return Req_LogOut(ReqObj);
                case REQ_TYPE.DB_CONFIG:
                    // Only deletions are handled under DB_CONFIG; any other subcommand reaches the
                    // break and gets the unknown-request error.
                    if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.DEL_COMPONENT || ReqObj.m_nSubCommand == SUB_REQ_TYPE.DEL_CHANNEL)
                    {
                        return Req_DeleteObject(ref ReqObj);
                    }
                    break;
                case REQ_TYPE.CONFIG_IMPORT:
                    return Req_ConfigImport(ref ReqObj);
                case REQ_TYPE.CONFIG_EXPORT:
                    return Req_ConfigExport(ref ReqObj);
                case REQ_TYPE.RTSP_AUTHORITY:
                    return Req_RtspAuthority(ref ReqObj);
                case REQ_TYPE.DDNS_REGISTER:
                    return Req_DdnsRegister(ref ReqObj);
                case REQ_TYPE.PTZ_CONTROL:
                    return Req_PtzControl(ref ReqObj);
                case REQ_TYPE.UPDATE_LICENSE:
                    return Req_UpdateLicense(ref ReqObj);
            }

            LogManager.OutputDebugString(1, this, string.Format("[ERROR] SmClientMan::Request Unknown Request({0}/{1})", ReqObj.m_nCommand, ReqObj.m_nSubCommand));
            return 4101;
        }

        /// <summary>
        /// Only the first data item decides the queue, and an event with an empty m_lstData goes to
        /// the event queue because null matches no type. Always returns 0, because sending happens
        /// later on a sender thread.
        /// </summary>
        public override int OnEvent(EventObj EvtObj)
        {
            BaseObj data = EvtObj.m_lstData.Count > 0 ? EvtObj.m_lstData[0] : null;

            if (data is SnmpInfo || data is MonitoringInfoList || data is DVRSnmpInfo || data is NVRSnmpInfo || data is DriveGroupInfo || data is DBUpdateMsg)
            {
                lock (m_queMonitoringData)
                {
                    m_queMonitoringData.Enqueue(EvtObj);
                }
            }
            else
            {
                lock (m_queEventData)
                {
                    m_queEventData.Enqueue(EvtObj);
                }
            }

            return 0;
        }

        protected void ConnectMGMTThread()
        {
            string strMgAddress = "";
            string strIDKey = "";
            int nMgPort = 0, nMgHttpPort = 0, nMgRtspPort = 0;

            // The address and ports live outside the loop, so they carry over from one try to the
            // next.
            while (m_bConnectMGMTThread)
            {
                try
                {
                    // The && chain stops at the first failing step, and the loop then waits and
                    // starts again from address resolution.
                    if (ConnectMGMTThread_MgAddressInit(SystemConfig.GetValue("MacAddress", ""), ref strMgAddress, ref nMgPort, ref nMgHttpPort, ref nMgRtspPort) &&
                        ConnectMGMTThread_MakeMg(m_MediaGateway, strMgAddress, nMgPort, nMgHttpPort, nMgRtspPort, ref strIDKey) &&
                        ConnectMGMTThread_LogIn(strMgAddress))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.OutputDebugString(1, this, "[EXCEPTION] SmClientMan::ConnectMGMTThread : " + ex.Message);
                }

                // Waits up to 50 × 100 ms = 5 s between tries, checking the flag every 100 ms so a
                // stop request ends the wait quickly.
                for (int i = 0; i < 50 && m_bConnectMGMTThread; i++)
                {
                    Thread.Sleep(100);
                }
            }

            // The flag also reads false after a successful login, so it shows whether the loop is
            // still running.
            m_bConnectMGMTThread = false;
        }

        /// <summary>
        /// Returns false at the first step that fails, leaving m_bLogined, m_bFirstLoginOK and the
        /// status as they were.
        /// </summary>
        protected bool ConnectMGMTThread_LogIn(string strMgAddress)
        {
            m_LogInInfo = new LogInInfo();
            m_LogInInfo.m_strServerAddress = SystemConfig.GetValue("SMAddress", "127.0.0.1");
            m_LogInInfo.m_nServerPort = (uint)SystemConfig.GetValue("SMPort", 18080);

            if (m_WebSrvManager == null)
            {
                // The manager is created once and then pointed at the configured server again on
                // every try.
                m_WebSrvManager = new WebServiceManager(m_LogInInfo.m_strServerAddress, m_LogInInfo.m_nServerPort, this);
            }
            m_WebSrvManager.SetWebServerInfo(m_LogInInfo.m_strServerAddress, m_LogInInfo.m_nServerPort);

            m_strClientIp = strMgAddress;
            if (m_WebSrvManager.LogInRequest(m_MediaGateway, m_strClientIp) != 0)
            {
                return false;
            }

            Guid mgUuid = m_WebSrvManager.RegisterComponent(CHANNEL_TYPE.MEDIA_GATEWAY, m_MediaGateway.m_lstTempParam[TEMP_PARAM_KEY.OID]);
            if (mgUuid == Guid.Empty)
            {
                return false;
            }
            m_nMediaGatewayUuid = mgUuid;
            m_MediaGateway.Uuid = mgUuid;
            LogManager.OutputDebugString(1, this, "[INFO] SmClientMan::ConnectMGMTThread Login OK - MG Uuid : " + mgUuid);

            Dictionary<uint, List<Guid>> dicEventFilter = m_WebSrvManager.GetEventFilter();
            // A null filter keeps whatever filter an earlier login fetched.
            if (dicEventFilter != null)
            {
                m_EventFilterDic = dicEventFilter;
            }

            UpdateTalkFile(false);

            // Without an STW manager this step is skipped.
            if (m_StwManager != null && m_StwManager.Connect(mgUuid) != 0)
            {
                return false;
            }

            // Devices are loaded on the first successful login only; later logins go straight to
            // the final state updates.
            if (!m_bFirstLoginOK)
            {
                List<Guid> lstComponent = m_WebSrvManager.GetComponentList(mgUuid);
                if (lstComponent == null)
                {
                    return false;
                }

                foreach (Guid uuid in lstComponent)
                {
                    List<BaseObj> lstObject = new List<BaseObj>();
                    // A component the service cannot return is skipped, and the rest are still
                    // connected.
                    BaseComponent pComp = m_WebSrvManager.GetComponent(uuid, CHANNEL_TYPE.NONE, mgUuid);
                    if (pComp == null)
                    {
                        continue;
                    }
                    lstObject.Add(pComp);

                    Dictionary<BaseChannel, List<BaseEntity>> dicChannel = m_WebSrvManager.GetChannels(uuid);
                    if (dicChannel != null)
                    {
                        // Objects are ordered as the component first, then each channel followed
                        // by its entities.
                        foreach (KeyValuePair<BaseChannel, List<BaseEntity>> pair in dicChannel)
                        {
                            lstObject.Add(pair.Key);
                            lstObject.AddRange(pair.Value);
                        }
                    }

                    ConnectDevice(lstObject, SUB_REQ_TYPE.ADD_COMPONENT);
                }
            }

            // These state changes come last, so the sender threads send nothing until every
            // earlier step has succeeded.
            m_WebSrvManager.ResendAuthorityFailEvents();
            m_nHeartBeatFailCnt = 0;
            m_bLogined = true;
            m_bFirstLoginOK = true;
            m_nStatus = SERVICE_STATUS.STARTED;
            return true;
        }

        // The next queued event once logged in; null (after a short pause) while there is none to send.
        private EventObj DequeueWhenLogined(Queue<EventObj> queue)
        {
            // While logged out, nothing is taken from the queue, so events pile up there rather
            // than being dropped.
            if (m_bLogined)
            {
                lock (queue)
                {
                    if (queue.Count > 0)
                    {
                        return queue.Dequeue();
                    }
                }
            }

            // Also reached when the queue is empty, so an idle sender polls every 100 ms.
            Thread.Sleep(100);
            return null;
        }

        // Sends the events whose type (and source) the SM's event filter asks for.
        protected void SendEventThread()
        {
            while (m_bThread)
            {
                EventObj EvtObj = DequeueWhenLogined(m_queEventData);
                if (EvtObj == null)
                {
                    continue;
                }

                try
                {
                    List<Guid> lstSource;
                    // An event is sent only if its type is a key of the filter, and then from any
                    // source when the list is empty, or only from listed sources. For example, a
                    // filter of {3: [A]} sends type-3 events from A alone. Every other event has
                    // already been dequeued and is discarded.
                    if (m_EventFilterDic.TryGetValue((uint)EvtObj.m_nCommand, out lstSource) &&
                        (lstSource.Count == 0 || lstSource.Contains(EvtObj.m_Uuid)))
                    {
                        m_WebSrvManager.SendEventMessage(EvtObj);
                    }
                }
                catch (Exception ex)
                {
                    // A failed send is logged and the event is not queued again.
                    LogManager.OutputDebugString(1, this, "[EXCEPTION] SmClientMan::SendEventThread : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends each monitoring item without filtering; it uses only the first data object, which
        /// OnEvent checked when choosing this queue.
        /// </summary>
        protected void SendMonitoringDataThread()
        {
            while (m_bThread)
            {
                EventObj EvtObj = DequeueWhenLogined(m_queMonitoringData);
                if (EvtObj == null)
                {
                    continue;
                }

                try
                {
                    m_WebSrvManager.SendMonitoringData(EvtObj.m_lstData[0]);
                }
                catch (Exception ex)
                {
                    LogManager.OutputDebugString(1, this, "[EXCEPTION] SmClientMan::SendMonitoringDataThread : " + ex.Message);
                }
            }
        }
    }
}
