/*
 * Two adapters connect the SM_CLIENT manager to the SM manager. ISystemInputSink passes outgoing
 * requests to the BaseMan it was built with. ISystemInput passes responses, events and media back
 * into that same BaseMan. Each method returns whatever BaseMan returns, and neither adapter keeps
 * any state beyond the manager types and the BaseMan reference.
 */
using CommonLib;
using CommonLib.IManager;
using CommonLib.IManager.Event;
using Newtonsoft.Json.Linq;

namespace DllSmClientMan
{
    internal class ISystemInputSink : IManInputSink
    {
        public ISystemInputSink(BaseMan baseMan)
        {
            m_nManType      = MAN_TYPE.SM_CLIENT;
            m_nDestManType  = MAN_TYPE.SM;
            m_BaseMan       = baseMan;
        }

        public override int Request(ref RequestObj ReqObj)
        {
            return m_BaseMan.Request(ref ReqObj);
        }
    }

    internal class ISystemInput : IManInput
    {
        public ISystemInput(BaseMan baseMan)
        {
            m_nManType      = MAN_TYPE.SM_CLIENT;
            m_nDestManType  = MAN_TYPE.SM;
            m_BaseMan       = baseMan;
        }

        public override int OnResponse(RequestObj ResObj)
        {
            return m_BaseMan.OnResponse(ResObj);
        }

        public override int OnEvent(EventObj EvtObj)
        {
            return m_BaseMan.OnEvent(EvtObj);
        }

        public override int OnMedia(MediaObj MedObj)
        {
            return m_BaseMan.OnMedia(MedObj);
        }
    }
}
