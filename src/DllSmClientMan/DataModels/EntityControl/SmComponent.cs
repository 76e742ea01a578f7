/*
 * Field-only classes for a component, its channels and their entities, sharing network, address,
 * port, extra password and time zone parts, plus a user right that carries authentication strings.
 * Constructors create nested objects and lists up front, so code can reach networkInfo's inner
 * lists or a channel's entities on a fresh object without null checks. Classes without
 * constructors leave strings null and numbers zero until they are filled.
 */
namespace DllSmClientMan
{
  class SmComponent
  {
    public ulong capability;
    public string description;
    public bool disable;
    public bool extension;
    public string guid;
    public string name;
    public string name2;
    public SmNetworkInformation networkInfo;
    public string oid;
    public ulong ordering;
    public string peerAddress;
    public ulong recorderType;
    public string subType;
    public SmTimeZone timeZone;
    public bool transcoderLicense;
    public bool transcoderEnable;
    public ulong transcoderMaxCpuUsage;
    public ulong transcoderMaxMemoryUsage;
    public ulong type;
    public string userAuthorityKey;
    public bool configurable;
    public ulong createTime;

    /// <summary>
    /// Only the object-typed members are built here, so guid, oid and the other strings stay null.
    /// Setting createTime to 0 repeats the default a ulong field already has.
    /// </summary>
    public SmComponent()
    {
      networkInfo = new SmNetworkInformation();
      timeZone = new SmTimeZone();
      createTime = 0;
    }
  };

  class SmChannel {
    public double angle;
    public bool audioOn;
    public ulong capability;
    public bool covert;
    public string description;
    public bool disable;
    public System.Collections.Generic.List<SmChannelEntity> entities;
    public SmProfile profile;
    public bool extension;
    public string guid;
    public ulong installType;
    public string name;
    public string name2;
    public string oid;
    public ulong ordering;
    public string peerAddress;
    public ulong subType;
    public ulong type;
    public bool videoOn;
    public ulong ptzCap;
    public string shortCut;
    public ulong lensType;
    public ulong mediaProtocol;
    public ulong relayType;
    public ulong createTime;
    public SmNetworkInformation networkInfo;

    /// <summary>
    /// Creates entities, profile and networkInfo so each can be reached on a new channel. SmProfile
    /// has no constructor, so its five ulong fields start at 0.
    /// </summary>
    public SmChannel()
    {
      entities = new System.Collections.Generic.List<SmChannelEntity>();
      profile = new SmProfile();
      createTime = 0;
      networkInfo = new SmNetworkInformation();
    }
  };

  class SmChannelEntity
  {
    public ulong audioCodecCap;
    public ulong bitsPerSample;
    public ulong capability;
    public ulong channel;
    public ulong codec;
    public ulong frameSize;
    public string guid;
    public ulong playCap;
    public ulong sampleRate;
    public ulong slowSpeedCap;
    public ulong speedCap;
    public ulong streamType;
    public string oid;
    public ulong type;
    public string version;
    public ulong videoCodecCap;
  };

  class SmProfile
  {
    public ulong high;
    public ulong medium;
    public ulong low;
    public ulong record;
    public ulong recordEvent;
  };

  class SmNetworkInformation
  {
    public SmAddressList addressList;
    public ulong addressType;
    public string ddnsID;
    public string ddnsPassword;
    public ulong devProtocolType;
    public string id;
    public string macAddress;
    public ulong medProtocolType;
    public string modelName;
    public string modelType;
    public string password;
    public SmPortList portList;
    public ulong priority;
    public bool useDdns;
    public bool useSSL;
    public string vendorName;
    public string version;
    public SmAdditionalPasswordList additionalPasswordList;

    /// <summary>
    /// All three nested holders are created here, so any component or channel that builds this
    /// object gets address, port and extra password holders whose strings are null and ports 0
    /// until set.
    /// </summary>
    public SmNetworkInformation()
    {
      addressList = new SmAddressList();
      portList = new SmPortList();
      additionalPasswordList = new SmAdditionalPasswordList();
    }
  };

  class SmAdditionalPasswordList
  {
    public string password1;
    public string password2;
    public string password3;
  };

  class SmAddressList
  {
    public string tcp;
    public string wan;
    public string https;
    public string http;
    public string rtsp;
  };

  class SmPortList
  {
    public ulong tcpPort;
    public ulong wanPort;
    public ulong httpsPort;
    public ulong httpPort;
    public ulong rtspPort;
  };

  class SmTimeZone
  {
    /// <summary>
    /// bias and gmt are signed, unlike most numbers in this file, so they can hold negative values.
    /// </summary>
    public long bias;
    public bool useDst;
    public string startDst;
    public string endDst;
    public long gmt;
  };

  class SmUserRight {
    public SmRtspAuthentication Authentication;
    public int Device;
    public string User;

    /// <summary>
    /// Creates Authentication so its five string fields can be set at once. Device is an int and
    /// starts at 0.
    /// </summary>
    public SmUserRight() {
      Authentication = new SmRtspAuthentication();
    }
  }

  class SmRtspAuthentication {
    public string Command;
    public string Nonce;
    public string Realm;
    public string Response;
    public string Uri;
  }
}
