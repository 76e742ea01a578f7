// Stand-in for the management server (SM) and the DDNS server, run as a console program: not a rebuild, a plain stand-in that lets the project's code run.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SmStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int nSmPort = args.Length > 0 ? int.Parse(args[0]) : 18080;
            int nDdnsPort = args.Length > 1 ? int.Parse(args[1]) : 7016;
            string strDataFile = Path.Combine(AppContext.BaseDirectory, "smdata.json");

            SmServer sm = new SmServer(strDataFile);
            DdnsServer ddns = new DdnsServer(strDataFile);
            sm.Start(nSmPort);
            ddns.Start(nDdnsPort);

            ManualResetEvent stopEvent = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopEvent.Set();
            };
            using PosixSignalRegistration onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx =>
            {
                ctx.Cancel = true;
                stopEvent.Set();
            });

            SmServer.Print(string.Format("SM stand-in on http://127.0.0.1:{0}/ and DDNS stand-in on 127.0.0.1:{1}; "
                + "press Enter to stop (or Ctrl+C / SIGTERM; with stdin closed it keeps running); type \"drop\" + Enter to drop all sessions", nSmPort, nDdnsPort));

            Thread input = new Thread(() => ReadInput(sm, stopEvent));
            input.IsBackground = true;
            input.Start();
            stopEvent.WaitOne();

            SmServer.Print("stopping");
            sm.Stop();
            ddns.Stop();
            return 0;
        }

        private static void ReadInput(SmServer sm, ManualResetEvent stopEvent)
        {
            while (true)
            {
                string strLine = Console.ReadLine();
                if (strLine == null)
                {
                    // stdin closed or not a terminal (started in the background): keep running until a signal.
                    return;
                }
                strLine = strLine.Trim();
                if (strLine == "drop")
                {
                    sm.DropSessions();
                    SmServer.Print("all sessions dropped");
                }
                else if (strLine == "")
                {
                    stopEvent.Set();
                    return;
                }
                else
                {
                    SmServer.Print("commands: \"drop\", or Enter to stop");
                }
            }
        }
    }
}
