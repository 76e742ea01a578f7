// Example host: plays the media gateway's controller, the program that loads SmClientMan.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.IManager.Event;
using DataCenterLib;
using DllSmClientMan;

namespace ExampleHost
{
    /// <summary>
    /// The controller's input handle. It is tagged CONTROLLER_MAN and carries the owning man, and
    /// Join hands it to the other man.
    /// </summary>
    public class ControllerInput : IManInput
    {
        public ControllerInput(BaseMan baseMan)
        {
            m_nManType = MAN_TYPE.CONTROLLER_MAN;
            m_BaseMan = baseMan;
        }
    }

    public class ControllerSink : IManInputSink
    {
        public ControllerSink(BaseMan baseMan)
        {
            m_nManType = MAN_TYPE.CONTROLLER_MAN;
            m_BaseMan = baseMan;
        }
    }

    // The controller's part: prints and keeps what SmClientMan sends it; answers its requests with m_nResult.
    public class ControllerMan : BaseMan
    {
        /// <summary>
        /// Every request, response and event given to Keep is stored here in arrival order. Keep
        /// and Received both lock on this list before touching it.
        /// </summary>
        public List<object> m_lstReceived = new List<object>();
        /// <summary>
        /// Request returns this value as the answer to every request SmClientMan sends to the
        /// controller.
        /// </summary>
        public int m_nResult = 0;

        public ControllerMan()
        {
            m_nManType = MAN_TYPE.CONTROLLER_MAN;
            AddInput(new ControllerInput(this));
        }

        /// <summary>
        /// Wires both directions: the other man first accepts this controller's input, then this
        /// controller accepts the other man's input through its AcceptInput override, which creates
        /// a sink.
        /// </summary>
        public void Join(BaseMan man)
        {
            man.AcceptInput(GetInput());
            AcceptInput(man.GetInput());
        }

        /// <summary>
        /// Each call creates and registers a new ControllerSink. RaiseEvent passes events to every
        /// registered sink, so accepting the same input twice adds a second sink that also receives
        /// each raised event.
        /// </summary>
        public override int AcceptInput(IManInput Input)
        {
            ControllerSink sink = new ControllerSink(this);
            AddInputSink(sink);
            return sink.AcceptInput(Input);
        }

        /// <summary>
        /// Builds a request stamped with the next sequence ID, appends the data objects in the
        /// given order, and sends it to SM_CLIENT_MAN through RequestEx, returning that call's
        /// result.
        /// </summary>
        public int Send(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, params BaseObj[] data)
        {
            RequestObj ReqObj = new RequestObj(nCommand, nSubCommand);
            ReqObj.m_nSeqID = GetNextSeqID();
            ReqObj.m_lstData.AddRange(data);
            return RequestEx(ref ReqObj, MAN_TYPE.SM_CLIENT_MAN);
        }

        public void RaiseEvent(EventObj EvtObj)
        {
            foreach (IManInputSink sink in GetInputSinkList())
            {
                sink.OnEvent(EvtObj);
            }
        }

        /// <summary>
        /// Returns a filtered copy taken under the lock, so the caller can enumerate it while Keep
        /// keeps adding to the list.
        /// </summary>
        public List<T> Received<T>()
        {
            lock (m_lstReceived) { return m_lstReceived.OfType<T>().ToList(); }
        }

        private void Keep(string strKind, object obj, string strText)
        {
            lock (m_lstReceived) { m_lstReceived.Add(obj); }
            Console.WriteLine("[CONTROLLER] {0} {1}", strKind, strText);
        }

        /// <summary>
        /// Produces one indented line per object. A BaseUnit shows its type name, Uuid and Name,
        /// and any other object shows only its type name. An empty list yields an empty string, so
        /// the printed header stands alone.
        /// </summary>
        private static string Describe(List<BaseObj> lstData)
        {
            return string.Join("", lstData.Select(obj => "\n    " + (obj is BaseUnit ? string.Format("{0} {1} {2}", obj.GetType().Name, ((BaseUnit)obj).Uuid, ((BaseUnit)obj).Name) : obj.GetType().Name)));
        }

        public override int Request(ref RequestObj ReqObj)
        {
            Keep("REQUEST", ReqObj, string.Format("{0}/{1}{2}", ReqObj.m_nCommand, ReqObj.m_nSubCommand, Describe(ReqObj.m_lstData)));
            return m_nResult;
        }

        public override int OnResponse(RequestObj ResObj)
        {
            Keep("RESPONSE", ResObj, string.Format("{0}/{1} result {2}{3}", ResObj.m_nCommand, ResObj.m_nSubCommand, ResObj.m_nResCode, Describe(ResObj.m_lstData)));
            return 0;
        }

        public override int OnEvent(EventObj EvtObj)
        {
            Keep("EVENT", EvtObj, string.Format("{0}/{1} {2}", EvtObj.m_nCommand, EvtObj.m_nSubCommand, EvtObj.m_Uuid));
            return 0;
        }
    }

    public static class Program
    {
        public static int Main()
        {
            ControllerMan controller = new ControllerMan();
            SmClientMan smClientMan = new SmClientMan(new MGDataCenter());
            controller.Join(smClientMan);
            // The service is started before the console loop begins reading commands.
            controller.Send(REQ_TYPE.SERVICE_START, SUB_REQ_TYPE.NONE);

            Console.WriteLine("SmClientMan started. Enter: stop; 'event': a motion event on the first camera; 'ddns <id>': DDNS register.");
            string strLine;
            // The loop ends on an empty line, or at end of input when ReadLine returns null.
            while (!string.IsNullOrEmpty(strLine = Console.ReadLine()))
            {
                if (strLine == "event")
                {
                    // Picks the first BaseChannel found in the data of the requests received so
                    // far. If none has arrived, both uuids in the event fall back to Guid.Empty.
                    BaseChannel camera = controller.Received<RequestObj>().SelectMany(r => r.m_lstData).OfType<BaseChannel>().FirstOrDefault();
                    EventObj EvtObj = new EventObj(EVENT_TYPE.MOTION, SUB_EVENT_TYPE.START);
                    EvtObj.m_Uuid = camera == null ? Guid.Empty : camera.Uuid;
                    // The occurrence time is given in Unix seconds (UTC), and the component is the
                    // camera's ParentUuid.
                    EvtObj.m_lstData.Add(new EventInfo { m_nSourceType = (uint)CHANNEL_TYPE.CAM, m_ComponentUuid = camera == null ? Guid.Empty : camera.ParentUuid, m_nOccurrenceTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                    controller.RaiseEvent(EvtObj);
                }
                else if (strLine.StartsWith("ddns "))
                {
                    // For the input "ddns abc ", Substring(5) gives "abc " and Trim gives "abc".
                    DdnsRegister ddns = new DdnsRegister { m_nActivate = 1, m_strDdnsID = strLine.Substring(5).Trim() };
                    controller.Send(REQ_TYPE.DDNS_REGISTER, SUB_REQ_TYPE.NONE, ddns);
                    // Prints the status field of the same object that was passed to Send, so any
                    // value written into it while handling the request appears here.
                    Console.WriteLine("[CONTROLLER] DDNS status {0}", ddns.m_nStatus);
                }
            }

            // The service is stopped before SmClientMan is disposed.
            controller.Send(REQ_TYPE.SERVICE_STOP, SUB_REQ_TYPE.NONE);
            smClientMan.Dispose();
            return 0;
        }
    }
}
