/*
 * Status results: a list plus a TotalCount that is not derived from Status.Count. Each status has
 * ID, PID, a signed TYPE and a string dictionary of extra properties, created empty.
 */
using System;
using System.Collections.Generic;

namespace DllSmClientMan {
  class SmStatuses
  {
    public List<SmStatus> Status;

    public ulong TotalCount;

    public SmStatuses()
    {
      Status = new List<SmStatus>();
    }
  }

  class SmStatus
  {
    public Dictionary<String, String> AdditionalProperties;

    public String ID;
    public String PID;
    public Int64 TYPE;

    public SmStatus()
    {
      AdditionalProperties = new Dictionary<string, string>();
    }
  }
}
