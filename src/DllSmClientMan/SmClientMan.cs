/*
 * Keeps a media gateway's registration with a management service alive and relays configuration
 * and control traffic between that service and a controller manager. The constructor starts two
 * sender threads and a timer. StartService restarts them and launches a connect thread, and
 * StopService or Release join or abort all three threads and dispose the timer. Every 5 seconds
 * while m_bLogined is set, the timer checks thread-pool headroom, pushes any local address change
 * and sends a resource report. Repeated report failures, or an unauthorized-session result, go
 * through NotifyMGMTDisconnect, which clears the WAN address and starts a fresh connect thread.
 * Controller requests are handled by the Req_ methods, and their responses are routed back through
 * OnResponseEx to the input sink of whichever manager pushed itself as requestor.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using CommonLib;
using Newtonsoft.Json;
using LogLib;
using CommonLib.IManager;
using CommonLib.Control;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using DataCenterLib;
using NetworkLib;

namespace DllSmClientMan
{
	public partial class SmClientMan : BaseMan, IDisposable
	{
        /// <summary>
        /// Standard dispose pattern: only the managed path (b true) does any work, and base.Dispose
        /// sits in the finally so it still runs when ReleaseResources throws.
        /// </summary>
        protected virtual void Dispose(bool b)
        {
            if (b)
            {
                try
                {
                    ReleaseResources();
                }
                finally
                {
                    base.Dispose();
                }
            }
        }

        public void Dispose()
	    {
            Dispose(true);
            // Suppresses finalization because Dispose(true) has already released everything this
            // instance owns.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sink created in AcceptInput for the controller; Release clears it together with all
        /// base-class sinks.
        /// </summary>
        private IManInputSink m_ISystemSink;
		private IManInput m_ISystem;
		private StwManager m_StwManager;
		private WebServiceManager m_WebSrvManager;
		private DdnsManager m_DdnsManager;
		private LogInInfo m_LogInInfo;
		/// <summary>
		/// Non-empty while a service session is open; StopService sends a logout only in that case
		/// and then resets it to Guid.Empty.
		/// </summary>
		private Guid m_nMediaGatewayUuid;
		private Queue<EventObj> m_queEventData;
		private Queue<EventObj> m_queMonitoringData;
		/// <summary>
		/// Worker threads running SendEventThread and SendMonitoringDataThread; each is rebuilt by
		/// StartService and joined or aborted by StopService and Release.
		/// </summary>
		private Thread m_SendEventThread;
		private Thread m_SendMonitoringDataThread;
		/// <summary>
		/// Connection thread started by StartService and by NotifyMGMTDisconnect;
		/// m_bConnectMGMTThread is true from just before its start until a stop path clears it.
		/// </summary>
		private Thread m_ConnectMGMTThread;
		/// <summary>
		/// Fires OnTimer_ResourceSend 10000 ms after creation and then every 5000 ms.
		/// </summary>
		private System.Threading.Timer m_ResourceSendTimer;
		/// <summary>
		/// Run flag for the two sender threads: cleared before they are joined and set again before
		/// replacements start.
		/// </summary>
		private bool m_bThread;
		private bool m_bConnectMGMTThread;
		/// <summary>
		/// Consecutive failed resource reports; reset to 0 by a successful report and by
		/// StartService.
		/// </summary>
		private int m_nHeartBeatFailCnt;
		private bool m_bFirstLoginOK;
		private string m_strMGAddress;
		/// <summary>
		/// Set false by NotifyMGMTDisconnect; while false the timer skips the address check and the
		/// resource report.
		/// </summary>
		private bool m_bLogined;
		private string m_strClientIp;
		private List<TalkFileInfo> m_lstFileInfo;
		private MediaGateway m_MediaGateway;
		private MGDataCenter m_DataCenter;
		/// <summary>
		/// Created empty in the constructor.
		/// </summary>
		private Dictionary<uint, List<Guid>> m_EventFilterDic;

        public SmClientMan(DataCenter dc)
        {
            // Stays false unless every step below completes, so the finally block can tell a
            // failed construction from a good one.
            bool bCreated = false;

            try
            {
                this.m_nManType = MAN_TYPE.SM_CLIENT_MAN;
                this.m_bThread = true;
                this.m_bConnectMGMTThread = true;
                this.m_ConnectMGMTThread = null;
                this.m_DdnsManager = null;
                this.m_strClientIp = "";
                // Direct cast: a DataCenter that is not an MGDataCenter throws here, and the
                // finally block then disposes the partly built object.
                this.m_DataCenter = (MGDataCenter)dc;
                this.m_nHeartBeatFailCnt = 0;
                this.m_queEventData = new Queue<EventObj>();
                this.m_queMonitoringData = new Queue<EventObj>();

                // The sender threads start immediately on construction, before StartService runs;
                // StartService later replaces them.
                this.m_SendEventThread = new Thread(new ThreadStart(this.SendEventThread));
                this.m_SendEventThread.Name = "SendEventThread";
                this.m_SendEventThread.Start();

                this.m_SendMonitoringDataThread = new Thread(new ThreadStart(this.SendMonitoringDataThread));
                this.m_SendMonitoringDataThread.Name = "SendMonitoringDataThread";
                this.m_SendMonitoringDataThread.Start();

                this.m_ISystemSink = null;
                ISystemInput iSystemObj = new ISystemInput(this);
                this.m_ISystem = iSystemObj;
                base.AddInput(iSystemObj);

                this.m_nMediaGatewayUuid = Guid.Empty;
                this.m_bFirstLoginOK = false;
                // First callback after 10 s, then every 5 s; StartService disposes this timer and
                // creates an identical one.
                this.m_ResourceSendTimer = new System.Threading.Timer(new TimerCallback(this.OnTimer_ResourceSend), this, 10000, 5000);
                // Placeholder gateway with empty ids, so m_MediaGateway is never null when later
                // code reads its NetInfo.
                this.m_MediaGateway = new MediaGateway(Guid.Empty, Guid.Empty);
                this.m_EventFilterDic = new Dictionary<uint, List<Guid>>();

                bCreated = true;
            }
            finally
            {
                if (!bCreated)
                {
                    // Runs only when construction threw; the exception still propagates after
                    // cleanup.
                    this.Dispose();
                }
            }
        }

        private void ReleaseResources()
        {
            Release();
        }

        public override int OnResponse(RequestObj ResObj)
        {
            // Both response entry points share one routing path.
            return OnResponseEx(ResObj);
        }

        public override int OnMedia(MediaObj MedObj)
        {
            // Media objects are ignored and always answered with 0.
            return 0;
        }

        public override int OnResponseEx(RequestObj ResObj)
        {
            MAN_TYPE nRequestor = MAN_TYPE.UNKNOWN_MAN;

            try
            {
                // The requestor manager type is popped off the response; a failed pop returns 1
                // and nothing is forwarded.
                if (ResObj.PopRequestor(ref nRequestor) < 0)
                {
                    return 1;
                }

                // Looks up the sink registered for the popped manager type; with no match the
                // method returns 1077.
                IManInputSink pSink = this.GetInputSink(nRequestor);
                if (pSink == null)
                {
                    return 1077;
                }

                return pSink.OnResponse(ResObj);
            }
            catch (Exception)
            {
                // Any exception during routing, including one from the sink, becomes the result
                // 65535.
                return 65535;
            }
        }

        public override int StartService()
        {
            // STARTING status is what lets Req_ServiceStart detect a start already in progress and
            // stop it first.
            m_nStatus = SERVICE_STATUS.STARTING;
            m_bFirstLoginOK = false;
            m_StwManager = new StwManager(this);
            // The DDNS manager survives restarts and is only rebuilt after Release has nulled it.
            if (m_DdnsManager == null)
                m_DdnsManager = new DdnsManager(this);
            // Cleared before the old connect thread is joined, then set to true again just before
            // the replacement starts.
            m_bConnectMGMTThread = false;

            ThreadStart connectStart = new ThreadStart(this.ConnectMGMTThread);
            Thread thread = m_ConnectMGMTThread;
            // Each old thread gets up to 5 seconds to finish on its own before it is aborted and
            // waited for.
            if (thread != null && !thread.Join(5000) && m_ConnectMGMTThread.IsAlive)
            {
                m_ConnectMGMTThread.Abort();
                m_ConnectMGMTThread.Join();
            }

            m_ConnectMGMTThread = new Thread(connectStart);
            m_bConnectMGMTThread = true;
            m_ConnectMGMTThread.Name = "ConnectMGMTThread";
            m_ConnectMGMTThread.Start();

            // Cleared so the old sender threads can end during their 5-second joins; set to true
            // again below only after both are gone.
            m_bThread = false;

            ThreadStart eventStart = new ThreadStart(this.SendEventThread);
            thread = m_SendEventThread;
            if (thread != null && !thread.Join(5000) && m_SendEventThread.IsAlive)
            {
                m_SendEventThread.Abort();
                m_SendEventThread.Join();
            }

            ThreadStart monitoringStart = new ThreadStart(this.SendMonitoringDataThread);
            thread = m_SendMonitoringDataThread;
            if (thread != null && !thread.Join(5000) && m_SendMonitoringDataThread.IsAlive)
            {
                m_SendMonitoringDataThread.Abort();
                m_SendMonitoringDataThread.Join();
            }

            m_bThread = true;

            m_SendEventThread = new Thread(eventStart);
            m_SendEventThread.Name = "SendEventThread";
            m_SendEventThread.Start();

            m_SendMonitoringDataThread = new Thread(monitoringStart);
            m_SendMonitoringDataThread.Name = "SendMonitoringDataThread";
            m_SendMonitoringDataThread.Start();

            // Replacing the timer resets its schedule: the next report comes 10 s after this call.
            if (m_ResourceSendTimer != null)
                m_ResourceSendTimer.Dispose();
            m_ResourceSendTimer = new System.Threading.Timer(new TimerCallback(this.OnTimer_ResourceSend), this, 10000, 5000);
            // The failure count starts again from zero for the new session.
            m_nHeartBeatFailCnt = 0;

            return 0;
        }

        public override int StopService()
        {
            // A second StopService call returns at once, so the teardown and the SERVICE_STOP
            // request happen once per stop.
            if (m_nStatus == SERVICE_STATUS.STOPPED)
            {
                return 0;
            }

            m_nStatus = SERVICE_STATUS.STOPPED;
            m_bThread = false;

            // Thread shutdown follows the same pattern as StartService: clear the flag, join for
            // up to 5 s, abort if still alive.
            Thread thread = m_SendEventThread;
            if (thread != null && !thread.Join(5000) && m_SendEventThread.IsAlive)
            {
                m_SendEventThread.Abort();
                m_SendEventThread.Join();
            }

            thread = m_SendMonitoringDataThread;
            if (thread != null && !thread.Join(5000) && m_SendMonitoringDataThread.IsAlive)
            {
                m_SendMonitoringDataThread.Abort();
                m_SendMonitoringDataThread.Join();
            }

            m_bConnectMGMTThread = false;
            thread = m_ConnectMGMTThread;
            if (thread != null && !thread.Join(5000) && m_ConnectMGMTThread.IsAlive)
            {
                m_ConnectMGMTThread.Abort();
                m_ConnectMGMTThread.Join();
            }

            if (m_ResourceSendTimer != null)
            {
                // Timer.Dispose(WaitHandle) signals the handle once pending callbacks have
                // finished; the wait below is capped at 5 seconds so a stuck callback cannot block
                // the stop.
                WaitHandle waitHandle = new AutoResetEvent(false);
                m_ResourceSendTimer.Dispose(waitHandle);
                m_ResourceSendTimer = null;
                waitHandle.WaitOne(5000, false);
                waitHandle.Close();
            }

            // A logout is sent only when a session id exists, and the id is cleared so a later
            // stop cannot repeat it.
            if (m_nMediaGatewayUuid != Guid.Empty)
            {
                m_WebSrvManager.ServiceLogOutRequest();
                m_nMediaGatewayUuid = Guid.Empty;
            }

            // Copies the field into a local before the null check, so the dispose and the null
            // assignment act on a single instance.
            StwManager stwManager = m_StwManager;
            if (stwManager != null)
            {
                stwManager.Dispose();
            }
            m_StwManager = null;

            WebServiceManager webSrvManager = m_WebSrvManager;
            if (webSrvManager != null)
            {
                webSrvManager.Dispose();
            }
            m_WebSrvManager = null;

            // Unlike Release, StopService keeps the input sinks and the DDNS manager, and ends by
            // telling the controller that the service stopped.
            RequestObj reqObj = new RequestObj(REQ_TYPE.SERVICE_STOP, SUB_REQ_TYPE.NONE);
            reqObj.m_nSeqID = GetNextSeqID();
            RequestEx(ref reqObj, MAN_TYPE.CONTROLLER_MAN);

            return 0;
        }

        public override int AcceptInput(IManInput Input)
        {
            // Only the controller manager is accepted; any other input returns -1 and registers
            // nothing.
            if (Input.ManType != MAN_TYPE.CONTROLLER_MAN)
            {
                return -1;
            }

            // Every accepted call creates and registers another sink, and m_ISystemSink keeps only
            // the newest one.
            ISystemInputSink systemInputSink = new ISystemInputSink(this);
            m_ISystemSink = systemInputSink;
            base.AddInputSink(systemInputSink);
            m_ISystemSink.AcceptInput(Input);
            return 0;
        }

        /// <summary>
        /// Full teardown used by Dispose: like StopService, but it also clears every input sink and
        /// stops and disposes the DDNS manager. It sends no logout and no SERVICE_STOP request, and
        /// it does not change m_nStatus.
        /// </summary>
        public void Release()
        {
            m_bThread = false;

            Thread thread = m_SendEventThread;
            if (thread != null && !thread.Join(5000) && m_SendEventThread.IsAlive)
            {
                m_SendEventThread.Abort();
                m_SendEventThread.Join();
            }

            thread = m_SendMonitoringDataThread;
            if (thread != null && !thread.Join(5000) && m_SendMonitoringDataThread.IsAlive)
            {
                m_SendMonitoringDataThread.Abort();
                m_SendMonitoringDataThread.Join();
            }

            m_bConnectMGMTThread = false;
            thread = m_ConnectMGMTThread;
            if (thread != null && !thread.Join(5000) && m_ConnectMGMTThread.IsAlive)
            {
                m_ConnectMGMTThread.Abort();
                m_ConnectMGMTThread.Join();
            }

            if (m_ResourceSendTimer != null)
            {
                WaitHandle waitHandle = new AutoResetEvent(false);
                m_ResourceSendTimer.Dispose(waitHandle);
                m_ResourceSendTimer = null;
                waitHandle.WaitOne(5000, false);
                waitHandle.Close();
            }

            m_ISystemSink = null;
            base.ClearInputSink();

            StwManager stwManager = m_StwManager;
            if (stwManager != null)
            {
                stwManager.Dispose();
            }
            m_StwManager = null;

            WebServiceManager webSrvManager = m_WebSrvManager;
            if (webSrvManager != null)
            {
                webSrvManager.Dispose();
            }
            m_WebSrvManager = null;

            DdnsManager ddnsManager = m_DdnsManager;
            if (ddnsManager != null)
            {
                ddnsManager.StopService();
                ddnsManager.Dispose();
            }
            m_DdnsManager = null;
        }

        public int NotifyActiveMqDisconnect()
        {
            // Passes code 1, one of the codes that NotifyMGMTDisconnect treats as needing a
            // reconnect.
            NotifyMGMTDisconnect(1);
            return 0;
        }

        /// <summary>
        /// Broadcasts an event to every registered sink except those whose destination matches
        /// either owner type; passing the same type twice excludes just that one manager.
        /// </summary>
        public int NotifyEventWithoutOwner(EventObj EvtObj, MAN_TYPE nOwnerMan, MAN_TYPE nOwnerMan2)
        {
            EventObj EvtObj2;
            int i;
            IManInputSink IManInputSinkObj;

            IManInputSink[] inputSinkList = GetInputSinkList();

            for (i = 0; i < inputSinkList.Length; i++)
            {
                IManInputSinkObj = inputSinkList[i];
                if (IManInputSinkObj.DestManType != nOwnerMan &&
                    IManInputSinkObj.DestManType != nOwnerMan2)
                {
                    // Each sink receives its own EventObj built from the original's command,
                    // sub-command, uuid, parameter and data.
                    EvtObj2 = new EventObj(EvtObj.m_nCommand, EvtObj.m_nSubCommand);
                    EvtObj2.m_Uuid = EvtObj.m_Uuid;
                    EvtObj2.m_nParam = EvtObj.m_nParam;
                    EvtObj2.m_lstData = EvtObj.m_lstData;
                    IManInputSinkObj.OnEvent(EvtObj2);
                }
            }

            return 0;
        }

        public int NotifyMGMTDisconnect(int nErrMsg)
        {
            // Marks the session down at once, so the timer stops reporting until the flag is set
            // again.
            m_bLogined = false;
            Thread thread;

            if (this.m_DdnsManager != null)
            {
                this.m_DdnsManager.StopService();
            }

            // The WAN address and port are cleared on every disconnect, whatever the error code.
            m_MediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.WAN_ADDR, "");
            m_MediaGateway.NetInfo.SetPort(ADDRESS_TYPE.WAN_ADDR, 0);

            // Only these six codes start a reconnect; any other code leaves the session marked
            // down with no new connect thread.
            if (nErrMsg == -5961 ||
                nErrMsg == 1901 ||
                nErrMsg == 1900 ||
                nErrMsg == 1 ||
                nErrMsg == 2 ||
                nErrMsg == -5928)
            {
                // A connect thread that is already flagged as running is left alone, so repeated
                // disconnect notices do not stack threads.
                if (!m_bConnectMGMTThread)
                {
                    ThreadStart start = new ThreadStart(this.ConnectMGMTThread);

                    thread = this.m_ConnectMGMTThread;
                    if (thread != null)
                    {
                        if (!thread.Join(5000) && this.m_ConnectMGMTThread.IsAlive)
                        {
                            this.m_ConnectMGMTThread.Abort();
                            this.m_ConnectMGMTThread.Join();
                        }
                    }

                    this.m_ConnectMGMTThread = new Thread(start);
                    this.m_bConnectMGMTThread = true;
                    this.m_ConnectMGMTThread.Name = "ConnectMGMTThread";
                    this.m_ConnectMGMTThread.Start();
                }
            }

            return 0;
        }

        public int NotifyRelocate(MappingListUpdateList relocation)
        {
            RequestObj requestObj = null;
            // Guid.Parse throws on a malformed id, and the exception leaves this method.
            Guid targetID = Guid.Parse(relocation.TargetID);

            // A relocation that targets this gateway adds every mapped component locally; one that
            // targets another gateway deletes the component from here.
            if (this.m_nMediaGatewayUuid == targetID)
            {
                foreach (MappingListUpdate mappingList in relocation.Mapping)
                {
                    Guid MappingID = Guid.Parse(mappingList.MappingID);
                    CHANNEL_TYPE channelType = (CHANNEL_TYPE)mappingList.MappingType;
                    LogManager.OutputDebugString(1, this, string.Format("Component Relocated - ADD Component : UUID({0} ParentUuid({1}) ChannelType({2})", MappingID, targetID, channelType));

                    List<BaseObj> lstObject = new List<BaseObj>();
                    // Builds a flat list in this order: the component, then each channel followed
                    // by its entities, and sends it to the controller as one ADD_COMPONENT
                    // request.
                    BaseComponent pComp = m_WebSrvManager.GetComponent(MappingID, channelType, targetID);
                    lstObject.Add(pComp);
                    Dictionary<BaseChannel, List<BaseEntity>> dicChannel = this.m_WebSrvManager.GetChannels(pComp.Uuid);
                    if (dicChannel != null)
                    {
                        foreach (KeyValuePair<BaseChannel, List<BaseEntity>> pair in dicChannel)
                        {
                            lstObject.Add(pair.Key);

                            if (pair.Value != null)
                            {
                                foreach (BaseEntity obj in pair.Value)
                                {
                                    lstObject.Add(obj);
                                }
                            }
                        }
                    }

                    ConnectDevice(lstObject, SUB_REQ_TYPE.ADD_COMPONENT);
                }
            }
            else
            {
                // Only the first mapping is removed when the target is another gateway; any
                // further mappings in the list are not processed.
                if (relocation.Mapping.Length > 0)
                {
                    MappingListUpdate mappingList = relocation.Mapping[0];
                    Guid MappingID = Guid.Parse(mappingList.MappingID);
                    Guid mappingParentID = Guid.Parse(mappingList.MappingPID);
                    CHANNEL_TYPE channelType = (CHANNEL_TYPE)mappingList.MappingType;
                    LogManager.OutputDebugString(1, this, string.Format("Component Relocated - DELETE Component : UUID({0}) ParentUuid({1}) ChannelType({2})", MappingID, mappingParentID, channelType));

                    requestObj = new RequestObj();
                    requestObj.m_nCommand = REQ_TYPE.DB_CONFIG;
                    requestObj.m_nSubCommand = SUB_REQ_TYPE.DEL_COMPONENT;

                    BaseComponent component = new BaseComponent(MappingID, mappingParentID, channelType);
                    requestObj.m_nSeqID = GetNextSeqID();
                    requestObj.m_lstData.Add(component);

                    // Returns the controller's result for the delete; the add path above always
                    // returns 0.
                    return this.RequestEx(ref requestObj, MAN_TYPE.CONTROLLER_MAN);
                }
            }

            return 0;
        }

        public int ResponseMGAction(ref ActionRequest ActionReqObj, RES_CODE resCode)
        {
            ActionResponse response = new ActionResponse();

            // The reply echoes the request's id, type and description so the receiver can match
            // it, and puts the result code in param.
            response.id = ActionReqObj.id;
            response.type = ActionReqObj.type;
            response.description = ActionReqObj.description;
            response.param = (int)resCode;

            string msg = JsonConvert.SerializeObject(response);
            // A serialized object is sent over the StwManager connection; an empty string is not
            // sent.
            if (!string.IsNullOrEmpty(msg))
            {
                this.m_StwManager.SendMessage(msg);
            }

            return 0;
        }

        protected int Req_ServiceStart(RequestObj ReqObj)
        {
            // A request that arrives while a start is in progress first stops the service, so
            // StartService always begins from a stopped state.
            if (this.m_nStatus == SERVICE_STATUS.STARTING)
            {
                this.StopService();
            }

            this.StartService();
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_ServiceStop(RequestObj ReqObj)
        {
            this.StopService();
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_LogIn(RequestObj ReqObj)
        {
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_LogOut(RequestObj ReqObj)
        {
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_DeleteObject(ref RequestObj ReqObj)
        {
            BaseComponent baseComponent = null;
            List<BaseEntity> lstEntity = null;
            List<BaseChannel> lstChannel = null;

            lstChannel = new List<BaseChannel>();
            lstEntity = new List<BaseEntity>();

            // Sorts the payload by data type; if several components are present only the last one
            // is kept.
            foreach (BaseObj baseObj in ReqObj.m_lstData)
            {
                if (baseObj.DataType == DATA_TYPE.COMPONENT)
				{
					baseComponent = (BaseComponent)baseObj;
				}
				else if (baseObj.DataType == DATA_TYPE.CHANNEL)
				{
					lstChannel.Add((BaseChannel)baseObj);
				}
				else if (baseObj.DataType == DATA_TYPE.ENTITY)
				{
					lstEntity.Add((BaseEntity)baseObj);
				}
            }

            // DEL_CHANNEL stores UpdateChannels' result as the response code. For any other
            // sub-command, the code is set to DELETE_OBJECT_ERROR only when the component delete
            // returns non-zero, and a success leaves the existing code unchanged.
            if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.DEL_CHANNEL)
			{
				ReqObj.m_nResCode = (RES_CODE)this.m_WebSrvManager.UpdateChannels(ref lstChannel, ref lstEntity);
			}
			else if (this.m_WebSrvManager.DeleteComponent(baseComponent) != 0)
			{
				ReqObj.m_nResCode = RES_CODE.DELETE_OBJECT_ERROR;
			}

            return this.OnResponse(ReqObj);
        }

        protected int Req_ConfigImport(ref RequestObj ReqObj)
        {
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_ConfigExport(ref RequestObj ReqObj)
        {
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_RtspAuthority(ref RequestObj ReqObj)
        {
            // Expects the RTSP credentials as the first data item; the confirmation result becomes
            // both the response code and the return value, and no response is routed to a sink.
            RtspAuthority RtspObj = (RtspAuthority)ReqObj.m_lstData[0];
            ReqObj.m_nResCode = (RES_CODE)this.m_WebSrvManager.ConfirmRtspAuthority(RtspObj);

            LogManager.OutputDebugString(5, this, string.Format("RTSP Command: {0}", RtspObj.command));
            LogManager.OutputDebugString(5, this, string.Format("RTSP Command: {0}", RtspObj.nonce));
            LogManager.OutputDebugString(5, this, string.Format("RTSP Command: {0}", RtspObj.realm));
            LogManager.OutputDebugString(5, this, string.Format("RTSP Command: {0}", "***"));
            LogManager.OutputDebugString(5, this, string.Format("RTSP Command: {0}", RtspObj.uri));
            LogManager.OutputDebugString(5, this, string.Format("RTSP Command: {0}", RtspObj.username));
            return (int)ReqObj.m_nResCode;
        }

        protected int Req_DdnsRegister(ref RequestObj ReqObj)
        {
            DdnsRegister DdnsRegisterObj = (DdnsRegister)ReqObj.m_lstData[0];

            // An activation value of 0 only stops DDNS and answers; every other value registers
            // and starts the service.
            if (DdnsRegisterObj.m_nActivate == 0)
            {
                this.m_DdnsManager.StopService();
                return this.OnResponseEx(ReqObj);
            }

            // Ports default to 4510 and 4512 when the configuration holds no value, matching the
            // defaults in ConnectMGMTThread_MgAddressInit.
            int nMgPort = SystemConfig.GetValue("MGPort", 4510);
            int nMgHttpPort = SystemConfig.GetValue("HttpPort", 4512);
            string mac = SystemConfig.GetValue("MacAddress", "");
            LogManager.OutputDebugString(1, this, "[INFO] Req_DdnsRegister() Read Success - MG MacAddress : " + mac);

            // With no configured MAC address, the first address reported by the host is used.
            if (mac.Length == 0)
            {
                mac = CommUtil.GetMacAddressList()[0];
                LogManager.OutputDebugString(1, this, "[INFO] Req_DdnsRegister() Read Fail !!! - MG MacAddress will be : " + mac);
            }

            DDNSInfo ddnsinfo = new DDNSInfo();
            ddnsinfo.m_strHostName = DdnsRegisterObj.m_strDdnsID;
            ddnsinfo.m_strMACAddress = mac;
            ddnsinfo.m_nHTTPPort = nMgHttpPort;
            ddnsinfo.m_nControlPort = nMgPort;
            ddnsinfo.m_nUseDDNS = 1;
            this.m_MediaGateway.NetInfo.m_bUseDdns = true;
            this.m_MediaGateway.NetInfo.m_strDdnsID = DdnsRegisterObj.m_strDdnsID;

            this.m_DdnsManager.SetDdnsInfo(ddnsinfo);

            // Status 200 is written back into the request when registration returns 0 and 400
            // otherwise; either way the DDNS service is started and the request answered.
            if (this.m_DdnsManager.RegisterURLIPolisDDNS() == 0)
            {
                DdnsRegisterObj.m_nStatus = 200U;
            }
            else
            {
                DdnsRegisterObj.m_nStatus = 400U;
            }

            this.m_DdnsManager.StartService();
            return this.OnResponseEx(ReqObj);
        }

        protected int Req_PtzControl(ref RequestObj ReqObj)
        {
            PtzCtrl ptzObj = (PtzCtrl)ReqObj.m_lstData[0];

            // Only preset-group information requests get a reply; the reply carries the group,
            // when one is found, appended after the original control object. Every other PTZ
            // request returns 0 with no response.
            if (ptzObj.m_nCommand == PTZ_COMMAND.PRESET_GROUP &&
                ptzObj.m_nAction == PTZ_ACTION.INFO)
            {
                PresetGroupCtrl pPresetGroup;
                pPresetGroup = this.m_WebSrvManager.GetPresetGroup(ptzObj.Uuid);
                if (pPresetGroup != null)
                {
                    ReqObj.m_lstData.Add(pPresetGroup);
                }
                return this.OnResponseEx(ReqObj);
            }

            return 0;
        }

        protected int Req_UpdateLicense(ref RequestObj ReqObj)
        {
            License license = (License)ReqObj.m_lstData[0];

            // The UpdateLicense result is ignored; the request is always answered through
            // OnResponse.
            this.m_WebSrvManager.UpdateLicense(license);
            return this.OnResponse(ReqObj);
        }

        protected int LogIn(bool bSaveID, bool bAutoLogin)
        {
            // Always returns 4101, whatever the arguments.
            return 4101;
        }

        protected int Res_LocalLogIn(RequestObj ReqObj)
        {
            return 0;
        }

        protected void ConnectDevice(List<BaseObj> lstObject, SUB_REQ_TYPE nSubReqType)
        {
            RequestObj ReqObj = null;
            // An empty list sends nothing; otherwise the caller's list itself becomes the request
            // data.
            if (lstObject.Count == 0)
            {
                return;
            }

            ReqObj = new RequestObj(REQ_TYPE.CONFIG, nSubReqType);
            ReqObj.m_nSeqID = GetNextSeqID();
            ReqObj.m_lstData = lstObject;

            if (ReqObj != null && ReqObj.m_lstData.Count > 0)
            {
                RequestEx(ref ReqObj, MAN_TYPE.CONTROLLER_MAN);
            }
        }

        protected void SendEventActionTableInfo(List<BaseUnit> lstUnit)
        {
            RequestObj ReqObj;
            if (lstUnit.Count == 0)
            {
                return;
            }

            ReqObj = null;
            ReqObj = new RequestObj(REQ_TYPE.CONFIG, SUB_REQ_TYPE.SET_EVT_ACTION);
            ReqObj.m_nSeqID = GetNextSeqID();

            foreach (BaseUnit baseUnitObj in lstUnit)
            {
                // Exact type match: only objects whose runtime type is EventActionTable are
                // forwarded, not subclasses. If none match, no request is sent.
                if (baseUnitObj.GetType() == typeof(EventActionTable))
                {
                    ReqObj.m_lstData.Add(baseUnitObj);
                }
            }

            if (ReqObj != null && ReqObj.m_lstData.Count > 0)
            {
                RequestEx(ref ReqObj, MAN_TYPE.CONTROLLER_MAN);
            }
        }

        protected bool ConnectMGMTThread_MgAddressInit(string strMgMac, ref string strMgAddress, ref int nMgPort, ref int nMgHttpPort, ref int nMgRtspPort)
        {
            bool nicState = false;
            // MGNIC1 either says "Any Address" (or is empty), holds an IPv4 address (recognised by
            // a dot), or holds a MAC address to be resolved into an IP.
            string strAddress = SystemConfig.GetValue("MGNIC1", "Any Address");
            if (strAddress == "Any Address" || strAddress.Length == 0)
            {
                strMgAddress = "127.0.0.1";
                List<string> ipAddressList = CommUtil.GetIPAddressList();

                int num = 0;
                if (ipAddressList.Count > 0)
                {
                    do
                    {
                        strMgAddress = ipAddressList[num];
                        if (strMgAddress != "0.0.0.0")
                        {
                            break;
                        }
                        num++;
                    }
                    while (ipAddressList.Count > num);
                }
            }
            else
            {
                if (strAddress.Contains(".") == true)
                {
                    strMgAddress = strAddress;
                }
                else
                {
                    strMgAddress = CommUtil.GetIPAddressFromMac(strAddress);
                }
            }

            if (strMgAddress.Length == 0)
            {
                LogManager.OutputDebugString(1, this, string.Format("------------------------------------------------------------"));
                LogManager.OutputDebugString(1, this, string.Format("MESSAGE       : Media Gateway Address Init fail...!!!"));
                LogManager.OutputDebugString(1, this, string.Format("------------------------------------------------------------"));
                // Both failure branches pause for a second before returning false.
                Thread.Sleep(1000);
            }
            else if (strMgAddress != "0.0.0.0" && strMgAddress.Substring(0, 7) != "169.254")
            {
                this.m_strMGAddress = strMgAddress;
                LogManager.OutputDebugString(1, this, string.Format("------------------------------------------------------------"));
                LogManager.OutputDebugString(1, this, string.Format("MESSAGE       : Media Gateway Address Init OK - " + m_strMGAddress));
                LogManager.OutputDebugString(1, this, string.Format("------------------------------------------------------------"));
                nicState = true;
            }
            else
            {
                LogManager.OutputDebugString(1, this, string.Format("------------------------------------------------------------"));
                LogManager.OutputDebugString(1, this, string.Format("MESSAGE       : Media Gateway Address Init fail...!!!"));
                LogManager.OutputDebugString(1, this, string.Format("------------------------------------------------------------"));
                Thread.Sleep(1000);
            }

            // The ports are filled in whether or not an address was found, defaulting to 4510,
            // 4512 and 4513.
            nMgPort = SystemConfig.GetValue("MGPort", 4510);
            nMgHttpPort = SystemConfig.GetValue("HttpPort", 4512);
            nMgRtspPort = SystemConfig.GetValue("RtspPort", 4513);

            return nicState;
        }

        protected bool ConnectMGMTThread_MakeMg(MediaGateway mediaGateway, string strMGAddress, int nMGPort, int nMGHttpPort, int nMGRtspPort, ref string strIDKey)
        {
            if (mediaGateway.NetInfo == null)
            {
                mediaGateway.NetInfo = new NetworkInfo();
            }

            // One address serves control, media/HTTP and RTSP traffic, each on its own port; the
            // cast to ushort wraps values above 65535, so 70000 becomes 4464.
            mediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.CONTROL_ADDR, strMGAddress);
            mediaGateway.NetInfo.SetPort(ADDRESS_TYPE.CONTROL_ADDR, (ushort)nMGPort);
            mediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.MEDIA_AND_HTTP_ADDR, strMGAddress);
            mediaGateway.NetInfo.SetPort(ADDRESS_TYPE.MEDIA_AND_HTTP_ADDR, (ushort)nMGHttpPort);
            mediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.RTSP_ADDR, strMGAddress);
            mediaGateway.NetInfo.SetPort(ADDRESS_TYPE.RTSP_ADDR, (ushort)nMGRtspPort);
            // The MAC address becomes both the gateway's id key and the source of its OID.
            strIDKey = GetMediaGatewayMacAddress();

            mediaGateway.NetInfo.m_strMacAddress = strIDKey;
            mediaGateway.m_lstTempParam[TEMP_PARAM_KEY.OID] = GetMediaGatewayOID(strIDKey);

            return true;
        }

        protected string GetMediaGatewayMacAddress()
        {
            string mac;
            // Tries, in order, the configured MacAddress, then the host's first MAC, then a random
            // address.
            mac = SystemConfig.GetValue("MacAddress", "");
            LogManager.OutputDebugString(1, this, "[INFO] SmClientMan::GetMediaGatewayMacAddress Read Success - MG MacAddress : " + mac);

            if (mac.Length == 0)
            {
                {
                    List<string> macAddressList = CommUtil.GetMacAddressList();
                    if (macAddressList.Count > 0)
                    {
                        mac = macAddressList[0];
                    }
                    else
                    {
                        // Each random octet comes from Next(0, 255), so its range is 0 to 254,
                        // written as two lowercase hex digits. With no configuration and no NIC,
                        // each call returns a different address.
                        Random rand = new Random();

                        mac = String.Format("{0:x02}:{1:x02}:{2:x02}:{3:x02}:{4:x02}:{5:x02}",
                            rand.Next(0, 255),
                            rand.Next(0, 255),
                            rand.Next(0, 255),
                            rand.Next(0, 255),
                            rand.Next(0, 255),
                            rand.Next(0, 255)
                          );
                    }
                }

                LogManager.OutputDebugString(1, this, "[INFO] SmClientMan::GetMediaGatewayMacAddress Read Fail !!! - MG MacAddress will be : " + mac);
            }

            return mac;

        }

        protected string GetMediaGatewayOID(string strMacAddress)
        {
            // Expects at least 12 hex digits once the colons are removed; a shorter or non-hex
            // value makes Substring or byte.Parse throw.
            string mac = strMacAddress.Replace(":", "");

            // Builds 20 hex characters: "00", the six MAC octets, then "01", "00", "00". For
            // example, 00:1A:2B:3C:4D:5E gives "00001A2B3C4D5E010000".
            return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}", 
                0,
                byte.Parse(mac.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(mac.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(mac.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(mac.Substring(6, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(mac.Substring(8, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(mac.Substring(10, 2), System.Globalization.NumberStyles.HexNumber),
                1,
                0,
                0
                );
        }

        protected void OnTimer_ResourceSend(object state)
		{
            try
			{
                // The thread-pool check runs on every tick, even while logged out.
                ChkThreadPool();

                if (m_bLogined == true)
                {
                    // An address change is pushed to the server before each resource report.
                    CheckMgAddress();

                    int nRet = m_WebSrvManager.ResourceMonitorSendRequest();

				    if (nRet != 0)
				    {
					    // An unauthorized-session result triggers a reconnect at once, without
					    // waiting for the failure count.
					    if (nRet == (int)RES_CODE.SESSION_IS_NOT_LENGTH)
					    {
						    LogManager.OutputDebugString(1, this, string.Format("[ERROR] MGMT Resource Send Unauthorized it will start ConnectMGMTThread"));
						    NotifyMGMTDisconnect(1);
					    }
					    else
					    {
						    // The pre-increment means the sixth consecutive failure triggers the
						    // disconnect. That also clears m_bLogined, so no more reports are sent
						    // until the next login.
						    if (++this.m_nHeartBeatFailCnt > 5)
						    {
							    LogManager.OutputDebugString(1, this, string.Format("[ERROR] MGMT Resource Send Heartbeat count is 5 times - it will start ConnectMGMTThread"));
							    this.NotifyMGMTDisconnect(1);
						    }
					    }
				    }
				    else
					    this.m_nHeartBeatFailCnt = 0;
			    }
            }
            catch (Exception ex)
            {
                // Exceptions go only to the debugger output, so a failing tick never stops the
                // timer.
                System.Diagnostics.Debug.WriteLine("[EXCEPTION] SmClientMan::OnTimer_ResourceSend : " + ex.Message);
            }
		}

		protected void ChkThreadPool()
		{
			int nCompletionPortThreads;
			int nWorkerThreads;
			ThreadPool.GetAvailableThreads(out nWorkerThreads, out nCompletionPortThreads);
            LogManager.OutputDebugString(4, this, string.Format("ThreadPool work({0}), port({1})", nWorkerThreads, nCompletionPortThreads));
			// If fewer than 100 worker or completion-port threads are free, the service is stopped
			// and the process exits with code 0.
			if (nWorkerThreads < 100 || nCompletionPortThreads < 100)
			{
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] ThreadPool StopService"));
				StopService();
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] ThreadPool Exit(0)"));
				Environment.Exit(0);
                LogManager.OutputDebugString(1, this, string.Format("[ERROR] ThreadPool Exit(0) End"));
			}
		}

		public int UpdateDdnsStatus(uint status, string strDdnsId)
		{
            // Always returns 0 and ignores both arguments.
            return 0;
		}

		public void UpdateTalkFile(bool bClearFiles)
		{
			// The fetched table replaces m_lstFileInfo even when it is null.
			List<TalkFileInfo> lstFileInfo = this.m_WebSrvManager.GetTalkTable();
			this.m_lstFileInfo = lstFileInfo;
			if (lstFileInfo == null)
			{
                LogManager.OutputDebugString(1, this, "[INFO] SmClientMan.UpdateTalkFile : There is no Talk file.");
				return;
			}
            LogManager.OutputDebugString(1, this, string.Format("[INFO] SmClientMan.UpdateTalkFile : Talk file Count({0})", m_lstFileInfo.Count));

            try
            {
                // "Talk" is resolved against the process's current directory.
                DirectoryInfo directoryInfo = new DirectoryInfo("Talk");
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }
                else if (bClearFiles)
                {
                    LogManager.OutputDebugString(1, this, "[INFO] SmClientMan.UpdateTalkFile : delete all files and create folder");
                    // Clearing deletes the folder and everything in it, then waits a second before
                    // recreating it.
                    directoryInfo.Delete(true);
                    Thread.Sleep(1000);
                    directoryInfo.Create();
                }

                foreach (var info in m_lstFileInfo)
                {
                    LogManager.OutputDebugString(3, this, string.Format("[INFO] SmClientMan.UpdateTalkFile : FileInfo => Index({0}) Name({1}) FileType({2}) UniqueName({3})", info.m_nIndex, info.m_strFileName, info.m_nFileType, info.m_strUniqueName));

                    FileInfo[] find = directoryInfo.GetFiles(info.m_strUniqueName);
                    // Earlier versions of an entry are matched by its index prefix; index 3
                    // matches every file named 3_*. They are removed before the new file is
                    // downloaded.
                    FileInfo[] oldFiles = directoryInfo.GetFiles(string.Format("{0}_*", info.m_nIndex));

                    if (oldFiles.Length != 0)
                    {
                        foreach(FileInfo file in oldFiles)
                        {
                            // A file that cannot be deleted is logged and skipped; the download
                            // for that entry still runs.
                            try
                            {
                                file.Delete();
                                LogManager.OutputDebugString(1, this, "[INFO] SmClientMan.UpdateTalkFile - Delete old file : " + file.Name);
                            }
                            catch (Exception)
                            {
                                LogManager.OutputDebugString(1, this, "[ERROR] SmClientMan.UpdateTalkFile - Fail to Delete old file : " + file.Name);
                            }
                        }
                    }

                    this.m_WebSrvManager.DownloadTalkFile((uint)info.m_nIndex, info.m_strUniqueName);
                }
            }
            catch (Exception ex)
            {
                LogManager.OutputDebugString(1, this, "[EXCEPTION] SmClientMan.UpdateTalkFile : " + ex.Message);
            }
        }

		public int UpdateWanAddress(string strAddress)
		{
            LogManager.OutputDebugString(1, this, "[INFO] SmClientMan.UpdateWanAddress - Update WAN Address : " + strAddress);

            // Creates NetInfo if it is missing, because the WAN address is written into it.
            if (this.m_MediaGateway.NetInfo == null)
            {
                this.m_MediaGateway.NetInfo = new NetworkInfo();
            }

            this.m_MediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.WAN_ADDR, strAddress);

            // The whole gateway component is sent, and the server's update result is returned.
            BaseComponent component = m_MediaGateway;
			return m_WebSrvManager.UpdateComponent(ref component);
        }

		public int CheckMgAddress()
		{
			int nRet = 0;
            // Resolves the address with the same rules as ConnectMGMTThread_MgAddressInit, but
            // without logging or sleeping.
            string strAddress = SystemConfig.GetValue("MGNIC1", "Any Address");

            string strCheckAddress;

            if (strAddress == "Any Address" || strAddress.Length == 0)
			{
				strCheckAddress = "127.0.0.1";
                List<string> ipAddressList = CommUtil.GetIPAddressList();

				int num = 0;
				if (ipAddressList.Count > 0)
				{
					do
					{
                        strCheckAddress = ipAddressList[num];
                        if (strCheckAddress != "0.0.0.0")
						{
							break;
						}
						num++;
					}
					while (ipAddressList.Count > num);
				}
			}
			else
			{
				if (strAddress.Contains(".") == true)
				{
					strCheckAddress = strAddress;
				}
				else
				{
                    strCheckAddress = CommUtil.GetIPAddressFromMac(strAddress);
				}
			}
			if (strCheckAddress != null && strCheckAddress.Length != 0 && strCheckAddress != "0.0.0.0" && strCheckAddress.Substring(0, 7) != "169.254")
			{
				// Only a real change rewrites the control, RTSP and media/HTTP addresses; their
				// ports are left as they were. The gateway is then pushed to the server, and its
				// update result is returned.
				if (this.m_strMGAddress != strCheckAddress)
				{
					LogManager.OutputDebugString(1, this, string.Format("[INFO] MediaGateway Address Changed {0} -> {1}", this.m_strMGAddress, strCheckAddress));
					this.m_strMGAddress = strCheckAddress;

                    this.m_MediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.CONTROL_ADDR, strCheckAddress);
                    this.m_MediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.RTSP_ADDR, strCheckAddress);
                    this.m_MediaGateway.NetInfo.SetAddress(ADDRESS_TYPE.MEDIA_AND_HTTP_ADDR, strCheckAddress);

                    BaseComponent component = m_MediaGateway;
					nRet = m_WebSrvManager.UpdateComponent(ref component);
				}
			}
			return nRet;
		}
	}

}
