// Stand-in for the maker's CommonLib.Channels and CommonLib.Channels.Entities: only what DllSmClientMan calls.
using System;
using System.Collections.Generic;
using CommonLib.Channels.Entities;

namespace CommonLib.Channels
{
    public enum CHANNEL_TYPE { NONE = 0, MGMT_SERVER = 1, MEDIA_GATEWAY = 2, RECORDER = 3, Server = 4, CAM = 5 }

    public enum RECORDER_TYPE { NONE = 0 }

    public enum ADDRESS_TYPE { CONTROL_ADDR = 0, TCP = CONTROL_ADDR, MEDIA_AND_HTTP_ADDR = 1, HTTP = MEDIA_AND_HTTP_ADDR, RTSP_ADDR = 2, RTSP = RTSP_ADDR, WAN_ADDR = 3, WAN = WAN_ADDR, HTTPS = 4 }

    public enum CONNECT_TYPE { STATIC = 0 }

    public enum DEVICE_PROTOCOL_TYPE { NONE = 0 }

    public enum MEDIA_PROTOCOL_TYPE { NONE = 0 }

    [Flags]
    public enum ENTITY_CAPABILITY : ulong { NONE = 0 }

    [Flags]
    public enum ENTITY_STATUS : uint { NONE = 0, CONNECTED = 1, RECORDING = 2, REC_PAUSED = 4, EVENT_DETECTED = 8 }

    public class NetworkInfo
    {
        private Dictionary<ADDRESS_TYPE, string> m_dicAddress = new Dictionary<ADDRESS_TYPE, string>();
        private Dictionary<ADDRESS_TYPE, ushort> m_dicPort = new Dictionary<ADDRESS_TYPE, ushort>();

        public CONNECT_TYPE m_nConnectType;
        public DEVICE_PROTOCOL_TYPE m_nDevProtocolType;
        public MEDIA_PROTOCOL_TYPE m_nMedProtocolType;
        public string m_strDdnsID;
        public string m_strDdnsPassword;
        public string m_strID;
        public string m_strPassword;
        public string m_strMacAddress;
        public string m_strModelName;
        public string m_strModelType;
        public string m_strVendorName;
        public string m_strVersion;
        public bool m_bUseDdns;
        public bool m_bUseSSL;
        public string[] m_arrAdditionalPassword = new string[3];

        public void SetAddress(ADDRESS_TYPE nType, string strAddress)
        {
            m_dicAddress[nType] = strAddress;
        }

        public string GetAddress(ADDRESS_TYPE nType)
        {
            string strAddress;
            return m_dicAddress.TryGetValue(nType, out strAddress) ? strAddress : null;
        }

        public void SetPort(ADDRESS_TYPE nType, ushort nPort)
        {
            m_dicPort[nType] = nPort;
        }

        public ushort GetPort(ADDRESS_TYPE nType)
        {
            ushort nPort;
            return m_dicPort.TryGetValue(nType, out nPort) ? nPort : (ushort)0;
        }
    }

    // Windows' TIME_ZONE_INFORMATION; the DST start and end are written "MMWDHH" (month, week, day of week, hour).
    public class TimeZoneInfo2
    {
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// Windows' TIME_ZONE_INFORMATION also has StandardName and DaylightName, 32 wide
        /// characters each, placed before StandardDate and DaylightDate. This stub leaves both out,
        /// so its layout differs from the Windows struct.
        /// </summary>
        public struct TIME_ZONE_INFORMATION
        {
            public int Bias;
            public SYSTEMTIME StandardDate;
            public int StandardBias;
            public SYSTEMTIME DaylightDate;
            public int DaylightBias;
        }

        private TIME_ZONE_INFORMATION m_Info;

        public TimeZoneInfo2(TIME_ZONE_INFORMATION info)
        {
            m_Info = info;
        }

        public int GetBias() { return m_Info.Bias; }

        public int GetDaylightBias() { return m_Info.DaylightBias; }

        public int UseDaylightSavingTime() { return m_Info.DaylightDate.wMonth != 0 ? 1 : 0; }

        public string GetDSTStart() { return FormatDst(m_Info.DaylightDate); }

        public string GetDSTEnd() { return FormatDst(m_Info.StandardDate); }

        private static string FormatDst(SYSTEMTIME time)
        {
            return time.wMonth == 0 ? "" : string.Format("{0:D2}{1}{2}{3:D2}", time.wMonth, time.wDay, time.wDayOfWeek, time.wHour);
        }
    }

    [Serializable]
    public class BaseUnit : BaseObj
    {
        public Guid Uuid;
        public Guid ParentUuid;
        public string Name;
        public string Name2;
        public string Description;
        public bool Disable;
        public bool Extension;
        public ENTITY_CAPABILITY Capability;
        public CHANNEL_TYPE ChannelType;
        public ulong Order;
        public string PeerAddress;
        public long CreateTime;
        public NetworkInfo NetInfo = new NetworkInfo();

        public BaseUnit(Guid uuid, Guid parentUuid)
        {
            Uuid = uuid;
            ParentUuid = parentUuid;
        }
    }

