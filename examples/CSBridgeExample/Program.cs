using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Evnevo.CSBridge;

namespace CSBridgeExample
{
    /// <summary>
    /// Does what a COM host does with the bridge: sends two questionnaire logs to the QA web API
    /// stub, one more while the stub is down (kept in LOCALMESSAGELOG.csv), then starts the stub
    /// again, resends the kept log and ends with Terminal. It starts and stops the stub itself.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            string stubExe = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..", "stubs", "QAWebApiStub", "bin", "Debug", "QAWebApiStub.exe");
            string appFolder = Path.Combine(Path.GetTempPath(), "CSBridgeExample");
            Directory.CreateDirectory(appFolder);
            string csv = Path.Combine(appFolder, "LOCALMESSAGELOG.csv");

            ICSBridgeMain bridge = new CSBridgeMain();
            bridge.SetAppFolderPath(appFolder);
            Console.WriteLine("App folder: " + appFolder);
            Console.WriteLine("IsNetworkAvailable: " + bridge.IsNetworkAvailable());

            Process stub = StartStub(stubExe);
            bridge.AddMsgLogHasMsgQuery("XXXX-1234-56789-ABC", "Q100", 0, "q1=yes");
            bridge.AddMsgLogHasMsgQuery("XXXX-1234-56789-ABC", "Q200", 200, "q2=no,\"maybe\"");
            Thread.Sleep(3000);
            stub.Kill();
            stub.WaitForExit();
            Console.WriteLine("Stub stopped.");

            bridge.AddMsgLogHasMsgQuery("XXXX-1234-56789-ABC", "Q300", 0, "q3=later");
            Thread.Sleep(3000);
            Console.WriteLine("LOCALMESSAGELOG.csv while the stub is down:" + Environment.NewLine + File.ReadAllText(csv));

            stub = StartStub(stubExe);
            bridge.SendPrevousLogToCloud();
            Thread.Sleep(3000);
            Console.WriteLine("LOCALMESSAGELOG.csv after SendPrevousLogToCloud:" + Environment.NewLine + File.ReadAllText(csv));

            bridge.Terminal();
            Console.WriteLine("Terminal done.");
            stub.Kill();
        }

        private static Process StartStub(string stubExe)
        {
            Process stub = Process.Start(new ProcessStartInfo("mono", "\"" + stubExe + "\"") { UseShellExecute = false });
            Thread.Sleep(1500);
            return stub;
        }
    }
}
