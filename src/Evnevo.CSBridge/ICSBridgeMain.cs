/*
 * Declares the dual COM interface that CSBridgeMain implements; the interface and class GUIDs
 * identify them to COM clients, so they should stay fixed.
 */
using System.Runtime.InteropServices;

namespace Evnevo.CSBridge
{
    [Guid("1537BE5B-F865-4DC5-9311-3BEA20C06A9B")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICSBridgeMain
    {
        /// <summary>
        /// ネットワークを介して通信できるに疎通しているか
        /// </summary>
        /// <returns></returns>
        bool IsNetworkAvailable();

        void OpenUrl(string s_sral_no, string symbol, int msgid);

        bool AddMsgLog(string s_sral_no, string symbol, int msgid, int link, out string strRet);

        /// <summary>
        /// Must be called before a query send can fail or before SendPrevousLogToCloud.
        /// </summary>
        void SetAppFolderPath(string appPath);

        void AddMsgLogHasMsgQuery(string s_sral_no, string symbol, int msgid, string query);

        void SendPrevousLogToCloud();

        void Terminal();
    }
}
