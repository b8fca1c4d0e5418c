/*
 * Wraps the external encryption routine with the passphrase set in the config file (PassPhrase)
 * and turns its error-text result into exceptions.
 */
using System;
using System.Security.Cryptography;

/// <summary>パスワード/コード生成クラス</summary>
namespace Evnevo.QAAccess.Common
{
    /// <summary>パスワード/コード生成クラス</summary>
    internal static class PassProtect
    {
        /// <summary>デフォルトソルト</summary>
        private static string _cmnPass => new ConfigReader().PassPhrase;

        /// <summary>
        /// あいまい型AES暗号
        /// </summary>
        public static string EncryptStringAES(string source)
        {
            // Null is rejected up front, which is why callers substitute a default serial.
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            string strRet;
            //暗号化 パスフレーズは毎回変化
            string encStr = Evnevo.PassProtect2.Protect.EncryptStringAES(source, _cmnPass, out strRet);
            // A non-empty error text from the routine means the encryption failed, so it is raised
            // with a prefixed message.
            if (!String.IsNullOrEmpty(strRet))
            {
                throw new Exception("暗号化に失敗しました:" + strRet);
            }

            return encStr;
        }
    }
}
