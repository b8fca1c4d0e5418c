/*
 * Holds one message log entry, built either for a new send or from a stored CSV row.
 */
using Evnevo.CSBridge.Utilities;
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Evnevo.CSBridge.Models
{
    [ComVisible(false)]
    public class LocalMsgLogModel
    {
        public string TimeStamp { get; set; }

        public bool IsSouSa { get; set; }

        public string S_SRAL_No { get; set; }

        public string Symbol { get; set; }

        public int MsgID { get; set; }

        public string MsgQuery { get; set; }

        public LocalMsgLogModel(string _sral, string _symbol, int _msgId, string _msg)
        {
            // Formatted in the invariant culture with a 12-hour clock and AM or PM, as "yyyy-MM-dd
            // hh:mm:ss tt".
            this.TimeStamp = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt", CultureInfo.InvariantCulture);
            // The flag is derived from the id: msgId 0 gives true, and 12 gives false.
            this.IsSouSa = _msgId == 0;
            this.S_SRAL_No = _sral;
            this.Symbol = _symbol;
            this.MsgID = _msgId;
            this.MsgQuery = _msg;
        }

        /// <summary>
        /// Restores every field as stored, so a resent entry keeps its first timestamp and flag
        /// instead of getting new ones.
        /// </summary>
        public LocalMsgLogModel(string _time, bool _isSousa, string _sral, string _symbol, int _msgId, string _msg)
        {
            this.TimeStamp = _time;
            this.IsSouSa = _isSousa;
            this.S_SRAL_No = _sral;
            this.Symbol = _symbol;
            this.MsgID = _msgId;
            this.MsgQuery = _msg;
        }
    }
}
