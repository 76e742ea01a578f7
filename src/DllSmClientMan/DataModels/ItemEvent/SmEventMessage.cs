/*
 * Event records that can nest: each SmEventMessage carries key-value parameters and further
 * SmEventMessage objects in @event, both created empty. SmEventMetaInfo and SmParameter are plain
 * string pairs.
 */
using System.Collections.Generic;

namespace DllSmClientMan
{
  class SmEventMessage
  {
		public string Classification;
    public ulong ConfirmTime;
    public ulong DetectionTime;
    public string GroupID;
    public string ID;
    public ulong OccurrenceTime;
    public ulong Operation;
    public List<SmParameter> Parameter;
    public string ParentSystemUuid;
    public string ResultDescription;
    public string ResultKeyword;
    public string SessionID;
    public string SourceID;
    public string SourceParentID;
    public ulong SourceType;
    public ulong Status;
    public ulong SubType;
    public string SystemUuid;
    public ulong Type;
    public string TypeID;
    public string UserID;
    public string UserUID;
		/// <summary>
		/// The @ prefix lets the C# keyword event serve as the field name.
		/// </summary>
		public List<SmEventMessage> @event;
    public SmEventMessage()
    {
			Parameter = new List<SmParameter>();
      @event = new List<SmEventMessage>();
    }
  }

	class SmEventMetaInfo
	{
		public string ElementID;
		public string Message;
	}

  class SmParameter
  {
    public string Key;
    public string Value;
  }
}
