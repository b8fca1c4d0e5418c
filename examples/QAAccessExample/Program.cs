using System;
using Evnevo.QAAccess;

namespace QAAccessExample
{
    /// <summary>
    /// Checks the network, opens the FAQ page and sends two message logs to the QA web API that
    /// Evnevo.QAAccess.config names (the stub on this machine).
    /// </summary>
    internal class Program
    {
        private static void Main()
        {
            QAAccessMain qa = new QAAccessMain();
            Console.WriteLine("IsNetworkAvailable: " + qa.IsNetworkAvailable());

            try
            {
                qa.OpenUrl("XXXX-1234-56789-ABC", "E100", 100);
                Console.WriteLine("OpenUrl: handed to the URL opener");
            }
            catch (Exception ex)
            {
                Console.WriteLine("OpenUrl: no URL opener here (" + ex.Message + ")");
            }

            string strRet;
            bool sent = qa.AddMsgLog("XXXX-1234-56789-ABC", "E100", 100, 1, out strRet);
            Console.WriteLine("AddMsgLog E100/100: {0} \"{1}\"", sent, strRet);
            sent = qa.AddMsgLog(null, "W200", 200, 0, out strRet, "answer=yes");
            Console.WriteLine("AddMsgLog W200/200 with query: {0} \"{1}\"", sent, strRet);
        }
    }
}
