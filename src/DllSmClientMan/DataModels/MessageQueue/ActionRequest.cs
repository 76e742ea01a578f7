/*
 * Plain field-only message shapes: a request and a response, each with an id, type, description
 * and untyped param, alongside small action payloads that each carry a uid.
 */
using System;

namespace DllSmClientMan
{
    /// <summary>
    /// Only this class is public and derives from CommonLib.BaseObj; the others are internal to the
    /// assembly.
    /// </summary>
    public class ActionRequest : CommonLib.BaseObj
    {
        public string id;
        public string type;
        public string description;
        /// <summary>
        /// Typed as object, so readers must cast or convert it themselves.
        /// </summary>
        public object param;
    }

    class ActionResponse
    {
        public string id;
        public string type;
        public string description;
        public object param;
    }

    class ActionPtzCtrl
    {
        public string uid;
        public int index;
    }

    class ActionAlarmOutCtrl
    {
        public string uid;
        public int status;
    }

    class ActionBookmark
    {
        public string uid;
        public string parentUid;
        /// <summary>
        /// Kept as a string; this code fixes no time format.
        /// </summary>
        public string startTime;
        public string description;
        public Int32 trackId;
    }

    class ActionMediaCtrl
    {
        public string uid;
        public int eventType;
        public int period;
    }

    class ActionEventMediaCtrl
    {
        public string uid;
        public int eventId;
        public int recTime;
    }

    class ActionTalkInfo
    {
        public string uid;
        public int index;
    }

}
