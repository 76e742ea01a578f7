/*
 * Speaks STOMP over one TCP connection. A single read buffer, tracked by m_nPos and m_nLen, feeds
 * ReadByte, ReadLine and ReadFrame. Every frame read queues MESSAGE bodies in m_Messages, whether
 * Request is waiting for a RECEIPT or Receive is waiting, so none are lost. One counter,
 * m_nNextId, supplies both subscription and receipt ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DllSmClientMan.Tests
{
    // A tiny STOMP 1.2 client playing the SM's side in tests. Send and Subscribe wait for the
    // broker's RECEIPT, so what follows them sees their effect.
    public class StompTestClient : IDisposable
    {
        private readonly TcpClient m_Client;
        private readonly NetworkStream m_Stream;
        private readonly byte[] m_Buffer = new byte[8192];
        private int m_nPos;
        private int m_nLen;
        private readonly Queue<string> m_Messages = new Queue<string>();
        private int m_nNextId;

        public StompTestClient(string host, int port)
        {
            m_Client = new TcpClient(host, port);
            m_Stream = m_Client.GetStream();
            // Caps each blocking read inside a frame at ten seconds, so a stalled broker raises an
            // IOException instead of hanging.
            m_Stream.ReadTimeout = 10000;
            Write("CONNECT\naccept-version:1.2\nhost:/\nheart-beat:0,0\n\n");
            string body;
            string command = ReadFrame(10000, out body);
            if (command != "CONNECTED")
                throw new IOException("STOMP CONNECT failed: " + command + " " + body);
        }

        public void Send(string destination, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            // content-length counts UTF-8 bytes, not characters: a body of "é" gives 2.
            Request("SEND\ndestination:" + destination + "\ncontent-type:application/json\ncontent-length:" + data.Length + "\n", data);
        }

        public void Subscribe(string destination)
        {
            Request("SUBSCRIBE\nid:" + (m_nNextId++) + "\ndestination:" + destination + "\nack:auto\n", new byte[0]);
        }

        // The body of the next MESSAGE, or null when none comes within timeoutMs.
        public string Receive(int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (m_Messages.Count == 0)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                string body;
                // A frame that is not a MESSAGE is consumed, and the loop waits again with the
                // time still left.
                if (left <= 0 || ReadFrame(left, out body) == null)
                    return null;
            }
            return m_Messages.Dequeue();
        }

        public void Dispose()
        {
            // A failed DISCONNECT is ignored so that the socket is still closed.
            try { Write("DISCONNECT\n\n"); } catch (Exception) { }
            m_Client.Close();
        }

        private void Request(string head, byte[] body)
        {
            string receipt = "r" + (m_nNextId++);
            byte[] h = Encoding.UTF8.GetBytes(head + "receipt:" + receipt + "\n\n");
            // One extra byte stays zero and serves as the NUL that ends the frame.
            byte[] frame = new byte[h.Length + body.Length + 1];
            h.CopyTo(frame, 0);
            body.CopyTo(frame, h.Length);
            m_Stream.Write(frame, 0, frame.Length);
            string b;
            string command;
            // Frames before the RECEIPT, such as MESSAGEs, are read and queued. A timeout or an
            // ERROR frame aborts the request.
            while ((command = ReadFrame(10000, out b)) != "RECEIPT")
            {
                if (command == null || command == "ERROR")
                    throw new IOException("STOMP " + head.Split('\n')[0] + " failed: " + command + " " + b);
            }
        }

        private void Write(string frame)
        {
            byte[] data = Encoding.UTF8.GetBytes(frame + "\0");
            m_Stream.Write(data, 0, data.Length);
        }

        // Reads one frame (MESSAGE bodies are queued); returns its command, or null on timeout.
        private string ReadFrame(int timeoutMs, out string body)
        {
            body = null;
            string command = "";
            int length = -1;
            while (command.Length == 0)
            {
                // Polls only when the buffer is empty, since buffered bytes can be read at once.
                // Poll takes microseconds, and the 1 ms floor keeps a spent timeout from turning
                // zero or negative.
                if (m_nPos == m_nLen && !m_Client.Client.Poll(Math.Max(1, timeoutMs) * 1000, SelectMode.SelectRead))
                    return null;
                command = ReadLine();
            }
            for (string line = ReadLine(); line.Length > 0; line = ReadLine())
            {
                // Only the first content-length header counts, and its value starts after the 15
                // characters of the header name.
                if (line.StartsWith("content-length:") && length < 0)
                    length = int.Parse(line.Substring(15));
            }
            MemoryStream ms = new MemoryStream();
            int b;
            // Without content-length, the body ends at the first NUL. With it, NUL bytes are kept
            // until that many bytes are read, and the next NUL ends the frame: for length 3 and
            // bytes a,0,b,0, the body is a,0,b.
            while ((b = ReadByte()) != 0 || (length >= 0 && ms.Length < length))
                ms.WriteByte((byte)b);
            body = Encoding.UTF8.GetString(ms.ToArray());
            if (command == "MESSAGE")
                m_Messages.Enqueue(body);
            return command;
        }

        private string ReadLine()
        {
            MemoryStream ms = new MemoryStream();
            int b;
            while ((b = ReadByte()) != '\n')
                ms.WriteByte((byte)b);
            // A trailing carriage return is dropped so that CRLF line endings also parse.
            return Encoding.UTF8.GetString(ms.ToArray()).TrimEnd('\r');
        }

        private int ReadByte()
        {
            if (m_nPos == m_nLen)
            {
                m_nPos = 0;
                // Blocks up to the stream's ReadTimeout, and a result of zero means the broker
                // closed the connection.
                m_nLen = m_Stream.Read(m_Buffer, 0, m_Buffer.Length);
                if (m_nLen <= 0)
                {
                    m_nLen = 0;
                    throw new IOException("STOMP connection closed");
                }
            }
            return m_Buffer[m_nPos++];
        }
    }
}
