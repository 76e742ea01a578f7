/*
 * Follows events and monitoring data raised at the controller to the server, and checks how
 * NotifyEventWithoutOwner dispatches an event. Ordinary events arrive in m_Server.GetEvents.
 * MONITORING events are sorted by payload kind into GetMonitoring buckets and must not appear as
 * events. Expected monitoring payloads come from a local JsonMaker, so the tests tie the wire
 * format to whatever that class writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonLib;
using CommonLib.Control.Sector;
using CommonLib.IManager;
using CommonLib.IManager.Event;
using Newtonsoft.Json.Linq;
using XmlLib;
using Xunit;

namespace DllSmClientMan.Tests
{
    public class EventTests : SmTestBase
    {
        /// <summary>
        /// Builds a START event whose source is strSource and whose data list holds the given
        /// objects in order.
        /// </summary>
        private static EventObj Event(EVENT_TYPE nType, string strSource, params BaseObj[] data)
        {
            EventObj EvtObj = new EventObj(nType, SUB_EVENT_TYPE.START) { m_Uuid = Guid.Parse(strSource) };
            EvtObj.m_lstData.AddRange(data);
            return EvtObj;
        }

        [Fact]
        public void EventsThatTheFilterAsksForReachTheServerWithTypeSourceAndParameters()
        {
            StartAndLogIn();
            // The component uuid, keyword and extra-info map of this EventInfo reach the server as
            // SourceParentID, ResultKeyword and a Key/Value entry in Parameter.
            EventInfo info = new EventInfo { m_nSourceType = 5, m_ComponentUuid = Guid.Parse(DEVICE1), m_strKeyword = "door", m_nOccurrenceTime = 1700000100 };
            info.m_dicExtInfo["zone"] = "A";

            // Of these three events only the last may reach the server. The same type from
            // CAMERA12 and a different type from CAMERA11 are both expected to be held back.
            m_Controller.RaiseEvent(Event(EVENT_TYPE.MOTION, CAMERA12));
            m_Controller.RaiseEvent(Event(EVENT_TYPE.VIDEO_LOSS, CAMERA11));
            m_Controller.RaiseEvent(Event(EVENT_TYPE.MOTION, CAMERA11, info));

            WaitFor(() => m_Server.GetEvents().Count > 0);
            // After the first event arrives, this extra wait lets any wrongly forwarded event
            // land, so that Single below would catch it.
            Thread.Sleep(500);
            JObject evt = m_Server.GetEvents().Single();
            Assert.Equal((int)EVENT_TYPE.MOTION, (int)evt["Type"]);
            Assert.Equal(CAMERA11, (string)evt["SourceID"]);
            Assert.Equal(DEVICE1, (string)evt["SourceParentID"]);
            Assert.Equal("door", (string)evt["ResultKeyword"]);
            Assert.Equal("A", (string)evt["Parameter"].Single(p => (string)p["Key"] == "zone")["Value"]);
        }

        [Fact]
        public void EachKindOfMonitoringDataArrivesAsJsonMakerWritesIt()
        {
            StartAndLogIn();
            JsonMaker maker = new JsonMaker();
            SnmpInfo snmp = new SnmpInfo();
            snmp.m_lstSnmpData.Add(new SnmpData { m_Uuid = Guid.NewGuid(), m_sName = "nvr", m_nCPU = 40 });
            MonitoringInfoList monitoring = new MonitoringInfoList();
            monitoring.m_lstMonitoringInfo.Add(new MonitoringInfo(Guid.NewGuid(), Guid.Parse(MG_UUID)) { m_nStatus = 1, m_nCpu = 12 });
            NVRSnmpInfo nvr = new NVRSnmpInfo();
            NVRSnmpData nvrData = new NVRSnmpData { m_Uuid = Guid.NewGuid() };
            nvrData.m_lstDiskInfo.Add(new SnmpDiskInfo { m_lstStrHDDCheck = { "OK", "OK" }, m_lstStrHDDFailStatus = { "NORMAL" }, m_lstStrHDDFullStatus = { "NOT-FULL" }, m_lstStrHDDTotalSize = { "2TB" } });
            nvr.m_lstNvrSnmpData.Add(nvrData);
            DVRSnmpInfo dvr = new DVRSnmpInfo();
            // The DVR list holds two entries: one with only a result code and one with a disk. The
            // second is checked below by its ID.
            dvr.m_lstDvrSnmpData.Add(new DVRSnmpData { m_Uuid = Guid.NewGuid(), m_nResCode = 3 });
            DVRSnmpData dvrData = new DVRSnmpData { m_Uuid = Guid.NewGuid() };
            dvrData.m_lstDiskInfo.Add(new SnmpDiskInfo { m_lstStrHDDCheck = { "OK" }, m_lstStrHDDFailStatus = { "NORMAL" }, m_lstStrHDDFullStatus = { "NOT-FULL" }, m_lstStrHDDTotalSize = { "2T" } });
            dvr.m_lstDvrSnmpData.Add(dvrData);
            DriveGroupInfo raid = new DriveGroupInfo(Guid.NewGuid(), Guid.Parse(MG_UUID)) { m_strName = "raid" };
            raid.m_lstVirtualDiskInfo.Add(new VirtualDiskInfo { m_strName = "vd0", m_nTotalSpace = 100 });
            DBUpdateMsg dbUpdate = new DBUpdateMsg { uuid = DEVICE1, operation = 2 };

            // Each payload travels as its own MONITORING event from MG_UUID, six in all, which
            // matches the total the wait below expects across buckets.
            foreach (BaseObj data in new BaseObj[] { snmp, monitoring, nvr, dvr, raid, dbUpdate })
            {
                m_Controller.RaiseEvent(Event(EVENT_TYPE.MONITORING, MG_UUID, data));
            }

            WaitFor(() => m_Server.GetMonitoring().Values.Sum(l => l.Count) == 6);
            Assert.Equal(JObject.Parse(maker.ConvertHealthMonitoring(snmp)), m_Server.GetMonitoring("HealthMonitoring").Single(), JToken.EqualityComparer);
            // Dashboard data from the monitoring list, the NVR payload and the DVR payload all
            // land in the Status bucket.
            foreach (string strStatus in new[] { maker.ConvertDashboardData(monitoring), maker.ConvertDashboardData(nvr), maker.ConvertDashboardData(dvr) })
            {
                Assert.Contains(m_Server.GetMonitoring("Status"), received => JToken.DeepEquals(received, JObject.Parse(strStatus)));
            }
            // The DVR disk total written as 2T is expected as 2048 under the 1_DISK_TOTAL property
            // of the entry carrying that drive's ID.
            Assert.Contains(m_Server.GetMonitoring("Status"), received => (string)received.SelectToken("Status[?(@.ID == '" + dvrData.m_Uuid + "')].AdditionalProperties.1_DISK_TOTAL") == "2048");
            Assert.Equal(JObject.Parse(maker.ConvertRaidInfo(raid)), m_Server.GetMonitoring("RaidInfo").Single(), JToken.EqualityComparer);
            Assert.Equal(JObject.Parse(maker.ConvertDBUpdateMsg(dbUpdate)), m_Server.GetMonitoring("DBUpdate").Single(), JToken.EqualityComparer);
            Assert.Empty(m_Server.GetEvents());
        }

        [Fact]
        public void EventWithoutOwnerReachesEverySinkButTheOwners()
        {
            EventObj EvtObj = Event(EVENT_TYPE.ALARM_IN, CAMERA11, new EventInfo());

            // No login happens here. With CONTROLLER_MAN as owner the controller is skipped and
            // receives nothing.
            m_SmClientMan.NotifyEventWithoutOwner(EvtObj, MAN_TYPE.CONTROLLER_MAN, MAN_TYPE.UNKNOWN_MAN);
            Assert.Empty(m_Controller.Received<EventObj>());

            m_SmClientMan.NotifyEventWithoutOwner(EvtObj, MAN_TYPE.SM, MAN_TYPE.UNKNOWN_MAN);
            // For another owner the controller gets a new EventObj with the same command and uuid,
            // and it shares the original data list rather than a copy of it.
            EventObj received = m_Controller.Received<EventObj>().Single();
            Assert.NotSame(EvtObj, received);
            Assert.Equal(EVENT_TYPE.ALARM_IN, received.m_nCommand);
            Assert.Equal(EvtObj.m_Uuid, received.m_Uuid);
            Assert.Same(EvtObj.m_lstData, received.m_lstData);
        }
    }
}
