using System;
using System.IO;
using System.Linq;
using System.Threading;
using CommonLib;
using CommonLib.Channels;
using DataCenterLib;
using ExampleHost;
using SmStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DllSmClientMan.Tests
{
    // One test's world: the SM and DDNS stand-ins on the settings' ports, the example's controller joined to a SmClientMan.
    public abstract class SmTestBase : IDisposable
    {
        public const string MG_UUID = "3a000000-0000-4000-8000-000000000002";
        public const string DEVICE1 = "d1000000-0000-4000-8000-000000000000";
        public const string CAMERA11 = "d1c10000-0000-4000-8000-000000000000";
        public const string CAMERA12 = "d1c20000-0000-4000-8000-000000000000";

        protected readonly SmServer m_Server;
        protected readonly DdnsServer m_Ddns;
        protected readonly ControllerMan m_Controller = new ControllerMan();
        protected readonly SmClientMan m_SmClientMan = new SmClientMan(new MGDataCenter());

        protected SmTestBase()
        {
            string strData = Path.Combine(AppContext.BaseDirectory, "smdata.json");
            m_Server = new SmServer(strData);
            m_Ddns = new DdnsServer(strData);
            // DDNS starts at once on a fixed port. The SM server waits for StartAndLogIn, so a
            // test can change settings first.
            m_Ddns.Start(7016);
            m_Controller.Join(m_SmClientMan);
        }

        protected void StartAndLogIn()
        {
            m_Server.Start(SystemConfig.GetValue("SMPort", 0));
            m_Controller.Send(REQ_TYPE.SERVICE_START, SUB_REQ_TYPE.NONE);
            // The first ADD_COMPONENT reaching the controller marks login as complete.
            WaitFor(() => m_Controller.Received<RequestObj>().Any(r => r.m_nSubCommand == SUB_REQ_TYPE.ADD_COMPONENT));
        }

        protected static void WaitFor(Func<bool> condition, int nTimeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(nTimeoutMs);
            while (!condition())
            {
                // The condition is checked every 50 ms, and the test fails once the deadline
                // passes.
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }

        public virtual void Dispose()
        {
            m_SmClientMan.Dispose();
            m_Server.Stop();
            m_Ddns.Stop();
        }
    }
}
