/*
 * Exposes a COM object whose methods send message logs through QAAccessMain, mostly on background
 * workers so the caller gets control back at once. AddMsgLog starts a plain worker, while
 * AddMsgLogHasMsgQuery wraps its arguments in a LocalMsgLogModel and runs an
 * AbortableBackgroundWorker that stays in Workers until it completes. A query send that returns
 * false is appended to the CSV in the folder given to SetAppFolderPath, so that folder must be set
 * before such a failure or a resend. SendPrevousLogToCloud empties that CSV and queues each saved
 * entry again, and Terminal unhooks, aborts and disposes the workers still tracked.
 */
using Evnevo.CSBridge.Models;
using Evnevo.CSBridge.Utilities;
using Evnevo.QAAccess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Evnevo.CSBridge
{
    [Guid("AC808357-3AA9-4EB1-9F2D-32DF9EC5DE75")]
    [ProgId("Evnevo.CSBridge.4")]
    public class CSBridgeMain : ICSBridgeMain
    {
        /// <summary>
        /// Running query workers keyed by their hash code, so the completion handler can find and
        /// remove its own entry and Terminal can reach the rest; every read and write goes through
        /// LockObj because completions arrive on other threads.
        /// </summary>
        private Dictionary<int, AbortableBackgroundWorker> Workers = new Dictionary<int, AbortableBackgroundWorker>();

        private readonly object LockObj = new object();

        /// <summary>
        /// Guards LOCALMESSAGELOG.csv, which failed sends append to and SendPrevousLogToCloud empties.
        /// </summary>
        private readonly object CsvLockObj = new object();

        /// <summary>
        /// Folder holding LOCALMESSAGELOG.csv; it stays null until SetAppFolderPath, and building a
        /// CSVHelper with a null folder throws in Path.Combine.
        /// </summary>
        private string AppFolderPath { get; set; }

        public bool IsNetworkAvailable()
        {
            return new QAAccessMain().IsNetworkAvailable();
        }

        public void OpenUrl(string s_sral_no, string symbol, int msgid)
        {
            new QAAccessMain().OpenUrl(s_sral_no, symbol, msgid);
        }

        /// <summary>
        /// フスマッチハイパーリンクへのログを
        /// サーバーにログ送信（非同期で）
        /// RunWorkerを使用して非同期で実行
        /// </summary>
        /// <param name="s_sral_no"></param>
        /// <param name="symbol"></param>
        /// <param name="msgid"></param>
        /// <param name="link"></param>
        /// <param name="strRet"></param>
        /// <returns></returns>
        public bool AddMsgLog(string s_sral_no, string symbol, int msgid, int link, out string strRet)
        {
            strRet = string.Empty;

            // This worker is not put in Workers, so Terminal cannot abort it; the method returns
            // true as soon as the work is queued, whatever the send later returns, and strRet
            // stays empty.
            BackgroundWorker addMsgLogWorker = new BackgroundWorker();
            addMsgLogWorker.DoWork += _AddMsgLog_DoWork;

            addMsgLogWorker.RunWorkerAsync(new object[] { s_sral_no, symbol, msgid, link });

            return true;
        }

        /// <summary>
        /// Unpacks the arguments in the order AddMsgLog packed them; the casts fail if that order
        /// or the types change.
        /// </summary>
        private void _AddMsgLog_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] inArgs = (object[])e.Argument;
            string s_sral_no = (string)inArgs[0];
            string symbol = (string)inArgs[1];
            int msgid = (int)inArgs[2];
            int link = (int)inArgs[3];

            QAAccessMain qaAccess = new QAAccessMain();
            string strRet;
            e.Result = qaAccess.AddMsgLog(s_sral_no, symbol, msgid, link, out strRet, null);
        }

        /// <summary>
        /// クエスチョナリー回答内容を送信するためのログ送信
        /// 呼び出し元に制御が帰るのは速い
        /// 内部で直接ログを記録しない
        /// </summary>
        /// <param name="s_sral_no"></param>
        /// <param name="symbol"></param>
        /// <param name="msgid"></param>
        /// <param name="query"></param>
        public void AddMsgLogHasMsgQuery(string s_sral_no, string symbol, int msgid, string query)
        {
            LocalMsgLogModel newModel = new LocalMsgLogModel(s_sral_no, symbol, msgid, query);

            // Cancellation is enabled, but Terminal stops the work through Abort rather than
            // CancelAsync.
            AbortableBackgroundWorker newWorker = new AbortableBackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.DoWork += _AddMsg_DoWork;
            newWorker.RunWorkerCompleted += worker_RunWorkerCompleted;

            lock (LockObj)
            {
                // Registered before RunWorkerAsync so the entry exists before the completion
                // handler can try to remove it.
                Workers[newWorker.GetHashCode()] = newWorker;
            }

            newWorker.RunWorkerAsync(newModel);
        }

        /// <summary>
        /// Unhooks both handlers, drops the worker's entry and disposes it once its work has ended;
        /// exceptions are swallowed so cleanup never throws into the caller.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                worker.DoWork -= _AddMsg_DoWork;
                worker.RunWorkerCompleted -= worker_RunWorkerCompleted;

                lock (LockObj)
                {
                    Workers.Remove(worker.GetHashCode());
                }

                worker.Dispose();
                worker = null;
            }
            catch { }
        }

        /// <param name="model"></param>
        public void AddMsgLogHasMsgQuery(LocalMsgLogModel model)
        {
            // Same path as the string overload, but the model keeps the timestamp and flag it
            // already has, as when SendPrevousLogToCloud passes entries read back from the CSV.
            AbortableBackgroundWorker newWorker = new AbortableBackgroundWorker();
            newWorker.WorkerSupportsCancellation = true;
            newWorker.DoWork += _AddMsg_DoWork;
            newWorker.RunWorkerCompleted += worker_RunWorkerCompleted;

            lock (LockObj)
            {
                Workers[newWorker.GetHashCode()] = newWorker;
            }

            newWorker.RunWorkerAsync(model);
        }

        private void _AddMsg_DoWork(object sender, DoWorkEventArgs e)
        {
            LocalMsgLogModel model = e.Argument as LocalMsgLogModel;

            QAAccessMain qaAccess = new QAAccessMain();

            string strRet;
            // The link argument is passed as 0 for every query log.
            e.Result = qaAccess.AddMsgLog(model.S_SRAL_No, model.Symbol, model.MsgID, 0, out strRet, model.MsgQuery);

            // A log that could not be sent is kept in the app folder until SendPrevousLogToCloud.
            if (!(bool)e.Result)
            {
                // Read, append and rewrite happen in one lock so two failing workers do not
                // overwrite each other; with two kept entries, a third failure writes the header
                // plus three rows.
                lock (CsvLockObj)
                {
                    CSVHelper.CSVHelper csv = new CSVHelper.CSVHelper(AppFolderPath);
                    List<LocalMsgLogModel> kept = csv.ReadCSV();
                    kept.Add(model);
                    csv.WriteCSV(kept);
                }
            }
        }

        /// <param name="appPath"></param>
        public void SetAppFolderPath(string appPath)
        {
            AppFolderPath = appPath;
        }

        /// <summary>
        /// Takes the kept logs out of the CSV and sends each again; one that fails again is kept anew.
        /// </summary>
        public void SendPrevousLogToCloud()
        {
            List<LocalMsgLogModel> kept;
            // The file is read and reset to a header-only file inside the lock, then the lock is
            // released before resending, so workers that fail again can append, and the old
            // entries are not left in the file beside their new copies.
            lock (CsvLockObj)
            {
                CSVHelper.CSVHelper csv = new CSVHelper.CSVHelper(AppFolderPath);
                kept = csv.ReadCSV();
                csv.WriteCSV(new List<LocalMsgLogModel>());
            }

            foreach (LocalMsgLogModel model in kept)
            {
                AddMsgLogHasMsgQuery(model);
            }
        }

        /// <summary>
        /// Handlers are removed before Abort so the completion handler does not run for these
        /// workers, and the dictionary is cleared in one step instead; each worker has its own try
        /// so one failure does not stop the others.
        /// </summary>
        public void Terminal()
        {
            try
            {
                lock (LockObj)
                {
                    foreach (AbortableBackgroundWorker worker in Workers.Values)
                    {
                        try
                        {
                            worker.DoWork -= _AddMsg_DoWork;
                            worker.RunWorkerCompleted -= worker_RunWorkerCompleted;

                            // Abort targets the thread captured in OnDoWork; a worker that is no
                            // longer busy only needs disposing.
                            if (worker.IsBusy)
                            {
                                worker.Abort();
                            }

                            worker.Dispose();
                        }
                        catch { }
                    }
                    Workers.Clear();
                }
            }
            catch { }

        }
    }
}
