// Stand-in for the maker's CommonLib.Control and CommonLib.Control.Sector: only what DllSmClientMan calls.
using System;
using System.Collections.Generic;
using CommonLib.Channels;

namespace CommonLib.Control
{
    public enum PTZ_COMMAND { NONE = 0, PRESET_GROUP = 1 }

    public enum PTZ_ACTION { NONE = 0, INFO = 1 }

    [Serializable]
    public class PtzCtrl : BaseUnit
    {
        public PTZ_COMMAND m_nCommand;
        public PTZ_ACTION m_nAction;

        public PtzCtrl(Guid camUuid) : base(camUuid, Guid.Empty) { }
    }

    public class PresetGroup
    {
        public string m_strID;
        public ulong m_nPatrolInterval;
        public bool m_bUsing;
        public List<uint> m_lstIndex = new List<uint>();
    }

    [Serializable]
    public class PresetGroupCtrl : BaseUnit
    {
        public List<PresetGroup> m_lstPresetGroup = new List<PresetGroup>();

        public PresetGroupCtrl(Guid camUuid) : base(camUuid, Guid.Empty) { }
    }

    [Serializable]
    public class RtspAuthority : BaseObj
    {
        public string command;
        public string nonce;
        public string realm;
        public string response;
        public string uri;
        public string username;
    }

    [Serializable]
    public class DdnsRegister : BaseObj
    {
        public int m_nActivate;
        public string m_strDdnsID;
        public uint m_nStatus;
    }

    [Serializable]
    public class License : BaseObj
    {
        public class KeyInfo
        {
            public bool bActivation;
            public string strLicenseID;
            public string strProductName;
            public string strSeverName;
        }

        public Guid Uuid;
        public List<KeyInfo> lstKeyInfo;
    }

    [Serializable]
    public class EventActionTable : BaseUnit
    {
        public EventActionTable(Guid uuid, Guid parentUuid) : base(uuid, parentUuid) { }
    }

    public class ScheduleDateInfo
    {
        public ulong m_nSubType;
        public TimeSpan m_StartTime;
        public TimeSpan m_EndTime;
    }

    [Serializable]
    public class ScheduleInfo : BaseUnit
    {
        public enum TIME_CYCLE { NONE = 0, DAILY = 1, WEEKLY = 2 }

        public TIME_CYCLE m_nTimeCycle;
        public bool m_bUseHolidaySchedule;
        public List<ScheduleDateInfo> m_lstDateInfo = new List<ScheduleDateInfo>();
        public List<ScheduleDateInfo> m_lstHolidayDateInfo = new List<ScheduleDateInfo>();

        public ScheduleInfo() : base(Guid.Empty, Guid.Empty) { }
    }
}

namespace CommonLib.Control.Sector
{
    public class MonitoringAppInfo
    {
        public int m_nCpu;
        public double m_nVirtualBytes;
        public double m_nWorkingSetPrivate;
    }

    public class MonitoringDiskInfo
    {
        public string m_strName;
        public double m_nAvgDiskSecRead;
        public double m_nAvgDiskSecWrite;
        public double m_nAvgDiskReadQueueLength;
        public double m_nAvgDiskWriteQueueLength;
        public double m_nAvgDiskBytesRead;
        public double m_nAvgDiskBytesWrite;
        public ulong m_nTotalSpace;
        public ulong m_nRsUseSpace;
        public ulong m_nOtherUseSpace;
        public ulong m_nFreeSpace;
    }

    public class MonitoringCameraInfo : BaseUnit
    {
        public long m_nChannelType;
        public uint m_nStatus;
        public uint m_nDiskStatus;
        public int m_nRecAutodelDuration;
        public int m_nRecordWidth;
        public int m_nRecordHeight;
        public int m_nRecordFramerate;
        public int m_nRecordBitrate;

        public MonitoringCameraInfo(Guid uuid, Guid parentUuid) : base(uuid, parentUuid) { }
    }

    public class MonitoringInfo : BaseUnit
    {
        public long m_nChannelType;
        public uint m_nStatus;
        public long m_nOccurenceTime;
        public int m_nCpu;
        public ulong m_nTotalMenory;
        public ulong m_nMenory;
        public ulong m_nNetworkBytesSent;
        public ulong m_nNetworkBytesReceived;
        public int m_nNetworkUsage;
        public List<MonitoringAppInfo> m_lstMonitoringAppInfo = new List<MonitoringAppInfo>();
        public List<MonitoringDiskInfo> m_lstMonitoringDiskInfo = new List<MonitoringDiskInfo>();
        public List<MonitoringCameraInfo> m_lstMonitoringCameraInfo = new List<MonitoringCameraInfo>();

        public MonitoringInfo(Guid uuid, Guid parentUuid) : base(uuid, parentUuid) { }
    }

    [Serializable]
    public class MonitoringInfoList : BaseObj
    {
        public List<MonitoringInfo> m_lstMonitoringInfo = new List<MonitoringInfo>();
    }

    public class PhysicalDiskInfo
    {
        public long m_nStatus;
        public long m_nSlotNumber;
    }

    public class VirtualDiskInfo
    {
        public string m_strName;
        public ulong m_nStatus;
        public ulong m_nTotalSpace;
        public ulong m_nUsedSpace;
        public ulong m_nFreeSpace;
        public ulong m_nUsedRatio;
    }

    [Serializable]
    public class DriveGroupInfo : BaseUnit
    {
        public string m_strAddress;
        public string m_strModelName;
        public string m_strName;
        public List<PhysicalDiskInfo> m_lstPhysicalDiskInfo = new List<PhysicalDiskInfo>();
        public List<VirtualDiskInfo> m_lstVirtualDiskInfo = new List<VirtualDiskInfo>();

        public DriveGroupInfo(Guid uuid, Guid parentUuid) : base(uuid, parentUuid) { }
    }
}
