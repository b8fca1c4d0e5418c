/*
 * Builds the form-encoded message log query and sends it to the QAMsgLog endpoint through the base
 * class POST, turning any failure into a false result with an error text.
 */
using Evnevo.QAAccess.Common;
using Evnevo.QAAccess.Models;
using System;
using System.Net;
using System.Web;

namespace Evnevo.QAAccess.RestAccess
{
    /// <summary>メッセージログ登録</summary>
    public class MsgLog : RestAccessBase
    {
        public MsgLog()
        {
            _uri += "QAMsgLog/";
        }
        /// <summary>
        /// POST
        /// </summary>
        /// <param name="log">ログデータ</param>
        /// <param name="strRet">エラー</param>
        public bool Post(MsgLogModel log, out string strRet)
        {
            strRet = string.Empty;
            try
            {
                _params.Clear();
                //データ
                string data = HttpUtility.UrlEncode(_paramSSRALNo) + "=" + HttpUtility.UrlEncode(log.S_SRAL_No);
                data += "&" + HttpUtility.UrlEncode(_paramSymbol) + "=" + HttpUtility.UrlEncode(log.Symbol);
                data += "&" + HttpUtility.UrlEncode(_paramMsgID) + "=" + HttpUtility.UrlEncode(log.MsgID);
                data += "&" + HttpUtility.UrlEncode(_paramLink) + "=" + HttpUtility.UrlEncode(log.Link.ToString());
                // Only the fingerprint is encrypted here, and the serial goes as plain text,
                // whereas OpenUrl encrypts both.
                data += "&" + HttpUtility.UrlEncode(_paramAdr) + "=" + HttpUtility.UrlEncode(PassProtect.EncryptStringAES(log.IPAddress));
                data += "&" + HttpUtility.UrlEncode(_paramMsgQuery) + "=" + HttpUtility.UrlEncode(log.MsgQuery);

                _Post(data);

                return true;
            }
            catch (Exception ex)
            {
                strRet = ex.Message;
            }
            return false;
        }
    }
}
