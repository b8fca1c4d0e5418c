/*
 * Checks the AES string helpers: Protect.EncryptStringAES and Decode.DecryptStringAES round-trip a
 * text under the same pass, while a wrong pass or input that is not Base64 gives an empty result
 * with a non-empty err.
 */
using System.Linq;
using Evnevo.PassProtect2;
using static Evnevo.Tests.Runner;

namespace Evnevo.Tests
{
    public static class PassProtect2Tests
    {
        public static void RoundTripGivesThePlainTextBack()
        {
            string err;
            string cipher = Protect.EncryptStringAES("XXXX-1234-56789-ABC", "pass-1", out err);
            Equal("", err, "encrypt error");
            // Only shows the text was changed; the decrypt below is what proves it can be read
            // back.
            Check(cipher != "XXXX-1234-56789-ABC", "cipher text differs from plain text");
            Equal("XXXX-1234-56789-ABC", Decode.DecryptStringAES(cipher, "pass-1", out err), "decrypted");
            Equal("", err, "decrypt error");
        }

        public static void WrongPassGivesEmptyTextAndAnError()
        {
            string err;
            string cipher = Protect.EncryptStringAES("secret", "pass-1", out err);
            Equal("", Decode.DecryptStringAES(cipher, "pass-2", out err), "decrypted with wrong pass");
            Check(err != "", "wrong pass reports an error");
        }

        public static void BadBase64GivesEmptyTextAndAnError()
        {
            string err;
            Equal("", Decode.DecryptStringAES("not base64 !", "pass-1", out err), "decrypted bad input");
            Check(err != "", "bad Base64 reports an error");
        }
    
        public static void FirstUsesOfAPassAtOnceAllSucceed()
        {
            // Resetting Common.dicKey to null before four parallel encryptions with a pass not
            // used before makes all four start from that state at the same time; each must still
            // report an empty err.
            Common.dicKey = null;
            string[] errors = Enumerable.Range(0, 4).AsParallel().WithDegreeOfParallelism(4).Select(i =>
            {
                string err;
                Protect.EncryptStringAES("log " + i, "pass-at-once", out err);
                return err;
            }).ToArray();
            Check(errors.All(e => e == ""), "errors: " + string.Join(" | ", errors));
        }
    }
}
