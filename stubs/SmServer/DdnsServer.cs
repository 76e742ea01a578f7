// Stand-in for the iPolis DDNS server (BMSP/0.3 over TCP): not a rebuild of it, a plain stand-in that lets the project's code run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SmStandIn
{
    public class DdnsServer
    {
        private const string OK_ANSWER = "BMSP/0.3 200 OK\r\n\r\n";
        private const string NO_ID_ANSWER = "BMSP/0.3 400 No ID Exist\r\n\r\n";

        private readonly object m_lock = new object();
        private readonly HashSet<string> m_knownIds = new HashSet<string>();
        private readonly HashSet<string> m_registeredIds = new HashSet<string>();
        private readonly Dictionary<string, string> m_addresses = new Dictionary<string, string>();
        private TcpListener m_listener;
        private Thread m_thread;

        public DdnsServer(string strDataFile)
        {
            JObject data = JObject.Parse(File.ReadAllText(strDataFile));
            foreach (JToken id in (JArray)data["ddnsIds"] ?? new JArray())
            {
                m_knownIds.Add((string)id);
            }
        }

        public void Start(int nPort)
        {
            m_listener = new TcpListener(IPAddress.Loopback, nPort);
            m_listener.Start();
            TcpListener listener = m_listener;
            m_thread = new Thread(() => AcceptLoop(listener));
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void Stop()
        {
            TcpListener listener = m_listener;
            m_listener = null;
            if (listener != null)
            {
                listener.Stop();
            }
            if (m_thread != null)
            {
                m_thread.Join(5000);
                m_thread = null;
            }
        }

        // Sets the address held for an id (a test playing a changed WAN address).
        public void SetAddress(string strId, string strAddress)
        {
            lock (m_lock)
            {
                m_addresses[strId] = strAddress;
            }
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(client));
            }
        }

        private void Handle(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    StringBuilder text = new StringBuilder();
                    byte[] buffer = new byte[1024];
                    while (!text.ToString().Contains("\r\n\r\n"))
                    {
                        int nRead = stream.Read(buffer, 0, buffer.Length);
                        if (nRead <= 0)
                        {
                            break;
                        }
                        text.Append(Encoding.UTF8.GetString(buffer, 0, nRead));
                    }
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(text.ToString()));
                    stream.Write(answer, 0, answer.Length);
                }
            }
            catch (Exception ex)
            {
                SmServer.Print("[DDNS] connection error: " + ex.Message);
            }
        }

        private string Answer(string strRequest)
        {
            string[] lines = strRequest.Split(new[] { "\r\n" }, StringSplitOptions.None);
            string strFirst = lines[0].Trim();
            string strId = Field(lines, "ID");
            SmServer.Print("[DDNS] " + strFirst + " ID:" + strId);

            lock (m_lock)
            {
                if (strFirst.StartsWith("DIRREGISTER"))
                {
                    if (strId == null || !m_knownIds.Contains(strId))
                    {
                        return NO_ID_ANSWER;
                    }
                    m_registeredIds.Add(strId);
                    if (!m_addresses.ContainsKey(strId))
                    {
                        m_addresses[strId] = Field(lines, "IP") ?? "";
                    }
                    return OK_ANSWER;
                }
                bool bRegistered = strId != null && m_registeredIds.Contains(strId);
                if (strFirst.StartsWith("DIRALIVE"))
                {
                    return bRegistered ? OK_ANSWER : NO_ID_ANSWER;
                }
                if (strFirst.StartsWith("DIRQUERY"))
                {
                    if (!bRegistered)
                    {
                        return NO_ID_ANSWER;
                    }
                    string strAddress;
                    m_addresses.TryGetValue(strId, out strAddress);
                    return "BMSP/0.3 200 OK\r\nIP:" + strAddress + "\r\n\r\n";
                }
            }
            return NO_ID_ANSWER;
        }

        private static string Field(string[] lines, string strName)
        {
            foreach (string strLine in lines)
            {
                if (strLine.StartsWith(strName + ":"))
                {
                    return strLine.Substring(strName.Length + 1).Trim();
                }
            }
            return null;
        }
    }
}