    [Serializable]
    public class BaseComponent : BaseUnit
    {
        public TimeZoneInfo2 m_TimeZone;

        public BaseComponent(Guid uuid, Guid parentUuid, CHANNEL_TYPE nType) : base(uuid, parentUuid)
        {
            ChannelType = nType;
        }

        public override DATA_TYPE DataType { get { return DATA_TYPE.COMPONENT; } }
    }

    [Serializable]
    public class MediaGateway : BaseComponent
    {
        public int m_nMaxCpuUsage;
        public int m_nMaxMemoryUsage;
        public bool m_bUseTranscoder;
        public bool m_bTranscoderLicense;

        public MediaGateway(Guid uuid, Guid parentUuid) : base(uuid, parentUuid, CHANNEL_TYPE.MEDIA_GATEWAY) { }
    }

    [Serializable]
    public class Recorder : BaseComponent
    {
        public RECORDER_TYPE RecorderType;
        public bool Configurable;
        public string UserAuthorityKey;

        public Recorder(Guid uuid, Guid parentUuid, RECORDER_TYPE nType) : base(uuid, parentUuid, CHANNEL_TYPE.RECORDER)
        {
            RecorderType = nType;
        }
    }

    [Serializable]
    public class ManagementServer : BaseComponent
    {
        public int m_nEventDiscardDuration;
        public int m_nLogExpireDay;
        public bool m_bExpirePassword;

        public ManagementServer(Guid uuid, Guid parentUuid) : base(uuid, parentUuid, CHANNEL_TYPE.MGMT_SERVER) { }
    }

    [Serializable]
    public class BaseChannel : BaseUnit
    {
        public Dictionary<Guid, ENTITY_TYPE> m_lstEntity = new Dictionary<Guid, ENTITY_TYPE>();
        public Dictionary<PROFILE_TYPE, ushort> m_lstProfile = new Dictionary<PROFILE_TYPE, ushort>();

        public BaseChannel(Guid uuid, Guid parentUuid, CHANNEL_TYPE nType) : base(uuid, parentUuid)
        {
            ChannelType = nType;
        }

        public override DATA_TYPE DataType { get { return DATA_TYPE.CHANNEL; } }
    }

    public class VideoProfileInfo
    {
        public Guid m_nCamUuid;
    }

    [Serializable]
    public class CameraEx : BaseChannel
    {
        public CameraEx(Guid uuid, Guid parentUuid) : base(uuid, parentUuid, CHANNEL_TYPE.CAM) { }

        public List<VideoProfileInfo> GetAllVideoProfileInfos()
        {
            List<VideoProfileInfo> lstInfo = new List<VideoProfileInfo>();
            foreach (PROFILE_TYPE nType in m_lstProfile.Keys)
            {
                lstInfo.Add(new VideoProfileInfo { m_nCamUuid = Uuid });
            }
            return lstInfo;
        }
    }
}

namespace CommonLib.Channels.Entities
{
    public enum ENTITY_TYPE { NONE = 0, LIVE_STREAM = 1, PLAYBACK = 2, TALK = 3 }

    public enum PROFILE_TYPE { HIGH = 0, MEDIUM = 1, LOW = 2, REC = 3, RECORD = REC, REC_EVENT = 4, RECORD_EVENT = REC_EVENT }

    public enum CODEC_TYPE : ulong { NONE = 0 }

    public enum PLAYBACK_CAP : ulong { NONE = 0 }

    public enum PLAYBACK_SPEED_CAP : ulong { NONE = 0 }

    [Serializable]
    public class BaseEntity : BaseUnit
    {
        public ENTITY_TYPE Type;

        public BaseEntity(Guid uuid) : base(uuid, Guid.Empty) { }

        public override DATA_TYPE DataType { get { return DATA_TYPE.ENTITY; } }
    }

    [Serializable]
    public class LiveVideoEntity : BaseEntity
    {
        public CODEC_TYPE m_nVideoCodecCap;
        public CODEC_TYPE m_nAudioCodecCap;

        public LiveVideoEntity(Guid uuid) : base(uuid) { Type = ENTITY_TYPE.LIVE_STREAM; }
    }

    [Serializable]
    public class PlaybackVideoEntity : LiveVideoEntity
    {
        public PLAYBACK_CAP m_nPlayCap;
        public PLAYBACK_SPEED_CAP m_nSpeedCap;
        public PLAYBACK_SPEED_CAP m_nSlowSpeedCap;

        public PlaybackVideoEntity(Guid uuid) : base(uuid) { Type = ENTITY_TYPE.PLAYBACK; }
    }

    [Serializable]
    public class TalkEntity : BaseEntity
    {
        public CODEC_TYPE m_nCodec;
        public int m_nSampleRate;
        public short m_nBitsPerSample;
        public short m_nChannel;
        public int m_nFrameSize;

        public TalkEntity(Guid uuid) : base(uuid) { Type = ENTITY_TYPE.TALK; }
    }
}
