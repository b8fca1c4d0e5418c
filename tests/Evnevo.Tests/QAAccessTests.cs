/*
 * Calls QAAccessMain.AddMsgLog against the in-process QA stub and reads back the line the stub
 * logged. It checks the fields sent, the default serial sent for an empty one, and the false
 * result with a reason when the API answers an error or isn't there.
 */
using System.Linq;
using Evnevo.QAAccess;
using Evnevo.QAAccess.Common;
using static Evnevo.Tests.Runner;

namespace Evnevo.Tests
{
    public static class QAAccessTests
    {
        public static void AddMsgLogPostsTheLogWithAnEncryptedAddress()
        {
            QAStub.Start();
            QAStub.PointAt(QAStub.ApiUrl);
            string strRet;
            Check(new QAAccessMain().AddMsgLog("SER-100", "E100", 100, 1, out strRet, "answer=yes"), "sent: " + strRet);
            Equal("", strRet, "strRet");
            // The stub appends the line before it answers, so the line is already in the file when
            // AddMsgLog returns true.
            string line = QAStub.Received().Last();
            Check(line.Contains("S_SRAL_No=SER-100\tSymbol=E100\tMsgID=100\tLink=1\tAdr="), "fields arrived: " + line);
            Check(line.EndsWith("\tMsgQuery=answer=yes"), "query arrived: " + line);
            // Substring(4) drops the Adr= prefix; the rest must decrypt under the PassPhrase that
            // PointAt wrote into the config.
            string adr = line.Split('\t').First(f => f.StartsWith("Adr=")).Substring(4), err;
            Equal(MachineFingerprint.GetSha256Fingerprint(), Evnevo.PassProtect2.Decode.DecryptStringAES(adr, QAStub.PassPhrase, out err), "address under the set passphrase " + err);
        }

        public static void AddMsgLogWithoutSerialSendsTheDefaultSerial()
        {
            QAStub.Start();
            QAStub.PointAt(QAStub.ApiUrl);
            string strRet;
            Check(new QAAccessMain().AddMsgLog("", "W200", 200, 0, out strRet), "sent: " + strRet);
            Check(QAStub.Received().Last().Contains("S_SRAL_No=XXXX-XXXX-XXXXX-XXX\tSymbol=W200\tMsgID=200"), "default serial");
        }

        public static void ErrorAnswerOrNoServerGivesFalseAndTheReason()
        {
            QAStub.Start();
            string strRet;
            // The stub answers 404 to a POST on any path other than /API/QAMsgLog, so this URL
            // gets an error answer.
            QAStub.PointAt("http://localhost:5180/NoSuchApi/");
            Check(!new QAAccessMain().AddMsgLog("SER-100", "E100", 100, 1, out strRet), "error answer gives false");
            Check(strRet.Contains("404"), "error answer reason: " + strRet);
            QAStub.PointAt("http://localhost:5181/API/");
            Check(!new QAAccessMain().AddMsgLog("SER-100", "E100", 100, 1, out strRet), "no server gives false");
            Check(strRet != "", "no server reason");
            QAStub.PointAt(QAStub.ApiUrl);
        }
    }
}
