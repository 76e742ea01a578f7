/*
 * Exercises the client's message queue. Each test writes JSON to this MG's broker queue through a
 * StompTestClient, then checks either what the joined controller receives or the answer read back
 * from /queue/SM. A relocation message adds or deletes a device at the controller, depending on
 * whether its TargetID names this MG. An action message becomes an MG_ACTION request, and its
 * result returns on the broker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonLib;
using CommonLib.Channels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DllSmClientMan.Tests
{
    // The SM's side of the broker is played by the test (STOMP to the ActiveMQ of the settings).
    public class MessageQueueTests : SmTestBase
    {
        private const string MG_QUEUE = "/queue/MG." + MG_UUID;
        /// <summary>
        /// Connects while the test object is being built, so every test here needs the broker at
        /// MQAddress and MQPort to be up before StartAndLogIn.
        /// </summary>
        private readonly StompTestClient m_Stomp = new StompTestClient(SystemConfig.GetValue("MQAddress", ""), SystemConfig.GetValue("MQPort", 0));

        public override void Dispose()
        {
            m_Stomp.Dispose();
            base.Dispose();
        }

        [Fact]
        public void RelocationToThisMgBringsTheDeviceWithChannelsToTheController()
        {
            StartAndLogIn();
            string strDevice3 = "d3000000-0000-4000-8000-000000000000";

            // TargetID names this MG, so the message reads as a move of the device onto it.
            m_Stomp.Send(MG_QUEUE, "{\"TargetID\":\"" + MG_UUID + "\",\"Mapping\":[{\"MappingID\":\"" + strDevice3 + "\",\"MappingPID\":\"\",\"MappingType\":3}]}");

            // Delivery is asynchronous, so this polls until an added request whose first item is
            // the moved device shows up.
            WaitFor(() => m_Controller.Received<RequestObj>().Any(r => r.m_lstData.Count > 0 && r.m_lstData[0] is BaseUnit && ((BaseUnit)r.m_lstData[0]).Uuid == Guid.Parse(strDevice3)));
            RequestObj added = m_Controller.Received<RequestObj>().Last();
            Assert.Equal(SUB_REQ_TYPE.ADD_COMPONENT, added.m_nSubCommand);
            Assert.Equal(Guid.Parse(MG_UUID), ((BaseUnit)added.m_lstData[0]).ParentUuid);
            Assert.Equal(Guid.Parse("d3c10000-0000-4000-8000-000000000000"), added.m_lstData.OfType<CameraEx>().Single().Uuid);
        }

        [Fact]
        public void RelocationAwayFromThisMgDeletesTheDeviceAtTheController()
        {
            StartAndLogIn();

            // A fresh random TargetID, with this MG as the previous parent, makes the move lead
            // away from here.
            m_Stomp.Send(MG_QUEUE, "{\"TargetID\":\"" + Guid.NewGuid() + "\",\"Mapping\":[{\"MappingID\":\"" + DEVICE1 + "\",\"MappingPID\":\"" + MG_UUID + "\",\"MappingType\":3}]}");

            WaitFor(() => m_Controller.Received<RequestObj>().Any(r => r.m_nCommand == REQ_TYPE.DB_CONFIG));
            BaseComponent deleted = (BaseComponent)m_Controller.Received<RequestObj>().Single(r => r.m_nCommand == REQ_TYPE.DB_CONFIG && r.m_nSubCommand == SUB_REQ_TYPE.DEL_COMPONENT).m_lstData.Single();
            Assert.Equal(Guid.Parse(DEVICE1), deleted.Uuid);
            Assert.Equal(Guid.Parse(MG_UUID), deleted.ParentUuid);
            Assert.Equal(CHANNEL_TYPE.RECORDER, deleted.ChannelType);
        }

        [Fact]
        public void LoginWaitsForTheBrokerThenTheServersMessagesReachTheController()
        {
            // Reflection reaches SystemConfig's non-public static Values dictionary so that the
            // broker port can be changed for this test alone.
            Dictionary<string, string> settings = (Dictionary<string, string>)typeof(SystemConfig).GetProperty("Values", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string strPort = settings["MQPort"];
            settings["MQPort"] = "1";      // nobody listens there: the broker is down
            try
            {
                m_Server.Start(SystemConfig.GetValue("SMPort", 0));
                m_Controller.Send(REQ_TYPE.SERVICE_START, SUB_REQ_TYPE.NONE);
                // The server counts two logins while the controller still has no ADD_COMPONENT.
                // This shows that login went ahead while the broker could not be reached.
                WaitFor(() => m_Server.LoginCount == 2);
                Assert.DoesNotContain(m_Controller.Received<RequestObj>(), r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT);
            }
            finally
            {
                // Restored in finally so that a failed assertion cannot leave later tests pointing
                // at the dead port.
                settings["MQPort"] = strPort;
            }

            // With the real port back, the components arrive, and a queued action then proves the
            // broker link works.
            WaitFor(() => m_Controller.Received<RequestObj>().Any(r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT));
            m_Stomp.Send(MG_QUEUE, "{\"id\":\"a2\",\"type\":\"ActionPtzCtrl\",\"param\":{\"uid\":\"" + CAMERA11 + "\",\"index\":1}}");
            WaitFor(() => m_Controller.Received<RequestObj>().Any(r => r.m_nCommand == REQ_TYPE.MG_ACTION));
        }

        [Fact]
        public void ActionRequestReachesTheControllerAndItsResultGoesBackToTheServer()
        {
            m_Stomp.Subscribe("/queue/SM");
            // Drains anything already waiting on /queue/SM. Receive returns null after 300 ms of
            // quiet, so the answer read below belongs to this test.
            while (m_Stomp.Receive(300) != null) { }
            StartAndLogIn();
            // The controller returns this result for the action, and it must come back as the
            // answer's param.
            m_Controller.m_nResult = 7;

            m_Stomp.Send(MG_QUEUE, "{\"id\":\"a1\",\"type\":\"ActionPtzCtrl\",\"description\":\"preset\",\"param\":{\"uid\":\"" + CAMERA11 + "\",\"index\":2}}");

            JObject answer = JObject.Parse(m_Stomp.Receive(10000));
            Assert.Equal("a1", (string)answer["id"]);
            Assert.Equal("ActionPtzCtrl", (string)answer["type"]);
            Assert.Equal(7, (int)answer["param"]);
            ActionRequest action = (ActionRequest)m_Controller.Received<RequestObj>().Single(r => r.m_nCommand == REQ_TYPE.MG_ACTION).m_lstData.Single();
            ActionPtzCtrl ptz = Assert.IsType<ActionPtzCtrl>(action.param);
            Assert.Equal(CAMERA11, ptz.uid);
            Assert.Equal(2, ptz.index);
        }
    }
}
