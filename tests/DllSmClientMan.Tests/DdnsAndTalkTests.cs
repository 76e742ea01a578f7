/*
 * Covers DDNS registration sent through the controller and the talk-file sync that runs during
 * login. DDNS status codes are read from the request object after Send returns, so the handler
 * fills m_nStatus in the instance it was given.
 */
using System;
using System.IO;
using System.Linq;
using CommonLib;
using CommonLib.Control;
using Xunit;

namespace DllSmClientMan.Tests
{
    public class DdnsAndTalkTests : SmTestBase
    {
        /// <summary>
        /// Returns the same object that was sent, because the caller reads the status the handler
        /// wrote into it.
        /// </summary>
        private DdnsRegister Register(string strID)
        {
            DdnsRegister ddns = new DdnsRegister { m_nActivate = 1, m_strDdnsID = strID };
            m_Controller.Send(REQ_TYPE.DDNS_REGISTER, SUB_REQ_TYPE.NONE, ddns);
            return ddns;
        }

        [Fact]
        public void KnownDdnsIdIsRegisteredAndItsWanAddressReachesTheServer()
        {
            StartAndLogIn();
            // m_Ddns now resolves this id, which lets the registration succeed and supplies the
            // WAN address the server shows later.
            m_Ddns.SetAddress("mg-ddns-1", "203.0.113.7");

            Assert.Equal(200U, Register("mg-ddns-1").m_nStatus);

            // The WAN address reaches the server's record asynchronously, hence the wait instead
            // of a direct check.
            WaitFor(() => (string)m_Server.GetComponents()[MG_UUID]["networkInfo"]["addressList"]["wan"] == "203.0.113.7");
            var networkInfo = m_Server.GetComponents()[MG_UUID]["networkInfo"];
            Assert.Equal("mg-ddns-1", (string)networkInfo["ddnsID"]);
            Assert.True((bool)networkInfo["useDdns"]);

            Assert.Equal(200U, Register("mediagateway-headquarters-building-2").m_nStatus);
            DDNSInfo info = new DDNSInfo { m_strHostName = "mg-ddns-1", m_strMACAddress = "00:11:22:33:44:55" };
            Assert.Equal(0, new DdnsManager(m_SmClientMan, info, null).RegisterURLIPolisDDNS());
        }

        [Fact]
        public void UnknownDdnsIdIsRefused()
        {
            StartAndLogIn();

            // An id that m_Ddns has no address for gets status 400.
            Assert.Equal(400U, Register("no-such-id").m_nStatus);
        }

        [Fact]
        public void TalkFilesReplaceOlderRevisionsAndClearingEmptiesTheFolderFirst()
        {
            DirectoryInfo talk = new DirectoryInfo("Talk");
            if (talk.Exists)
            {
                talk.Delete(true);
            }
            talk.Create();
            // Names follow index_revision_name, so 1_1_hello.wav is an older revision of index 1.
            // Login replaces it with 1_2 and adds 2_1, while the unrelated other.txt survives.
            File.WriteAllText(Path.Combine("Talk", "1_1_hello.wav"), "old");
            File.WriteAllText(Path.Combine("Talk", "other.txt"), "kept");

            StartAndLogIn();

            Assert.Equal(new[] { "1_2_hello.wav", "2_1_bye.wav", "other.txt" }, talk.GetFiles().Select(f => f.Name).OrderBy(n => n));
            Assert.Equal("hello from the SM stand-in", File.ReadAllText(Path.Combine("Talk", "1_2_hello.wav")));
            Assert.Equal("bye", File.ReadAllText(Path.Combine("Talk", "2_1_bye.wav")));

            // With true the folder is emptied before the download, so other.txt disappears and
            // only the server's files remain.
            m_SmClientMan.UpdateTalkFile(true);

            Assert.Equal(new[] { "1_2_hello.wav", "2_1_bye.wav" }, talk.GetFiles().Select(f => f.Name).OrderBy(n => n));
        }
    }
}
