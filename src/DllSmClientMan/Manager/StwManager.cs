/*
 * Keeps one STOMP connection to the broker. Connect reopens the socket, does the CONNECT/CONNECTED
 * handshake, subscribes to this MG's own queue and starts a background thread that reads frames
 * until the link ends. OnMessage parses each MESSAGE body and passes it to SmClientMan as a
 * relocation or an action request, and SendMessage writes SEND frames from any thread. m_ConnLock
 * serializes Connect and Dispose, while m_SendLock guards the socket fields against concurrent
 * writes and teardown. m_nConnId works as a generation counter, so only the current connection's
 * thread dispatches messages or reports a loss, and a loss leads to one NotifyActiveMqDisconnect
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CommonLib;
using LogLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DllSmClientMan
{
    // The MG's message-queue link to the SM: a STOMP 1.2 client of the ActiveMQ broker.
    // Receives on /queue/MG.{uuid} (relocations, actions), sends to /queue/SM (action responses).
    class StwManager : IDisposable
    {
        private const string SM_QUEUE = "/queue/SM";
        private const string MG_QUEUE = "/queue/MG.";
        private const int CONNECT_TIMEOUT = 5000;
        private const int THREAD_JOIN_TIMEOUT = 5000;

        /// <summary>
        /// The only types an action's param may be turned into; any other type name leaves param as
        /// the parsed JSON object.
        /// </summary>
        private static readonly Type[] s_ActionParamTypes = { typeof(ActionPtzCtrl), typeof(ActionAlarmOutCtrl), typeof(ActionBookmark),
                                                              typeof(ActionMediaCtrl), typeof(ActionEventMediaCtrl), typeof(ActionTalkInfo) };

        private SmClientMan m_SmClientMan;
        private readonly object m_ConnLock = new object();
        private readonly object m_SendLock = new object();
        private TcpClient m_TcpClient;
        private NetworkStream m_Stream;
        private Thread m_RecvThread;
        private int m_nConnId;          // raised at each close: a receive thread of an older connection ends quietly
        /// <summary>
        /// Volatile so the receive thread sees disposal without taking a lock.
        /// </summary>
        private volatile bool m_bDisposed;

        public StwManager(SmClientMan smClientMan)
        {
            m_SmClientMan = smClientMan;
        }

        /// <summary>
        /// Returns 0 on success and SERVER_CONN_ERROR otherwise, and refuses after Dispose. Close
        /// runs first, so the old connection's generation ends and its thread is joined before a
        /// new socket takes its place.
        /// </summary>
        public int Connect(Guid mgUuid)
        {
            lock (m_ConnLock)
            {
                if (m_bDisposed)
                    return (int)RES_CODE.SERVER_CONN_ERROR;

                Close();

                string strAddress = SystemConfig.GetValue("MQAddress", "127.0.0.1");
                int nPort = SystemConfig.GetValue("MQPort", 61613);
                string strQueue = MG_QUEUE + mgUuid.ToString("D");
                TcpClient client = new TcpClient();
                try
                {
                    // The connect is bounded by a 5 s wait; a timeout throws into the catch below,
                    // which closes the client.
                    if (!client.ConnectAsync(strAddress, nPort).Wait(CONNECT_TIMEOUT))
                        throw new TimeoutException("connect timed out");
                    client.NoDelay = true;
                    NetworkStream stream = client.GetStream();
                    // The read and write timeouts bound the handshake, so a silent broker cannot
                    // block Connect indefinitely while it holds m_ConnLock.
                    stream.ReadTimeout = CONNECT_TIMEOUT;
                    stream.WriteTimeout = CONNECT_TIMEOUT;
                    // Reads go through a BufferedStream because ReadFrame reads byte by byte;
                    // writes use the raw stream directly.
                    Stream reader = new BufferedStream(stream);

                    // heart-beat:0,0 asks for no heartbeats, so the reader later blocks until a
                    // frame arrives or the socket closes.
                    WriteFrame(stream, "CONNECT", null, "accept-version:1.2", "host:/", "heart-beat:0,0");
                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    string body;
                    string command = ReadFrame(reader, headers, out body);
                    // For example, if the broker answers with an ERROR frame, its message header
                    // and body are logged, the socket is closed and the fields stay null.
                    if (command != "CONNECTED")
                    {
                        string strMsg;
                        headers.TryGetValue("message", out strMsg);
                        LogManager.OutputDebugString(1, this, string.Format("[ActiveMQ] CONNECT to {0}:{1} refused : {2} {3} {4}", strAddress, nPort, command, strMsg, body));
                        client.Close();
                        return (int)RES_CODE.SERVER_CONN_ERROR;
                    }

                    // With ack:auto, the client never has to send ACK frames; id:0 names the
                    // single subscription.
                    WriteFrame(stream, "SUBSCRIBE", null, "id:0", "destination:" + strQueue, "ack:auto");
                    // After the handshake reads may block indefinitely; only closing the socket
                    // ends a pending read on the receive thread.
                    stream.ReadTimeout = Timeout.Infinite;

                    // Close has already raised the counter, so this value is the new connection's
                    // generation, captured for its thread.
                    int nConnId = Volatile.Read(ref m_nConnId);
                    // Both fields are published under m_SendLock, so SendMessage sees either both
                    // set or both null.
                    lock (m_SendLock)
                    {
                        m_TcpClient = client;
                        m_Stream = stream;
                    }
                    // The thread gets its own client and reader rather than the fields, so later
                    // changes to the fields do not redirect it to another socket.
                    m_RecvThread = new Thread(() => ReceiveThread(nConnId, client, reader));
                    m_RecvThread.IsBackground = true;
                    m_RecvThread.Name = "StwReceiveThread";
                    m_RecvThread.Start();

                    LogManager.OutputDebugString(3, this, string.Format("[ActiveMQ] connected to {0}:{1}, subscribed to {2}", strAddress, nPort, strQueue));
                    return 0;
                }
                catch (Exception e)
                {
                    LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] StwManager::Connect : {0}:{1} {2}", strAddress, nPort, e.GetBaseException().Message));
                    client.Close();
                    return (int)RES_CODE.SERVER_CONN_ERROR;
                }
            }
        }

        /// <summary>
        /// m_SendLock serializes frames from different threads so they never interleave on the
        /// stream. A null msg is sent as an empty body, and content-length counts UTF-8 bytes, not
        /// characters.
        /// </summary>
        public int SendMessage(string msg)
        {
            try
            {
                lock (m_SendLock)
                {
                    if (m_Stream == null)
                    {
                        LogManager.OutputDebugString(1, this, "[ActiveMQ] SendMessage : not connected");
                        return (int)RES_CODE.SERVER_CONN_ERROR;
                    }
                    byte[] data = Encoding.UTF8.GetBytes(msg ?? "");
                    WriteFrame(m_Stream, "SEND", data, "destination:" + SM_QUEUE, "content-type:application/json", "content-length:" + data.Length);
                }
                LogManager.OutputDebugString(5, this, "[ActiveMQ] SEND " + SM_QUEUE + " : " + msg);
                return 0;
            }
            catch (Exception e)
            {
                LogManager.OutputDebugString(1, this, "[EXCEPTION] StwManager::SendMessage : " + e.Message);
                return (int)RES_CODE.SERVER_CONN_ERROR;
            }
        }

        /// <summary>
        /// The flag is set under the same lock Connect takes, so a concurrent Connect either
        /// finishes before this or refuses afterwards.
        /// </summary>
        public void Dispose()
        {
            lock (m_ConnLock)
            {
                m_bDisposed = true;
                Close();
            }
        }

        // Ends the current connection (DISCONNECT if possible) and its receive thread, without reporting it as lost.
        private void Close()
        {
            // The counter is raised before the socket closes, so the receive thread it wakes finds
            // itself stale and ends without reporting a loss.
            Interlocked.Increment(ref m_nConnId);
            TcpClient client;
            lock (m_SendLock)
            {
                client = m_TcpClient;
                try
                {
                    // DISCONNECT is best effort; a write error is ignored because the socket is
                    // closed right after.
                    if (m_Stream != null)
                        WriteFrame(m_Stream, "DISCONNECT", null);
                }
                catch (Exception) { }
                m_Stream = null;
                m_TcpClient = null;
            }
            CloseSocket(client);

            // If Close runs on the receive thread itself, joining it would only wait out the
            // timeout, so that join is skipped.
            Thread thread = m_RecvThread;
            m_RecvThread = null;
            if (thread != null && thread != Thread.CurrentThread && !thread.Join(THREAD_JOIN_TIMEOUT))
                LogManager.OutputDebugString(1, this, "[ActiveMQ] receive thread did not end in time");
        }

        private static void CloseSocket(TcpClient client)
        {
            if (client == null)
                return;
            // Shutdown can throw if the socket is already disconnected; that is ignored and Close
            // still runs.
            try { client.Client.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            client.Close();
        }

        private bool IsCurrent(int nConnId)
        {
            // A thread is current only while nothing is disposed and its captured generation still
            // equals the counter.
            return !m_bDisposed && Volatile.Read(ref m_nConnId) == nConnId;
        }

        private void ReceiveThread(int nConnId, TcpClient client, Stream reader)
        {
            string strReason = "connection closed by the broker";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            try
            {
                // The generation is checked before each frame. A blocked read ends when Close
                // shuts the socket, either as null from ReadFrame or as an exception.
                while (IsCurrent(nConnId))
                {
                    string body;
                    string command = ReadFrame(reader, headers, out body);
                    if (command == null)
                        break;
                    if (command == "MESSAGE")
                    {
                        // This is checked again after a possibly long read, so a message that
                        // arrives during a close is not dispatched for a superseded connection.
                        // Other frames, such as RECEIPT, are ignored.
                        if (IsCurrent(nConnId))
                            OnMessage(body);
                    }
                    else if (command == "ERROR")
                    {
                        string strMsg;
                        headers.TryGetValue("message", out strMsg);
                        strReason = "ERROR frame : " + strMsg + " " + body;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                strReason = e.Message;
            }

            // Lost while neither disposing nor reconnecting: report it once.
            if (IsCurrent(nConnId) && Interlocked.CompareExchange(ref m_nConnId, nConnId + 1, nConnId) == nConnId)
            {
                LogManager.OutputDebugString(1, this, "[ActiveMQ] connection lost : " + strReason);
                lock (m_SendLock)
                {
                    // The fields are cleared only if they still hold this thread's client, not one
                    // from a newer connection.
                    if (m_TcpClient == client)
                    {
                        m_TcpClient = null;
                        m_Stream = null;
                    }
                }
                CloseSocket(client);
                m_SmClientMan.NotifyActiveMqDisconnect();
            }
        }

        /// <summary>
        /// Runs on the receive thread, so an action request and its response finish before the next
        /// frame is read. Exceptions are logged and swallowed so that one bad message does not end
        /// the connection.
        /// </summary>
        private void OnMessage(string body)
        {
            try
            {
                LogManager.OutputDebugString(5, this, "[ActiveMQ] MESSAGE : " + body);
                JObject json = JObject.Parse(body);
                if (json["TargetID"] != null)
                {
                    MappingListUpdateList list = JsonConvert.DeserializeObject<MappingListUpdateList>(body);
                    // A JSON "Mapping": null overrides the constructor's empty array, so it is
                    // normalized back before NotifyRelocate.
                    if (list.Mapping == null)
                        list.Mapping = new MappingListUpdate[0];
                    m_SmClientMan.NotifyRelocate(list);
                }
                else if (json["type"] != null)
                {
                    ActionRequest req = JsonConvert.DeserializeObject<ActionRequest>(body);
                    // The name is resolved inside the DllSmClientMan namespace; for example,
                    // "ActionPtzCtrl" gives typeof(ActionPtzCtrl). An unknown name gives null,
                    // which fails the whitelist check and leaves param untouched.
                    Type t = Type.GetType("DllSmClientMan." + req.type);
                    if (req.param is JObject && Array.IndexOf(s_ActionParamTypes, t) >= 0)
                        req.param = ((JObject)req.param).ToObject(t);

                    // The action goes to the controller manager under a fresh sequence id, and its
                    // return code becomes the RES_CODE of the response sent back.
                    RequestObj reqObj = new RequestObj(REQ_TYPE.MG_ACTION, SUB_REQ_TYPE.NONE);
                    reqObj.m_nSeqID = m_SmClientMan.GetNextSeqID();
                    reqObj.m_lstData.Add(req);
                    int nRet = m_SmClientMan.RequestEx(ref reqObj, MAN_TYPE.CONTROLLER_MAN);
                    m_SmClientMan.ResponseMGAction(ref req, (RES_CODE)nRet);
                }
                else
                {
                    LogManager.OutputDebugString(1, this, "[ActiveMQ] unknown message : " + body);
                }
            }
            catch (Exception e)
            {
                LogManager.OutputDebugString(1, this, "[EXCEPTION] StwManager::OnMessage : " + e.Message);
            }
        }

        /// <summary>
        /// A frame is laid out as the command line, one line per header, a blank line, the body and
        /// a NUL byte. For example, DISCONNECT with no headers is "DISCONNECT\n\n\0", 13 bytes.
        /// </summary>
        private static void WriteFrame(Stream stream, string command, byte[] body, params string[] headers)
        {
            StringBuilder sb = new StringBuilder(command).Append('\n');
            foreach (string header in headers)
                sb.Append(header).Append('\n');
            sb.Append('\n');
            byte[] head = Encoding.UTF8.GetBytes(sb.ToString());
            // The extra byte is never written, so it stays 0 from array creation and serves as the
            // frame's NUL terminator.
            byte[] frame = new byte[head.Length + (body == null ? 0 : body.Length) + 1];
            head.CopyTo(frame, 0);
            if (body != null)
                body.CopyTo(frame, head.Length);
            stream.Write(frame, 0, frame.Length);
        }

        // Reads one frame; returns its command, or null when the connection is closed.
        private static string ReadFrame(Stream stream, Dictionary<string, string> headers, out string body)
        {
            body = null;
            headers.Clear();
            string command;
            do
            {
                // Empty lines before the command are skipped, as STOMP allows EOLs between frames.
                command = ReadLine(stream);
                if (command == null)
                    return null;
            } while (command.Length == 0);      // EOLs between frames

            string line;
            while ((line = ReadLine(stream)) != null && line.Length > 0)
            {
                int nIdx = line.IndexOf(':');
                // Only the first occurrence of a repeated header is kept. Lines without a colon,
                // or starting with one, are ignored.
                if (nIdx > 0 && !headers.ContainsKey(line.Substring(0, nIdx)))
                    headers[line.Substring(0, nIdx)] = line.Substring(nIdx + 1);
            }
            if (line == null)
                return null;

            MemoryStream ms = new MemoryStream();
            string strLength;
            int nLength;
            // With a valid content-length, exactly that many bytes are read, and they may contain
            // NULs; the next byte is consumed as the terminator without checking its value.
            // Otherwise the body runs up to the first NUL.
            if (headers.TryGetValue("content-length", out strLength) && int.TryParse(strLength, out nLength) && nLength >= 0)
            {
                byte[] data = new byte[nLength];
                // Read can return fewer bytes than asked for, so the loop adds them up until
                // nLength bytes are in.
                for (int nRead = 0, n; nRead < nLength; nRead += n)
                {
                    if ((n = stream.Read(data, nRead, nLength - nRead)) <= 0)
                        return null;
                }
                ms.Write(data, 0, nLength);
                if (stream.ReadByte() < 0)      // the NUL that ends the frame
                    return null;
            }
            else
            {
                int b;
                while ((b = stream.ReadByte()) != 0)
                {
                    if (b < 0)
                        return null;
                    ms.WriteByte((byte)b);
                }
            }
            body = Encoding.UTF8.GetString(ms.ToArray());
            return command;
        }

        /// <summary>
        /// Decodes only after the whole line is read, so multibyte UTF-8 characters are never
        /// split. One trailing '\r' is stripped for CRLF lines. End of stream gives null even after
        /// a partial line.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                    return null;
                ms.WriteByte((byte)b);
            }
            string line = Encoding.UTF8.GetString(ms.ToArray());
            return line.EndsWith("\r") ? line.Substring(0, line.Length - 1) : line;
        }
    }
}
