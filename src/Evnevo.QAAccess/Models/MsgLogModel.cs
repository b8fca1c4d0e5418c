/*
 * Plain data carrier for one message-view log entry, passed from QAAccessMain to MsgLog.
 */
namespace Evnevo.QAAccess.Models
{
    /// <summary>
    /// メッセージログ用モデル
    /// </summary>
    public class MsgLogModel
    {
        public string S_SRAL_No;
        public string Symbol;
        public string MsgID;
        public int Link;
        public string IPAddress;
        public string MsgQuery;
    }
}
