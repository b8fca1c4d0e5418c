/*
 * Front end for the host application: it checks network availability, opens the FAQ page in the
 * default browser, and posts a message-view record to the web API through MsgLog. Both the FAQ URL
 * and the log carry the serial number and the SHA-256 machine fingerprint, and a missing serial is
 * replaced by a fixed default.
 */
using System;
using System.Net.NetworkInformation;
using Evnevo.QAAccess.RestAccess;
using Evnevo.QAAccess.Common;
using System.Diagnostics;
using System.Web;
using System.Net;

/// <summary>
/// QAアクセスメインクラス
/// </summary>
namespace Evnevo.QAAccess
{
    public class QAAccessMain
    {
        #region プロパティ
        /// <summary>IPアドレス</summary>
        private IPAddress[] ipAddresses
        {
            get
            {
                return Dns.GetHostAddresses(Dns.GetHostName());
            }
        }
        #endregion プロパティ
        #region public関数                
        /// <summary>
        /// ネットワーク接続確認
        /// </summary>
        public bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// WebAppサイトを開く
        /// </summary>
        public void OpenUrl(string s_sral_no, string symbol, int msgid)
        {
            // A null or empty serial is replaced by the fixed default because
            // PassProtect.EncryptStringAES throws on null.
            s_sral_no = String.IsNullOrEmpty(s_sral_no) ? "XXXX-XXXX-XXXXX-XXX" : s_sral_no;
            // The app base URL comes from a new ConfigReader on each call. The serial and
            // fingerprint are encrypted and then URL-encoded so characters such as + or / survive
            // in the query string, and Process.Start passes the finished URL to the shell to open.
            Process.Start(string.Format(
                new ConfigReader().ECWebAPPUrl + "FAQ?S_SRAL_NO={0}&Symbol={1}&MsgID={2}&Adr={3}"
                , HttpUtility.UrlEncode(PassProtect.EncryptStringAES(s_sral_no))
                , HttpUtility.UrlEncode(symbol)
                , msgid
                , HttpUtility.UrlEncode(PassProtect.EncryptStringAES(_GetFingerprint())))
                );
        }
        /// <summary>
        /// メッセージログ登録
        /// </summary>
        public bool AddMsgLog(string s_sral_no, string symbol, int msgid, int link, out string strRet, string query=null)
        {
            MsgLog msgLog = new MsgLog();

            s_sral_no = string.IsNullOrEmpty(s_sral_no) ? "XXXX-XXXX-XXXXX-XXX" : s_sral_no;
            //ログデータ生成
            Models.MsgLogModel log = new Models.MsgLogModel
            {
                S_SRAL_No = s_sral_no,
                Symbol = symbol,
                MsgID = msgid.ToString(),
                Link = link,
                IPAddress = _GetFingerprint() ,
                MsgQuery = query
    };
            // Post catches failures during the request and reports them as false plus an error
            // message in strRet; errors raised while building MsgLog or the fingerprint are thrown
            // from here.
            return msgLog.Post(log, out strRet);
        }
        #endregion
        #region private関数
        /// <summary>
        /// マシンフィンガープリント取得
        /// </summary>
        private string _GetFingerprint()
        {
            return MachineFingerprint.GetSha256Fingerprint();
        }
        #endregion
    }
}
