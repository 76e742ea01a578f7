/*
 * Checks JsonMaker and JsonParser directly, with no server or login. Objects written by the maker
 * are read back by the parser and compared field by field. Parser-only cases cover schedules,
 * event filters, talk-file lists and the management server record. Several tests fix key renames
 * and the result for empty or invalid input, which differs by method: null, an empty dictionary or
 * no output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using CommonLib.Control;
using DllSmClientMan;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DllSmClientMan.Tests
{
    public class JsonRulesTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own maker and parser.
        /// </summary>
        private readonly JsonMaker m_Maker = new JsonMaker();
        private readonly JsonParser m_Parser = new JsonParser();

        [Fact]
        public void ChannelWithEntitiesAndProfilesIsWrittenAndReadBack()
        {
            Guid parent = Guid.NewGuid();
            CameraEx camera = new CameraEx(Guid.NewGuid(), parent) { Name = "Lobby" };
            camera.m_lstTempParam[TEMP_PARAM_KEY.OID] = "cam-oid";
            // Profiles are written under HIGH, REC and RECORD_EVENT; the read side below finds the
            // last two under RECORD and REC_EVENT.
            camera.m_lstProfile[PROFILE_TYPE.HIGH] = 1;
            camera.m_lstProfile[PROFILE_TYPE.REC] = 4;
            camera.m_lstProfile[PROFILE_TYPE.RECORD_EVENT] = 5;
            PlaybackVideoEntity playback = new PlaybackVideoEntity(Guid.NewGuid()) { ParentUuid = camera.Uuid, m_nPlayCap = (PLAYBACK_CAP)3, m_nVideoCodecCap = (CODEC_TYPE)2 };
            TalkEntity talk = new TalkEntity(Guid.NewGuid()) { ParentUuid = camera.Uuid, m_nSampleRate = 8000, m_nChannel = 1 };

            string json = m_Maker.ConvertChannel(camera, new List<BaseEntity> { playback, talk }, true);
            // The unit passed to the parser carries the camera's parent uuid, and the read camera
            // ends up with that parent.
            KeyValuePair<BaseChannel, List<BaseEntity>> read = m_Parser.ConvertChannels(json, new BaseUnit(parent, Guid.Empty)).Single();

            CameraEx readCamera = Assert.IsType<CameraEx>(read.Key);
            Assert.Equal(camera.Uuid, readCamera.Uuid);
            Assert.Equal(parent, readCamera.ParentUuid);
            Assert.Equal("cam-oid", readCamera.m_lstTempParam[TEMP_PARAM_KEY.OID]);
            Assert.Equal(4, readCamera.m_lstProfile[PROFILE_TYPE.RECORD]);
            Assert.Equal(5, readCamera.m_lstProfile[PROFILE_TYPE.REC_EVENT]);
            // LOW was never set, so it must not appear after reading.
            Assert.False(readCamera.m_lstProfile.ContainsKey(PROFILE_TYPE.LOW));
            // Both entities come back in the order written, still parented to the camera.
            PlaybackVideoEntity readPlayback = Assert.IsType<PlaybackVideoEntity>(read.Value[0]);
            Assert.Equal((PLAYBACK_CAP)3, readPlayback.m_nPlayCap);
            Assert.Equal((CODEC_TYPE)2, readPlayback.m_nVideoCodecCap);
            Assert.Equal(camera.Uuid, readPlayback.ParentUuid);
            TalkEntity readTalk = Assert.IsType<TalkEntity>(read.Value[1]);
            Assert.Equal(8000, readTalk.m_nSampleRate);
        }

        [Fact]
        public void NetworkInformationAndTimeZoneOfAComponentAreWrittenAndReadBack()
        {
            MediaGateway mg = new MediaGateway(Guid.NewGuid(), Guid.Empty) { m_nMaxCpuUsage = 70 };
            mg.m_lstTempParam[TEMP_PARAM_KEY.OID] = "mg-oid";
            // CONTROL_ADDR is written as addressList.tcp and the MEDIA_AND_HTTP_ADDR port as
            // portList.httpPort. The parser maps them back to the TCP and HTTP address types.
            mg.NetInfo.SetAddress(ADDRESS_TYPE.CONTROL_ADDR, "10.1.1.1");
            mg.NetInfo.SetPort(ADDRESS_TYPE.MEDIA_AND_HTTP_ADDR, 4512);
            mg.NetInfo.SetAddress(ADDRESS_TYPE.WAN_ADDR, "203.0.113.9");
            TimeZoneInfo2.TIME_ZONE_INFORMATION info = new TimeZoneInfo2.TIME_ZONE_INFORMATION { Bias = -540, DaylightBias = -60 };
            info.DaylightDate = new TimeZoneInfo2.SYSTEMTIME { wMonth = 3, wDay = 2, wDayOfWeek = 0, wHour = 2 };
            info.StandardDate = new TimeZoneInfo2.SYSTEMTIME { wMonth = 11, wDay = 1, wDayOfWeek = 0, wHour = 3 };
            mg.m_TimeZone = new TimeZoneInfo2(info);

            string json = m_Maker.ConvertComponent(mg);
            JObject written = JObject.Parse(json);
            Assert.Equal("10.1.1.1", (string)written["networkInfo"]["addressList"]["tcp"]);
            Assert.Equal(4512, (int)written["networkInfo"]["portList"]["httpPort"]);
            // DST dates are written as a two-digit month, then day, then day of week, then a
            // two-digit hour. Month 3, day 2, weekday 0, hour 2 gives 032002, and 11, 1, 0, 3
            // gives 111003.
            Assert.Equal("032002", (string)written["timeZone"]["startDst"]);
            Assert.Equal("111003", (string)written["timeZone"]["endDst"]);
            Assert.True((bool)written["timeZone"]["useDst"]);

            MediaGateway read = Assert.IsType<MediaGateway>(m_Parser.ConvertComponent(json, new BaseUnit(Guid.Empty, Guid.Empty)));
            Assert.Equal("10.1.1.1", read.NetInfo.GetAddress(ADDRESS_TYPE.TCP));
            Assert.Equal(4512, read.NetInfo.GetPort(ADDRESS_TYPE.HTTP));
            Assert.Equal("203.0.113.9", read.NetInfo.GetAddress(ADDRESS_TYPE.WAN));
            Assert.Equal(70, read.m_nMaxCpuUsage);
            Assert.Equal("032002", read.m_TimeZone.GetDSTStart());
            Assert.Equal("111003", read.m_TimeZone.GetDSTEnd());
            // Bias and daylight bias are not checked in the JSON but must still survive the round
            // trip.
            Assert.Equal(-540, read.m_TimeZone.GetBias());
            Assert.Equal(-60, read.m_TimeZone.GetDaylightBias());
        }

        [Fact]
        public void ScheduleKeepsItsTimesAndTheDayOfAWeeklySchedule()
        {
            // Holds one holiday schedule and one weekly schedule named Office. The parser lists
            // the holiday first, then the Schedule array entries.
            string json = @"{""HolidaySchedule"":{""UID"":""" + Guid.NewGuid() + @""",""ScheduleType"":1,""ScheduleObject"":[{""StartTime"":""00:00:00"",""EndTime"":""23:59:59"",""SubType"":6}]},
                ""Schedule"":[{""UID"":""" + Guid.NewGuid() + @""",""Name"":""Office"",""ScheduleType"":2,""UseHoliday"":true,""ScheduleObject"":[{""StartTime"":""09:00:00"",""EndTime"":""18:30:00"",""SubType"":1}]}]}";

            List<ScheduleInfo> schedules = m_Parser.ConvertSchedule(json);

            Assert.Equal(2, schedules.Count);
            ScheduleDateInfo holiday = schedules[0].m_lstHolidayDateInfo.Single();
            // The holiday's SubType 6 is read as 0, while the weekly entry keeps its SubType 1.
            Assert.Equal(0UL, holiday.m_nSubType);
            Assert.Equal(new TimeSpan(23, 59, 59), holiday.m_EndTime);
            ScheduleInfo office = schedules[1];
            Assert.Equal("Office", office.Name);
            Assert.True(office.m_bUseHolidaySchedule);
            ScheduleDateInfo weekly = office.m_lstDateInfo.Single();
            Assert.Equal(1UL, weekly.m_nSubType);
            Assert.Equal(new TimeSpan(9, 0, 0), weekly.m_StartTime);
            Assert.Equal(new TimeSpan(18, 30, 0), weekly.m_EndTime);
        }

        [Fact]
        public void LicenceListIsWrittenAndReadBack()
        {
            License license = new License { Uuid = Guid.NewGuid(), lstKeyInfo = new List<License.KeyInfo>() };
            license.lstKeyInfo.Add(new License.KeyInfo { bActivation = true, strLicenseID = "L-1", strProductName = "MG", strSeverName = "srv" });
            license.lstKeyInfo.Add(new License.KeyInfo { bActivation = false, strLicenseID = "L-2" });

            License read = m_Parser.ConvertLicenseInfo(m_Maker.ConvertLicenseInfo(license));

            Assert.Equal(license.Uuid, read.Uuid);
            Assert.Equal(new[] { true, false }, read.lstKeyInfo.Select(k => k.bActivation));
            Assert.Equal(new[] { "L-1", "L-2" }, read.lstKeyInfo.Select(k => k.strLicenseID));
            Assert.Equal("srv", read.lstKeyInfo[0].strSeverName);
            // A licence with no keys produces null rather than an empty JSON string.
            Assert.Null(m_Maker.ConvertLicenseInfo(new License { lstKeyInfo = new List<License.KeyInfo>() }));
        }

        [Fact]
        public void EventFilterGroupsSourcesByTypeAndKeepsATypeWithoutSource()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            // Two entries share Type 1, and the one Type 2 entry has an empty Source.
            string json = @"{""Event"":[{""Type"":1,""Source"":""" + a + @"""},{""Type"":1,""Source"":""" + b + @"""},{""Type"":2,""Source"":""""}]}";

            Dictionary<uint, List<Guid>> filter = m_Parser.ConvertEventFilter(json);

            // Sources of one type are merged in input order. A type with an empty Source still
            // gets a key, holding an empty list.
            Assert.Equal(new[] { a, b }, filter[1]);
            Assert.Empty(filter[2]);
            // Unparsable input yields an empty filter instead of an exception.
            Assert.Empty(m_Parser.ConvertEventFilter("not json"));
        }

        [Fact]
        public void TalkFileListNamesEachFileByIndexRevisionAndName()
        {
            string json = @"{""FileInfo"":[{""FileName"":""hello.wav"",""FileSize"":12,""Index"":3,""revision"":7}]}";

            TalkFileInfo info = m_Parser.ConvertTalkFileInfoList(json).Single();

            // The unique name joins Index, revision and FileName with underscores, so 3, 7 and
            // hello.wav give 3_7_hello.wav. An empty string yields null, not an empty list.
            Assert.Equal("3_7_hello.wav", info.m_strUniqueName);
            Assert.Equal(12, info.m_nFileSize);
            Assert.Null(m_Parser.ConvertTalkFileInfoList(""));
        }

        [Fact]
        public void ManagementServerIsRead()
        {
            Guid uid = Guid.NewGuid();
            string json = @"{""UID"":""" + uid + @""",""Name"":""SM"",""NameExt"":""main"",""PasswordChangePeriod"":90,""LogExpireDay"":30,""SystemManagerOID"":""sm-oid"",""Version"":""2.1""}";

            ManagementServer server = m_Parser.ConvertManagementServer(json);

            // PasswordChangePeriod 90 sets m_bExpirePassword. NameExt lands in Name2,
            // SystemManagerOID in the OID temp parameter, and Version in NetInfo.m_strVersion.
            Assert.Equal(uid, server.Uuid);
            Assert.Equal("main", server.Name2);
            Assert.True(server.m_bExpirePassword);
            Assert.Equal(30, server.m_nLogExpireDay);
            Assert.Equal("sm-oid", server.m_lstTempParam[TEMP_PARAM_KEY.OID]);
            Assert.Equal("2.1", server.NetInfo.m_strVersion);
            Assert.Equal(CHANNEL_TYPE.MGMT_SERVER, server.ChannelType);
        }
    }
}
