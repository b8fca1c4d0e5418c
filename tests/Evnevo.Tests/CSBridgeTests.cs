/*
 * Drives CSBridgeMain against the in-process QA stub and checks, through the stub's received log
 * and the CSV that CSVHelper reads from each test's app folder, that logs are sent, kept when the
 * API can't be reached, resent once, and left unkept when Terminal ends a send. The last test
 * checks that AbortableBackgroundWorker.Abort after a finished run reaches no thread-pool work.
 * Tests that point the config elsewhere set it back to the stub's URL, because every later
 * QAAccess call reads that same config file.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evnevo.CSBridge;
using Evnevo.CSBridge.Models;
using Evnevo.CSBridge.Utilities;
using static Evnevo.Tests.Runner;

namespace Evnevo.Tests
{
    public static class CSBridgeTests
    {
        private static string NewAppFolder()
        {
            // A random name gives each test its own folder, so no test sees another test's kept
            // CSV.
            string folder = Path.Combine(Path.GetTempPath(), "evnevo-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static LocalMsgLogModel[] Kept(string folder)
        {
            return new Evnevo.CSBridge.CSVHelper.CSVHelper(folder).ReadCSV().ToArray();
        }

        private static int ReceivedCount(string symbol)
        {
            // Tabs on both sides make the match exact, so Symbol=B100 does not count a line with
            // Symbol=B1000.
            return QAStub.Received().Count(l => l.Contains("\tSymbol=" + symbol + "\t"));
        }

        public static void LogsAreSentThroughQAAccess()
        {
            QAStub.Start();
            QAStub.PointAt(QAStub.ApiUrl);
            string folder = NewAppFolder();
            ICSBridgeMain bridge = new CSBridgeMain();
            bridge.SetAppFolderPath(folder);
            string strRet;
            Check(bridge.AddMsgLog("SER-1", "B100", 100, 1, out strRet), "AddMsgLog started");
            bridge.AddMsgLogHasMsgQuery("SER-1", "B200", 0, "q=1");
            // Sends run on other threads, so the test polls the stub's log instead of reading it
            // at once.
            Check(WaitUntil(() => ReceivedCount("B100") == 1 && ReceivedCount("B200") == 1), "both logs arrived");
            Check(QAStub.Received().Any(l => l.Contains("Symbol=B200\tMsgID=0\tLink=0") && l.EndsWith("MsgQuery=q=1")), "questionnaire log fields");
            Equal(0, Kept(folder).Length, "nothing kept");
        }

        public static void UnsentLogIsKeptAndResentOnce()
        {
            QAStub.Start();
            // Nothing in these tests listens on 5181, so the send fails and the log should go to
            // the CSV.
            QAStub.PointAt("http://localhost:5181/API/");
            string folder = NewAppFolder();
            ICSBridgeMain bridge = new CSBridgeMain();
            bridge.SetAppFolderPath(folder);
            bridge.AddMsgLogHasMsgQuery("SER-2", "K100", 0, "a,\"b\"");
            Check(WaitUntil(() => Kept(folder).Length == 1), "log kept while the API is down");
            LocalMsgLogModel kept = Kept(folder)[0];
            // The comma and quotes in the MsgQuery must come back from the CSV unchanged, and
            // IsSouSa is True for a log added by AddMsgLogHasMsgQuery.
            Equal("SER-2|K100|0|True|a,\"b\"", string.Join("|", kept.S_SRAL_No, kept.Symbol, kept.MsgID, kept.IsSouSa, kept.MsgQuery), "kept log");

            QAStub.PointAt(QAStub.ApiUrl);
            bridge.SendPrevousLogToCloud();
            Check(WaitUntil(() => ReceivedCount("K100") == 1), "kept log resent");
            Equal(0, Kept(folder).Length, "CSV emptied");
            // A second resend after the CSV is emptied must send nothing more.
            bridge.SendPrevousLogToCloud();
            Thread.Sleep(500);
            Equal(1, ReceivedCount("K100"), "sent once");
        }

        public static void TerminalAbortsASendInFlight()
        {
            // Listens but never accepts or answers, so a send to 5182 gets no reply and would wait
            // for the 3000 ms Timeout that PointAt writes.
            var silent = new TcpListener(IPAddress.Loopback, 5182);
            silent.Start();
            try
            {
                QAStub.PointAt("http://localhost:5182/API/");
                string folder = NewAppFolder();
                ICSBridgeMain bridge = new CSBridgeMain();
                bridge.SetAppFolderPath(folder);
                bridge.AddMsgLogHasMsgQuery("SER-3", "T100", 0, "q");
                Thread.Sleep(500);
                bridge.Terminal();
                // Without the abort the send would time out 3 s after it started and be kept then.
                // Under Mono the abort may come back from AddMsgLog as a failed send, kept at once.
                Thread.Sleep(1000);
                // Counted about 1.5 s after the send began and again at about 4.5 s, past the
                // timeout; a rise would mean the aborted send was kept late.
                int keptSoon = Kept(folder).Length;
                Thread.Sleep(3000);
                Equal(keptSoon, Kept(folder).Length, "nothing kept after the timeout");
            }
            finally
            {
                silent.Stop();
                QAStub.PointAt(QAStub.ApiUrl);
            }
        }

        public static void AbortAfterTheRunEndsLeavesThePoolThreadsAlone()
        {
            var worker = new AbortableBackgroundWorker();
            var done = new ManualResetEvent(false);
            worker.RunWorkerCompleted += (s, e) => done.Set();
            worker.RunWorkerAsync();
            Check(done.WaitOne(5000), "run completed");
            // The pool threads, the one that ran the work among them, take other work.
            int aborted = 0;
            // Each of the 16 items sleeps 500 ms, so they are still running when Abort is called
            // 100 ms later; an abort that reached one is counted, through Interlocked since the
            // items run at once, and reset.
            var all = new CountdownEvent(16);
            for (int i = 0; i < 16; i++)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { Thread.Sleep(500); }
                    catch (ThreadAbortException) { Interlocked.Increment(ref aborted); Thread.ResetAbort(); }
                    finally { all.Signal(); }
                });
            }
            Thread.Sleep(100);
            worker.Abort();
            Check(all.Wait(10000), "other work done");
            Equal(0, aborted, "other work aborted");
        }
    }
}
