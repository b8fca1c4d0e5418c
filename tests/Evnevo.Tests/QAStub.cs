using System.IO;
using System.Net;

namespace Evnevo.Tests
{
    /// <summary>
    /// Starts the QA web API stub in this process on a test port and points Evnevo.QAAccess.config,
    /// which ConfigReader reads beside Evnevo.QAAccess.dll, at the URL a test needs.
    /// </summary>
    internal static class QAStub
    {
        public const string ApiUrl = "http://localhost:5180/API/";
        public const string PassPhrase = "test-pass";
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "evnevo-tests-QAMsgLog.received.log");
        private static HttpListener listener;

        public static void Start()
        {
            if (listener == null)
            {
                File.Delete(LogFile);
                listener = QAWebApiStub.Program.Start(5180, LogFile);
            }
        }

        public static string[] Received()
        {
            return File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];
        }

        public static void PointAt(string apiUrl)
        {
            string config = Path.Combine(Path.GetDirectoryName(typeof(QAAccess.QAAccessMain).Assembly.Location), "Evnevo.QAAccess.config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
                + "<add key=\"Timeout\" value=\"3000\" /><add key=\"QAWebAPIUrl\" value=\"" + apiUrl + "\" />"
                + "<add key=\"PassPhrase\" value=\"" + PassPhrase + "\" />"
                + "</appSettings></configuration>");
        }
    }
}
