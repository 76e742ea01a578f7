/*
 * Checks how SmClientMan connects to the management server held by m_Server and what it hands to
 * the recording m_Controller. A start followed by login produces CONFIG/ADD_COMPONENT requests
 * built from the server's data. A server that comes up late is still reached, a dropped session
 * ends in a second login, and a changed gateway address is written back to the server's component
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using CommonLib.IManager;
using CommonLib.IManager.Event;
using Xunit;

namespace DllSmClientMan.Tests
{
    public class ConnectTests : SmTestBase
    {
        [Fact]
        public void ServiceStartHandsTheMgDevicesWithChannelsAndEntitiesToTheController()
        {
            StartAndLogIn();

            // Two add requests are expected; the first holds the recorder at index 0, its two
            // cameras, and five BaseEntity objects in all.
            List<RequestObj> added = m_Controller.Received<RequestObj>().Where(r => r.m_nCommand == REQ_TYPE.CONFIG && r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT).ToList();
            Assert.Equal(2, added.Count);
            Recorder recorder = Assert.IsType<Recorder>(added[0].m_lstData[0]);
            Assert.Equal(Guid.Parse(DEVICE1), recorder.Uuid);
            Assert.Equal(Guid.Parse(MG_UUID), recorder.ParentUuid);
            Assert.Equal("Recorder 1", recorder.Name);
            Assert.Equal((ushort)18081, recorder.NetInfo.GetPort(ADDRESS_TYPE.MEDIA_AND_HTTP_ADDR));
            Assert.Equal(new[] { Guid.Parse(CAMERA11), Guid.Parse(CAMERA12) }, added[0].m_lstData.OfType<CameraEx>().Select(c => c.Uuid));
            Assert.Equal(5, added[0].m_lstData.OfType<BaseEntity>().Count());
            Assert.Equal(1, m_Server.LoginCount);
            // Connecting must leave the process-wide certificate validation callback unset.
            Assert.Null(System.Net.ServicePointManager.ServerCertificateValidationCallback);
        }

        [Fact]
        public void ConnectsOnceTheManagementServerComesUp()
        {
            m_Controller.Send(REQ_TYPE.SERVICE_START, SUB_REQ_TYPE.NONE);
            // The pause gives the client time to try before any server listens; no ADD_COMPONENT
            // may appear in that window.
            Thread.Sleep(1500);
            Assert.DoesNotContain(m_Controller.Received<RequestObj>(), r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT);

            m_Server.Start(SystemConfig.GetValue("SMPort", 0));

            WaitFor(() => m_Controller.Received<RequestObj>().Any(r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT));
        }

        [Fact]
        public void DroppedSessionLeadsToANewLoginAndTheRefusedEventIsSentAgain()
        {
            StartAndLogIn();
            m_Server.DropSessions();

            EventObj EvtObj = new EventObj(EVENT_TYPE.MOTION, SUB_EVENT_TYPE.START) { m_Uuid = Guid.Parse(CAMERA11) };
            m_Controller.RaiseEvent(EvtObj);

            // Reconnecting after the drop can take long, so this wait allows 30 seconds. The
            // second login repeats the component handover, which is why two add requests are
            // counted.
            WaitFor(() => m_Server.LoginCount == 2, 30000);
            WaitFor(() => m_Server.GetEvents().Count == 1);
            Assert.Equal(2, m_Controller.Received<RequestObj>().Count(r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT));
        }

        [Fact]
        public void ChangedMgAddressIsSentToTheManagementServer()
        {
            StartAndLogIn();
            // The private field is set by reflection so that CheckMgAddress sees a value that
            // differs from the machine's own address. Afterwards the server record holds the
            // loopback address and port 4512, not the injected value.
            typeof(SmClientMan).GetField("m_strMGAddress", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_SmClientMan, "192.0.2.1");

            Assert.Equal(0, m_SmClientMan.CheckMgAddress());

            var networkInfo = m_Server.GetComponents()[MG_UUID]["networkInfo"];
            Assert.Equal("127.0.0.1", (string)networkInfo["addressList"]["tcp"]);
            Assert.Equal(4512, (int)networkInfo["portList"]["httpPort"]);
            Assert.Equal("00:11:22:33:44:55", (string)networkInfo["macAddress"]);
        }
    }
}
