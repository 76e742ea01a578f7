/*
 * Holds one health reading for a named item: disk size and free share, memory, processor and
 * network figures, status and type codes, and a parent link. The times are signed Int64 values.
 */
using System;

namespace DllSmClientMan {
  class HealthMonitoringData
  {
    public String Address;
    public Int64 CreateTime;
    public Int64 CurrentTime;
    public UInt64 DiskFreePercentage;
    public UInt64 DiskFreeSize;
    public UInt64 DiskTotalSize;
    public UInt64 MemoryUsage;
    public String Name;
    public String NameExt;
    public UInt64 NetworkBytesPerSec;
    public String ParentUid;
    public UInt64 ProcessorUsage;
    public UInt64 Status;
    public UInt64 SubType;
    public UInt64 Type;
    public String Uid;
  }
}
