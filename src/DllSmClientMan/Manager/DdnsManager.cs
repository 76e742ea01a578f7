/*
 * Keeps a host name registered with a dynamic DNS server by means of a one-shot timer that rearms
 * itself. StartService arms the timer. On each tick, if the service is running and m_nUseDDNS is
 * nonzero, RegisterURL is called. RegisterURL sends DIRREGISTER requests until one succeeds and
 * DIRALIVE requests after that, and m_bConnectedIPolis switches between the two modes. Each
 * exchange opens one TCP connection, bound to a chosen local NIC when one is set, and holds a lock
 * shared by all instances. Results are reported back to SmClientMan as status codes or WAN address
 * changes. The other Register methods speak other providers' HTTP update protocols and return the
 * same numeric codes.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using CommonLib;

namespace DllSmClientMan
{
    class DdnsManager : IDisposable
    {
        /// <summary>
        /// Stores the caller's DDNSInfo object as it is, without copying it, so later edits to that
        /// object also change this manager's settings. IPAddress.Parse throws on a malformed NIC
        /// address.
        /// </summary>
        public DdnsManager(SmClientMan smClientMan, DDNSInfo Info, string strNicAddress)
        {
            m_SmClientMan = smClientMan;
            m_DDNSInfo = Info;
            if (strNicAddress != null)
            {
                // Port 0 lets the system pick the local port; only the source interface is fixed.
                m_LocalEP = new IPEndPoint(IPAddress.Parse(strNicAddress), 0);
            }
        }
        
        private void Destroy()
        {
            this.StopService();
        }

        /// <summary>
        /// The new DDNSInfo has m_nUseDDNS set to 0. Timer ticks therefore do nothing until
        /// SetDDNSInfo or SetDdnsInfo turns DDNS on.
        /// </summary>
        public DdnsManager(SmClientMan smClientMan)
        {
            m_SmClientMan = smClientMan;
            m_DDNSInfo = new DDNSInfo();
            m_DDNSInfo.m_nUpdateDuration = 5;
        }

        /// <summary>
        /// Encodes the text as UTF-8 and then as Base64; for example "abc" becomes "YWJj".
        /// </summary>
        static public string Base64Encode(string str)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// Reverses Base64Encode. Convert.FromBase64String throws FormatException on input that is
        /// not valid Base64, and the decoded bytes are read as UTF-8.
        /// </summary>
        static public string Base64Decode(string str)
        {
            Decoder utf8Decoder = new UTF8Encoding().GetDecoder();
            byte[] todecode_byte = Convert.FromBase64String(str);
            int charCount = utf8Decoder.GetCharCount(todecode_byte, 0, todecode_byte.Length);
            char[] decoded_char = new char[charCount];
            utf8Decoder.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);

            return new string(decoded_char);
        }

        /// <summary>
        /// Stopping first means a second call never leaves two timers running. The timer first
        /// fires after 1000 ms, and its period of 0 makes it one-shot; OnTimerRegisterDDNS rearms
        /// it. m_strWANAddress is cleared so that the first successful keep-alive reports the WAN
        /// address again.
        /// </summary>
        public int StartService()
        {
            StopService();

            m_isStart           = true;
            m_strWANAddress     = "";
            m_Timer             = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimerRegisterDDNS), this, 1000, 0);
            LogLib.LogManager.OutputDebugString(1, this, "DdnsManager::StartService ");

            return 0;
        }

        public int StopService()
        {
            // The flag is cleared before the timer is torn down, so a callback that is already
            // running sees it and does not rearm the timer.
            m_isStart = false;
            if (m_Timer != null)
            {
                System.Threading.AutoResetEvent WaitEvent;

                m_Timer.Change(0, 0);

                WaitEvent = new System.Threading.AutoResetEvent(false);
                // Dispose(WaitHandle) signals the event once all queued callbacks have finished.
                // The wait is capped at 5 seconds so that a stuck network call cannot block
                // shutdown forever.
                m_Timer.Dispose(WaitEvent);
                WaitEvent.WaitOne(5000, false);
                WaitEvent.Close();
                m_Timer = null;
            }

            return 0;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are caught and traced so that the finally block
        /// still rearms the timer. The next tick always comes 3 minutes (180,000 ms) later,
        /// whatever interval SetDDNSInfo set for the tick before.
        /// </summary>
        public void OnTimerRegisterDDNS(object state)
        {
            int nTimerPeriod = 3 * 60 * 1000;
            try
            {
                if (m_isStart == true)
                {
                    if (m_DDNSInfo.m_nUseDDNS != 0)
                        RegisterURL();
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[EXCEPTION] DdnsManager::OnTimerRegisterDDNS : " + ex.Message);
            }
            finally
            {
                if (m_isStart == true)
                {
                    // The timer is rearmed only while running, which is how StopService breaks the
                    // chain of one-shot ticks.
                    if (m_Timer != null) m_Timer.Change(nTimerPeriod, 0);
                }
            }
        }

        /// <summary>
        /// Copies the settings field by field into the existing object. Because of that, an Info
        /// object handed to the constructor and shared with the caller receives these values too. A
        /// null Info, or a null string field in it, throws. m_strMACAddress is not copied and keeps
        /// its current value.
        /// </summary>
        public int SetDDNSInfo(DDNSInfo Info, string strNicAddress)
        {
            if (m_DDNSInfo == null)
                m_DDNSInfo = new DDNSInfo();

            m_DDNSInfo.m_nUseDDNS       = Info.m_nUseDDNS;
            m_DDNSInfo.m_nUpdateDuration = Info.m_nUpdateDuration;
            m_DDNSInfo.m_strHostName    = string.Copy(Info.m_strHostName);
            m_DDNSInfo.m_strID          = string.Copy(Info.m_strID);
            m_DDNSInfo.m_strPassword    = string.Copy(Info.m_strPassword);
            m_DDNSInfo.m_nControlPort   = Info.m_nControlPort;
            m_DDNSInfo.m_nHTTPPort      = Info.m_nHTTPPort;

            if (strNicAddress != null)
            {
                m_LocalEP = new IPEndPoint(IPAddress.Parse(strNicAddress), 0);
            }
            else
            {
                // A null NIC address removes any earlier binding, and later connections use the
                // system's default interface.
                m_LocalEP = null;
            }

            if (m_isStart == true && m_DDNSInfo.m_nUseDDNS != 0)
            {
                // Pulls the next tick to the configured interval; for example, 5 minutes gives 5 ×
                // 60 × 1000 = 300,000 ms. An interval of 0 makes the timer fire immediately.
                if (m_Timer != null) m_Timer.Change(m_DDNSInfo.m_nUpdateDuration * 60 * 1000, 0);
            }
            else
            {
                LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::SetDDNSInfo m_isStart[{0}] m_nUseDDNS[{1}]", m_isStart, m_DDNSInfo.m_nUseDDNS));
            }

            return 0;
        }

        /// <summary>
        /// Chooses between the two request types by connection state. A full DIRREGISTER is sent
        /// until one succeeds; after that a lighter DIRALIVE is sent. A failed keep-alive clears
        /// m_bConnectedIPolis, so the next tick registers again.
        /// </summary>
        public int RegisterURL()
        {
            if (m_DDNSInfo == null)
            {
                return -1;
            }

            if (m_bConnectedIPolis == true)
            {
                return ALiveURLIPolisDDNS();
            }
            else
            {
                return RegisterURLIPolisDDNS();
            }
        }

        public bool     GetConnectedIPolis()
        {
            return m_bConnectedIPolis;
        }

        public void     SetConnectedIPolis(bool b)
        {
            m_bConnectedIPolis = b;
        }

        /// <summary>
        /// Returns the live object, not a copy, so any changes the caller makes apply directly to
        /// this manager.
        /// </summary>
        public DDNSInfo GetDdnsInfo()
        {
            return m_DDNSInfo;
        }

        /// <summary>
        /// Stores a copy, unlike the constructor, so the caller's later edits do not reach this
        /// manager.
        /// </summary>
        public void     SetDdnsInfo(DDNSInfo info)
        {
            m_DDNSInfo = info.Copy();
        }

        /// <summary>
        /// Returns 0 when the server answers 200 OK, and 0 as well if the send or the receive
        /// returned 0 bytes; in that case m_bConnectedIPolis is left unchanged. Returns 4116 for an
        /// unknown ID, 65535 for any other reply, and SERVER_CONN_ERROR when an exception is
        /// thrown.
        /// </summary>
        public int RegisterURLIPolisDDNS()
        {
            Socket socket = null;
            int nRet = 0;
            byte[] bBuffer = new byte[256];
            IntPtr pszString;
            string strData;

            // The address is cached in m_strLocalIP so that ALiveURLIPolisDDNS can reuse it
            // without resolving it again.
            m_strLocalIP = GetCurrentIpAddress();

            object[] obj = new object[7];
            obj[0] = m_DDNSInfo.m_strHostName;
            obj[1] = m_DDNSInfo.m_strPassword;
            obj[2] = m_strLocalIP;
            obj[3] = m_DDNSInfo.m_strMACAddress;
            obj[4] = m_DDNSInfo.m_nHTTPPort;
            obj[5] = m_DDNSInfo.m_nControlPort;
            // Both the SERIAL and MAC lines take m_strMACAddress; obj[3] and obj[6] hold the same
            // value.
            obj[6] = m_DDNSInfo.m_strMACAddress;
            // The request is a header-style text block. Each field is on its own CRLF-terminated
            // line, and trailing blank lines end the block.
            strData = string.Format("DIRREGISTER BMSP/0.3 \r\nID:{0}\r\nPASSWORD:{1}\r\nIP:{2}\r\nSERIAL:{3}\r\nPUBLICOPEN:YES\r\nNETTYPE:NET\r\nHTTP_PORT:{4}\r\nSTREAM_PORT:{5}\r\nPLATFORM:SSM-MediaGateway\r\nMAC:{6}\r\nDEVNAME:SSM-MediaGateway\r\n\r\n\r\n", obj);
            // The password line is masked before logging. The replace matches the exact
            // "PASSWORD:<value>\r\n" line that the format above produced.
            LogLib.LogManager.OutputDebugString(1, this, strData.Replace("PASSWORD:" + m_DDNSInfo.m_strPassword + "\r\n", "PASSWORD:****\r\n"));

            try
            {
                // This static lock is shared by every instance and every Register method, so only
                // one DDNS exchange runs at a time in the process.
                System.Threading.Monitor.Enter(DdnsManager.m_objLock);
                pszString = Marshal.StringToHGlobalAnsi(strData);
                // The buffer grows beyond 256 bytes when the ANSI-encoded request is longer, so
                // Marshal.Copy cannot overrun it. The same enlarged buffer then receives the
                // reply.
                bBuffer = new byte[Math.Max(bBuffer.Length, Encoding.Default.GetByteCount(strData))];
                Marshal.Copy(pszString, bBuffer, 0, Encoding.Default.GetByteCount(strData));
                Marshal.FreeHGlobal(pszString);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (this.m_LocalEP != null)
                    socket.Bind(this.m_LocalEP);
                socket.Connect(CommonLib.DEF_VALUE.DDNS_URL, 7016);
                if (socket.Send(bBuffer, Encoding.Default.GetByteCount(strData), SocketFlags.None) > 0)
                {
                    // The reply is read in a single Receive of at most one buffer's length. The
                    // status check below expects the status text to arrive in that first read.
                    if (socket.Receive(bBuffer, bBuffer.Length, SocketFlags.None) > 0)
                    {
                        strData = Encoding.Default.GetString(bBuffer);
                        if (strData.Contains("BMSP/0.3 200 OK"))
                        {
                            nRet = 0;
                            m_bConnectedIPolis = true;
                            // Only a successful registration switches the manager into keep-alive
                            // mode and reports status 200 with the host name.
                            m_SmClientMan.UpdateDdnsStatus(200, m_DDNSInfo.m_strHostName);
                        }
                        else if (strData.Contains("BMSP/0.3 400 No ID Exist"))
                        {
                            nRet = 4116;
                            m_bConnectedIPolis = false;
                        }
                        else
                        {
                            nRet = 65535;
                            m_bConnectedIPolis = false;
                        }
                        LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterIPolisDDNS [{0}] ", nRet));
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogLib.LogManager.OutputDebugString(1, this, "[EXCEPTION] DdnsManager::RegisterIPolisDDNS " + ex.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
            finally
            {
                if (socket != null)
                    socket.Close();

                // Runs even when an exception is returned early, so the lock is always released
                // and the socket closed.
                System.Threading.Monitor.Exit(DdnsManager.m_objLock);
            }
            return nRet;
        }

        /// <summary>
        /// Sends the ANSI host name in a fixed 48-byte record whose unused bytes are zero, and
        /// expects a 4-byte reply. Returns 1024 if fewer than 48 bytes were sent and 1025 if the
        /// reply was not exactly 4 bytes. A host name longer than 48 bytes makes Marshal.Copy
        /// throw, which yields SERVER_CONN_ERROR.
        /// </summary>
        protected int RegisterURLSamsungDDNS()
        {
            Socket socket = null;
            int nLength;
            int nRet;
            byte[] bBuffer = new byte[48];
            nRet = 0;

            IntPtr pszString;

            try
            {
                System.Threading.Monitor.Enter(DdnsManager.m_objLock);
                pszString = Marshal.StringToHGlobalAnsi(m_DDNSInfo.m_strHostName);
                Marshal.Copy(pszString, bBuffer, 0, Encoding.Default.GetByteCount(m_DDNSInfo.m_strHostName));
                Marshal.FreeHGlobal(pszString);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (this.m_LocalEP != null)
                    socket.Bind(this.m_LocalEP);
                socket.Connect("websamsung.net", 20003);

                nLength = socket.Send(bBuffer);
                if (nLength == 48)
                {
                    nLength = socket.Receive(bBuffer, 4, SocketFlags.None);
                    if (nLength != 4)
                    {
                        nRet = 1025;
                        LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterSamsungDDNS [{0}] ", nRet));
                    }
                }
                else
                {
                    nRet = 1024;
                    LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterSamsungDDNS [{0}] ", nRet));
                }
            }
            catch (System.Exception ex)
            {
                LogLib.LogManager.OutputDebugString(1, this, "[EXCEPTION] DdnsManager::RegisterSamsungDDNS " + ex.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
            finally
            {
                if (socket != null)
                    socket.Close();

                System.Threading.Monitor.Exit(DdnsManager.m_objLock);
            }

            return nRet;
        }

        /// <summary>
        /// Sends one HTTP/1.1 GET with Basic authentication, built from "ID:password" encoded as
        /// UTF-8 and then Base64. For example, ID "a" with password "b" gives "a:b", which encodes
        /// to "YTpi". The request must fit the 1024-byte buffer; a longer one makes Marshal.Copy
        /// throw, which yields SERVER_CONN_ERROR.
        /// </summary>
        protected int RegisterURLDynDnsDDNS()
        {
            string strMessage;
            Socket socket = null;
            int nRet = 0;
            byte[] bBuffer = new byte[1024];
            int nLength = 0;
            IntPtr pszString;
            DDNSInfo ddnsInfo = m_DDNSInfo;

            string strCredentials = string.Format("{0}:{1}", ddnsInfo.m_strID, ddnsInfo.m_strPassword);
            string strAuthorization = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strCredentials));

            strMessage = string.Format("GET /nic/update?system=dyndns&hostname={0}&wildcard=NOCHG&mx=NOCHG&backmx=NOCHG&offline=NO HTTP/1.1\r\nHost: {1}\r\nAuthorization: Basic {2}\r\nUser-Agent: myclient/1.0 user@mail.example\r\nConnection: close\r\nPragma: no-cache\r\n\r\n", m_DDNSInfo.m_strHostName, "members.dyndns.org", strAuthorization);

            try
            {
                System.Threading.Monitor.Enter(DdnsManager.m_objLock);
                pszString = Marshal.StringToHGlobalAnsi(strMessage);
                Marshal.Copy(pszString, bBuffer, 0, Encoding.Default.GetByteCount(strMessage));
                Marshal.FreeHGlobal(pszString);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (this.m_LocalEP != null)
                    socket.Bind(this.m_LocalEP);
                socket.Connect("members.dyndns.org", 80);
                nLength = socket.Send(bBuffer, Encoding.Default.GetByteCount(strMessage), SocketFlags.None);
                if (nLength > 0)
                {
                    nLength = socket.Receive(bBuffer, bBuffer.Length, SocketFlags.None);
                    if (nLength > 0)
                    {
                        strMessage = Encoding.Default.GetString(bBuffer);
                        // Only the first 15 characters are compared, which is exactly the length
                        // of "HTTP/1.1 200 OK". Any other status line gives 516.
                        if (string.Compare(strMessage, 0, "HTTP/1.1 200 OK", 0, 15) != 0 && string.Compare(strMessage, 0, "HTTP/1.0 200 OK", 0, 15) != 0)
                        {
                            nRet = 516;
                            LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLDynDnsDDNS [{0}_1] ", nRet));
                        }
                        else if (strMessage.Contains("401 Authorization Required"))
                        {
                            nRet = 516;
                            LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLDynDnsDDNS [{0}_2] ", nRet));
                        }
                        else
                        {
                            // Checks for reply keywords in order, and the first match wins: good
                            // or nochg gives 0, badauth gives 516, abuse gives 517, and anything
                            // else gives 65535. Each keyword must follow a newline, so it matches
                            // only at the start of a line.
                            nRet = strMessage.Contains("\ngood") ? 0 : (strMessage.Contains("\nnochg") ? 0 : (strMessage.Contains("\nbadauth") ? 516 : (strMessage.Contains("\nabuse") ? 517 : 65535)));
                            LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLDynDnsDDNS [{0}_3] ", nRet));
                        }
                    }
                    else
                    {
                        nRet = 1025;
                        LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLDynDnsDDNS [{0}] ", nRet));
                    }
                }
                else
                {
                    nRet = 1024;
                    LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLDynDnsDDNS [{0}] ", nRet));
                }
            }
            catch (System.Exception ex)
            {
                LogLib.LogManager.OutputDebugString(1, this, "[EXCEPTION] DdnsManager::RegisterDynDnsDDNS " + ex.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                }

                System.Threading.Monitor.Exit(DdnsManager.m_objLock);
            }
            return nRet;
        }

        /// <summary>
        /// The ID, password and host name go into the query string unencoded; a value containing
        /// '&amp;' or a space changes the request line. The buffer-size rule is the same as in
        /// RegisterURLDynDnsDDNS.
        /// </summary>
        protected int RegisterURLNoIpDDNS()
        {
            string strMessage;
            Socket socket = null;
            int nRet = 0;
            byte[] bBuffer = new byte[1024];
            IntPtr pszString;

            strMessage = string.Format("GET /update.php?username={0}&pass={1}&host={2} HTTP/1.1\r\nHost: {3}\r\nUser-Agent: myclient/1.0 user@mail.example\r\nConnection: close\r\nPragma: no-cache\r\n\r\n", m_DDNSInfo.m_strID, m_DDNSInfo.m_strPassword, m_DDNSInfo.m_strHostName, "dynupdate.no-ip.com");
            try
            {
                System.Threading.Monitor.Enter(DdnsManager.m_objLock);
                pszString = Marshal.StringToHGlobalAnsi(strMessage);
                Marshal.Copy(pszString, bBuffer, 0, Encoding.Default.GetByteCount(strMessage));
                Marshal.FreeHGlobal(pszString);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (this.m_LocalEP != null)
                    socket.Bind(this.m_LocalEP);
                socket.Connect("dynupdate.no-ip.com", 80);
                if (socket.Send(bBuffer, Encoding.Default.GetByteCount(strMessage), SocketFlags.None) > 0)
                {
                    if (socket.Receive(bBuffer, bBuffer.Length, SocketFlags.None) > 0)
                    {
                        strMessage = Encoding.Default.GetString(bBuffer);
                        if (string.Compare(strMessage, 0, "HTTP/1.1 200 OK", 0, 15) != 0 && string.Compare(strMessage, 0, "HTTP/1.0 200 OK", 0, 15) != 0)
                        {
                            nRet = 516;
                            LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLNoIpDDNS [{0}_1] ", nRet));
                        }
                        else if (strMessage.Contains("401 Authorization Required"))
                        {
                            nRet = 516;
                            LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLNoIpDDNS [{0}_2] ", nRet));
                        }
                        else
                        {
                            // Maps the status value in the reply: 0 or 1 gives 0, 2 to 4 give 516,
                            // 6 gives 517, and anything else, including 5 or no status at all,
                            // gives 65535. Tests run in that order and use Contains, so the first
                            // matching substring decides.
                            nRet = strMessage.Contains("status=0") ? 0 : (strMessage.Contains("status=1") ? 0 : (strMessage.Contains("status=2") ? 516 : (strMessage.Contains("status=3") ? 516 : (strMessage.Contains("status=4") ? 516 : (strMessage.Contains("status=6") ? 517 : 65535)))));
                            LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLNoIpDDNS [{0}_3] ", nRet));
                        }
                    }
                    else
                    {
                        nRet = 1025;
                        LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLNoIpDDNS [{0}] ", nRet));
                    }
                }
                else
                {
                    nRet = 1024;
                    LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLNoIpDDNS [{0}] ", nRet));
                }
            }
            catch (System.Exception ex)
            {
                LogLib.LogManager.OutputDebugString(1, this, "[EXCEPTION] DdnsManager::RegisterNoIpDDNS " + ex.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
            finally
            {
                if (socket != null)
                    socket.Close();

                System.Threading.Monitor.Exit(DdnsManager.m_objLock);
            }
            return nRet;
        }

        /// <summary>
        /// Uses the same Basic-auth header as RegisterURLDynDnsDDNS, but success is judged only by
        /// the status line.
        /// </summary>
        protected int RegisterURLChangeIpDDNS()
        {
            string strMessage;
            Socket socket = null;
            int nRet = 0;
            byte[] bBuffer = new byte[1024];
            IntPtr pszString;
            DDNSInfo ddnsInfo = m_DDNSInfo;

            string strCredentials = string.Format("{0}:{1}", ddnsInfo.m_strID, ddnsInfo.m_strPassword);
            string strAuthorization = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strCredentials));

            strMessage = string.Format("GET https://changeip.com/nic/update?hostname={0}&backupMX=  HTTP/1.1\r\nHost: {1}\r\nAuthorization: Basic {2}\r\nUser-Agent: myclient/1.0 user@mail.example\r\nConnection: close\r\nPragma: no-cache\r\n\r\n", m_DDNSInfo.m_strHostName, "www.changeip.com", strAuthorization);
            try
            {
                System.Threading.Monitor.Enter(DdnsManager.m_objLock);
                pszString = Marshal.StringToHGlobalAnsi(strMessage);
                Marshal.Copy(pszString, bBuffer, 0, Encoding.Default.GetByteCount(strMessage));
                Marshal.FreeHGlobal(pszString);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (this.m_LocalEP != null)
                    socket.Bind(this.m_LocalEP);
                socket.Connect("www.changeip.com", 80);
                if (socket.Send(bBuffer, Encoding.Default.GetByteCount(strMessage), SocketFlags.None) > 0)
                {
                    if (socket.Receive(bBuffer, bBuffer.Length, SocketFlags.None) > 0)
                    {
                        strMessage = Encoding.Default.GetString(bBuffer);
                        // 30 characters is the length of "HTTP/1.1 200 Successful Update"; any
                        // other status line counts as failure.
                        if (string.Compare(strMessage, 0, "HTTP/1.1 200 Successful Update", 0, 30) != 0 && string.Compare(strMessage, 0, "HTTP/1.0 200 Successful Update", 0, 30) != 0)
                        {
                            // Within a failed reply, only a 401 Access Denied line is told apart,
                            // as 516; every other failure gives 65535.
                            if (strMessage.Contains("HTTP/1.1 401 Access Denied"))
                            {
                                nRet = 516;
                                LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLChangeIpDDNS [{0}] ", nRet));
                            }
                            else
                            {
                                nRet = 65535;
                                LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLChangeIpDDNS [{0}] ", nRet));
                            }
                        }
                        else
                        {
                            nRet = 0;
                        }
                    }
                    else
                    {
                        nRet = 1025;
                        LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLChangeIpDDNS [{0}] ", nRet));
                    }
                }
                else
                {
                    nRet = 1024;
                    LogLib.LogManager.OutputDebugString(1, this, string.Format("DdnsManager::RegisterURLChangeIpDDNS [{0}] ", nRet));
                }
            }
            catch (System.Exception ex)
            {
                LogLib.LogManager.OutputDebugString(1, this, "[EXCEPTION] DdnsManager::RegisterChangeIpDDNS " + ex.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
            finally
            {
                if (socket != null)
                    socket.Close();

                System.Threading.Monitor.Exit(DdnsManager.m_objLock);
            }
            return nRet;
        }

        /// <summary>
        /// Runs while m_bConnectedIPolis is true. A reply other than 200 OK clears the flag and
        /// reports status 400, so the next tick sends a full registration again. On 200 OK it looks
        /// up the address the server has recorded for the host name and reports it to SmClientMan
        /// only when it differs from the last one reported.
        /// </summary>
        protected int ALiveURLIPolisDDNS()
        {
            Socket socket = null;
            int nRet = 0;
            byte[] bBuffer = new byte[256];
            IPolisInfo addr = null;
            string strMessage;

            IntPtr pszString;

            // Normally set by the last RegisterURLIPolisDDNS. The address is resolved here only if
            // no registration has run yet.
            if (m_strLocalIP == null)
            {
                m_strLocalIP = GetCurrentIpAddress();
            }

            DDNSInfo ddnsInfo = m_DDNSInfo;
            strMessage = string.Format("DIRALIVE BMSP/0.3 \r\nID:{0}\r\nIP:{1}\r\nHTTP_PORT:{2}\r\nPLATFORM:SSM-MediaGateway\r\n\r\n", ddnsInfo.m_strHostName, m_strLocalIP, ddnsInfo.m_nHTTPPort);
            LogLib.LogManager.OutputDebugString(1, this, strMessage);

            try
            {
                System.Threading.Monitor.Enter(DdnsManager.m_objLock);
                pszString = Marshal.StringToHGlobalAnsi(strMessage);
                Marshal.Copy(pszString, bBuffer, 0, Encoding.Default.GetByteCount(strMessage));
                Marshal.FreeHGlobal(pszString);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (this.m_LocalEP != null)
                    socket.Bind(this.m_LocalEP);
                socket.Connect(CommonLib.DEF_VALUE.DDNS_URL, 7016);
                // Send and Receive are joined with &&, so Receive runs only if Send sent bytes. If
                // either returns 0, nRet stays 0 and the connection state is left as it was.
                if (socket.Send(bBuffer, Encoding.Default.GetByteCount(strMessage), SocketFlags.None) > 0 && socket.Receive(bBuffer, bBuffer.Length, SocketFlags.None) > 0)
                {
                    strMessage = Encoding.Default.GetString(bBuffer);
                    if (strMessage.Contains("BMSP/0.3 200 OK"))
                    {
                        nRet = 0;
                        LogLib.LogManager.OutputDebugString(1, this, "DdnsManager::ALiveIPolisDDNS " + nRet);

                        // The lookup runs while the shared lock is still held, so it delays every
                        // other DDNS exchange until it finishes.
                        addr = IPolisDDNS.GetAddress(7016, m_DDNSInfo.m_strHostName);

                        // After StartService clears m_strWANAddress to "", the first successful
                        // keep-alive always reports the looked-up address, unless that address is
                        // itself "".
                        if (addr.Address != m_strWANAddress)
                        {
                            LogLib.LogManager.OutputDebugString(1, this, "DdnsManager::ALiveIPolisDDNS IPolisDDNSIP(" + addr.Address + ")" + " PreviousIP(" + m_strWANAddress + ")");

                            m_strWANAddress = addr.Address;
                            m_SmClientMan.UpdateWanAddress(m_strWANAddress);
                        }
                    }
                    else if (strMessage.Contains("BMSP/0.3 400"))
                    {
                        nRet = 65535;
                        m_bConnectedIPolis = false;
                        m_SmClientMan.UpdateDdnsStatus(400, m_DDNSInfo.m_strHostName);
                        LogLib.LogManager.OutputDebugString(1, this, "DdnsManager::ALiveIPolisDDNS No ID Exist " + nRet);
                    }
                    else
                    {
                        nRet = 65535;
                        m_bConnectedIPolis = false;
                        m_SmClientMan.UpdateDdnsStatus(400, m_DDNSInfo.m_strHostName);
                        LogLib.LogManager.OutputDebugString(1, this, "DdnsManager::ALiveIPolisDDNS " + nRet);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogLib.LogManager.OutputDebugString(1, this, "[EXCEPTION] DdnsManager::ALiveIPolisDDNS " + ex.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
            finally
            {
                if (socket != null)
                    socket.Close();

                System.Threading.Monitor.Exit(DdnsManager.m_objLock);
            }
            return nRet;
        }

        /// <summary>
        /// Picks the local IPv4 address to advertise, based on the MGNIC1 setting. "Any Address",
        /// or an empty value, means the first address in the system list that is not 0.0.0.0. A
        /// value containing a dot is used as an address literal. Any other value is treated as a
        /// MAC address and resolved to that adapter's address.
        /// </summary>
        protected string GetCurrentIpAddress()
        {
            
            string address;
            string value = CommonLib.SystemConfig.GetValue("MGNIC1", "Any Address");

            if (value == "Any Address" || value.Length == 0)
            {
                
                // The fallback when the system list is empty.
                address = "127.0.0.1";

                List<string> strIpAddress;
                int i;
                
                strIpAddress = CommonLib.CommUtil.GetIPAddressList();

                i = 0;
                if (strIpAddress.Count > 0)
                {
                    do
                    {
                        address = strIpAddress[i];
                        if (address != "0.0.0.0")
                        {
                            break;
                        }
                        i++;
                    }
                    while (strIpAddress.Count > i);
                }
            }
            else
            {
                if(value.Contains("."))
                {
                    address = value;
                }
                else
                {
                    address = CommonLib.CommUtil.GetIPAddressFromMac(value);
                }
            }
            
            return address;
        }
        /// <summary>
        /// Only the disposing path stops the service. No finalizer is declared here, so calling the
        /// method with false does nothing.
        /// </summary>
        protected virtual void Dispose(bool Disposing)
        {
            if (Disposing == true)
                StopService();
        }

        // IDisposable member
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected SmClientMan   m_SmClientMan;
        /// <summary>
        /// A non-null value binds every outgoing socket to this local interface before it connects.
        /// </summary>
        protected EndPoint      m_LocalEP = null;
        protected bool          m_isStart = false;
        protected System.Threading.Timer
                                m_Timer = null;
        /// <summary>
        /// True after a successful DIRREGISTER, which puts the manager in keep-alive mode. Cleared
        /// when a keep-alive is rejected.
        /// </summary>
        protected bool          m_bConnectedIPolis  = false;
        protected static string m_strSubDDNSIP;
        protected string        m_strLocalIP;
        protected DDNSInfo      m_DDNSInfo = null;
        /// <summary>
        /// The WAN address last reported to SmClientMan, used to report only changes.
        /// </summary>
        protected string        m_strWANAddress;
        /// <summary>
        /// Static, so the lock serializes DDNS traffic across all DdnsManager instances, not just
        /// within one.
        /// </summary>
        protected static object m_objLock = new object();
    }
}
