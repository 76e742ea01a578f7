/*
 * Holds one device's dynamic DNS settings: an on/off flag, host name, account ID and password,
 * update interval in minutes, MAC address, and the control and HTTP ports. The constructor fills
 * in the defaults, and Copy produces an independent duplicate.
 */
using System;

namespace DllSmClientMan
{
    [System.Serializable]
    class DDNSInfo : CommonLib.BaseObj
    {
        public DDNSInfo()
        {
            Initialize();
        }

        public void Initialize()
        {
            m_nUseDDNS              = 0;
            m_strHostName           = "";
            m_strID                 = "";
            m_strPassword           = "";
            m_nUpdateDuration       = 5;
            m_strMACAddress         = "";
            m_nControlPort          = 4510;
            m_nHTTPPort             = 4512;
        }
        
        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field is an int or an immutable string, so
        /// changing a field on the copy never affects the original.
        /// </summary>
        public DDNSInfo Copy()
        {
            return ((DDNSInfo)this.MemberwiseClone());
        }

        public int      m_nUseDDNS;
        public string   m_strHostName;
        public string   m_strID;
        public string   m_strPassword;
        public int      m_nUpdateDuration;
        public string   m_strMACAddress;
        public int      m_nControlPort;
        public int      m_nHTTPPort;
    }
}
