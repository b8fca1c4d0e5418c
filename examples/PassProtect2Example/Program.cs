/*
 * Round-trips two strings through Protect.EncryptStringAES and Decode.DecryptStringAES with one
 * pass, printing each result with the error text from its out parameter. It then decrypts a fresh
 * cipher with a different pass.
 */
using System;
using Evnevo.PassProtect2;

namespace PassProtect2Example
{
    /// <summary>
    /// Encrypts two strings with a pass, decrypts them back, then shows what a wrong pass gives.
    /// </summary>
    internal class Program
    {
        private static void Main()
        {
            const string pass = "example-pass";
            // The second string adds non-ASCII characters and the symbols / + = to the round trip.
            foreach (string plain in new[] { "XXXX-1234-56789-ABC", "質問ログ / query=1+1" })
            {
                string errMsg;
                string cipher = Protect.EncryptStringAES(plain, pass, out errMsg);
                Console.WriteLine("encrypt \"{0}\" -> {1} (error: \"{2}\")", plain, cipher, errMsg);
                string back = Decode.DecryptStringAES(cipher, pass, out errMsg);
                Console.WriteLine("decrypt -> \"{0}\" (error: \"{1}\")", back, errMsg);
            }

            string wrongErr;
            string cipherText = Protect.EncryptStringAES("secret", pass, out wrongErr);
            // wrongErr is overwritten by the decrypt, so only the decrypt's error is printed.
            string wrong = Decode.DecryptStringAES(cipherText, "wrong-pass", out wrongErr);
            Console.WriteLine("decrypt with a wrong pass -> \"{0}\" (error: \"{1}\")", wrong, wrongErr);
        }
    }
}
