/*
 * Public message with uuid, parent and request ids, two numeric codes, and lstUuid, which nothing
 * here creates, so it starts null.
 */
using System;
using System.Collections.Generic;

namespace DllSmClientMan {
	public class MqDBUpdateMessage {
		public List<String> lstUuid;
    public String uuid;
    public String parentUuid;
    public ulong object_type;
    public ulong operation;
    public String requestUuid;
  }
}
