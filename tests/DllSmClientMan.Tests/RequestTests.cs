using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Channels.Entities;
using CommonLib.Control;
using Xunit;

namespace DllSmClientMan.Tests
{
    public class RequestTests : SmTestBase
    {
        /// <summary>
        /// Lowercase hex MD5 of the UTF-8 text, the form each part of the digest below uses.
        /// </summary>
        private static string Md5(string strText)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(strText))).ToLowerInvariant();
        }

        /// <summary>
        /// The newest received request that is not a CONFIG is taken as the reply to what was just
        /// sent.
        /// </summary>
        private RequestObj LastResponse()
        {
            return m_Controller.Received<RequestObj>().Last(r => r.m_nCommand != REQ_TYPE.CONFIG);
        }

        [Fact]
        public void DeleteComponentRemovesItAtTheServerAndAnUnknownOneIsRefused()
        {
            StartAndLogIn();
            string strDevice2 = "d2000000-0000-4000-8000-000000000000";

            m_Controller.Send(REQ_TYPE.DB_CONFIG, SUB_REQ_TYPE.DEL_COMPONENT, new BaseComponent(Guid.Parse(strDevice2), Guid.Parse(MG_UUID), CHANNEL_TYPE.RECORDER));
            Assert.Equal(RES_CODE.OK, LastResponse().m_nResCode);
            Assert.Contains(strDevice2, m_Server.GetDeletedIds());

            // The same id a second time is no longer known to the server, so the reply carries
            // DELETE_OBJECT_ERROR instead of OK.
            m_Controller.Send(REQ_TYPE.DB_CONFIG, SUB_REQ_TYPE.DEL_COMPONENT, new BaseComponent(Guid.Parse(strDevice2), Guid.Parse(MG_UUID), CHANNEL_TYPE.RECORDER));
            Assert.Equal(RES_CODE.DELETE_OBJECT_ERROR, LastResponse().m_nResCode);
        }

        [Fact]
        public void DeleteChannelLeavesTheComponentWithTheChannelsSent()
        {
            StartAndLogIn();
            // The camera and its child entities are picked from what the controller received
            // during login.
            CameraEx camera = m_Controller.Received<RequestObj>().SelectMany(r => r.m_lstData).OfType<CameraEx>().First(c => c.Uuid == Guid.Parse(CAMERA11));
            BaseEntity[] entities = m_Controller.Received<RequestObj>().SelectMany(r => r.m_lstData).OfType<BaseEntity>().Where(e => e.ParentUuid == camera.Uuid).ToArray();

            // The request holds the camera first, followed by its entities.
            m_Controller.Send(REQ_TYPE.DB_CONFIG, SUB_REQ_TYPE.DEL_CHANNEL, new BaseObj[] { camera }.Concat(entities).ToArray());

            Assert.Equal(RES_CODE.OK, LastResponse().m_nResCode);
            // Afterwards DEVICE1 holds exactly one channel, the camera that was sent, with its
            // three entities and a record profile of 1.
            var channel = m_Server.GetChannels(DEVICE1).Single();
            Assert.Equal(CAMERA11, (string)channel["guid"]);
            Assert.Equal(3, channel["entities"].Count());
            Assert.Equal(1, (int)channel["profile"]["record"]);
        }

        [Fact]
        public void RtspAuthorityIsGrantedForTheRightDigestOnly()
        {
            StartAndLogIn();
            RtspAuthority rtsp = new RtspAuthority { username = "admin", realm = "MG", nonce = "abc123", command = "DESCRIBE", uri = "rtsp://127.0.0.1/ch1" };
            // The digest response is MD5(HA1:nonce:HA2), where HA1 is MD5(user:realm:password) and
            // HA2 is MD5(method:uri).
            rtsp.response = Md5(Md5("admin:MG:admin123") + ":abc123:" + Md5("DESCRIBE:rtsp://127.0.0.1/ch1"));

            // Send returns the result code as an int, so the enum is cast for the comparison.
            Assert.Equal((int)RES_CODE.OK, m_Controller.Send(REQ_TYPE.RTSP_AUTHORITY, SUB_REQ_TYPE.NONE, rtsp));

            // Any other response value must be refused with AUTHORITY_ERROR.
            rtsp.response = Md5("wrong");
            Assert.Equal((int)RES_CODE.AUTHORITY_ERROR, m_Controller.Send(REQ_TYPE.RTSP_AUTHORITY, SUB_REQ_TYPE.NONE, rtsp));
        }

        [Fact]
        public void PresetGroupInfoIsAnsweredWithTheCamerasGroups()
        {
            StartAndLogIn();
            PtzCtrl ptz = new PtzCtrl(Guid.Parse(CAMERA11)) { m_nCommand = PTZ_COMMAND.PRESET_GROUP, m_nAction = PTZ_ACTION.INFO };

            m_Controller.Send(REQ_TYPE.PTZ_CONTROL, SUB_REQ_TYPE.NONE, ptz);

            // The reply must hold one PresetGroupCtrl carrying exactly one group for the camera.
            PresetGroup group = LastResponse().m_lstData.OfType<PresetGroupCtrl>().Single().m_lstPresetGroup.Single();
            Assert.Equal("9a000000-0000-4000-8000-000000000001", group.m_strID);
            Assert.Equal(new uint[] { 1, 2, 3 }, group.m_lstIndex);
            Assert.True(group.m_bUsing);
        }

        [Fact]
        public void LicenceUpdateReachesTheServer()
        {
            StartAndLogIn();
            License license = new License { Uuid = Guid.Parse(MG_UUID), lstKeyInfo = new System.Collections.Generic.List<License.KeyInfo>() };
            license.lstKeyInfo.Add(new License.KeyInfo { bActivation = true, strLicenseID = "LIC-42" });

            m_Controller.Send(REQ_TYPE.UPDATE_LICENSE, SUB_REQ_TYPE.NONE, license);

            Assert.Equal(REQ_TYPE.UPDATE_LICENSE, LastResponse().m_nCommand);
            Assert.Equal("LIC-42", (string)m_Server.GetLastLicense()["License"][0]["LicenseID"]);
        }

        [Fact]
        public void ServiceStopLogsOutAndTellsTheController()
        {
            StartAndLogIn();
            // One session exists after login. There must be none after SERVICE_STOP, and an OK
            // SERVICE_STOP must go back to the controller.
            Assert.Equal(1, m_Server.SessionCount);

            m_Controller.Send(REQ_TYPE.SERVICE_STOP, SUB_REQ_TYPE.NONE);

            Assert.Equal(0, m_Server.SessionCount);
            Assert.Contains(m_Controller.Received<RequestObj>(), r => r.m_nCommand == REQ_TYPE.SERVICE_STOP && r.m_nResCode == RES_CODE.OK);
        }
    }
}
