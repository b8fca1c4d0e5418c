/*
 * Derives a machine identifier and caches it in a static field. It joins the registry MachineGuid
 * with the WMI product UUID, baseboard serial and processor ID, then hashes the result with
 * SHA-256 into lowercase hex. When none of these can be read, it falls back to a GUID kept in a
 * file under the common application data folder. Double-checked locking ensures concurrent first
 * calls compute the value only once, and ClearCache forces a recompute on the next call.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Evnevo.QAAccess.Common
{
    /// <summary>
    /// マシンフィンガープリントを生成するクラス
    /// </summary>
    public static class MachineFingerprint
    {
        #region キャッシュ

        private static string _cachedFingerprint = null;
        private static readonly object _lockObject = new object();

        #endregion

        #region Public メソッド

        /// <summary>
        /// マシンフィンガープリント（SHA256）を取得
        /// キャッシュされた値がある場合はそれを返す
        /// </summary>
        public static string GetSha256Fingerprint()
        {
            // キャッシュがあれば返す
            if (_cachedFingerprint != null)
                return _cachedFingerprint;

            // スレッドセーフに計算
            lock (_lockObject)
            {
                // The cache is checked again inside the lock because another thread may have
                // filled it while this one was waiting.
                if (_cachedFingerprint != null)
                    return _cachedFingerprint;

                _cachedFingerprint = _ComputeFingerprint();
                return _cachedFingerprint;
            }
        }

        /// <summary>
        /// キャッシュをクリア（テスト用など）
        /// </summary>
        public static void ClearCache()
        {
            lock (_lockObject)
            {
                _cachedFingerprint = null;
            }
        }

        #endregion

        #region Private メソッド

        /// <summary>
        /// フィンガープリントを計算
        /// </summary>
        private static string _ComputeFingerprint()
        {
            // Each missing source becomes empty rather than null, so the concatenation still works
            // with whatever was found.
            string machineGuid = GetMachineGuid() ?? string.Empty;
            string uuid = GetWmiProperty("Win32_ComputerSystemProduct", "UUID") ?? string.Empty;
            string board = GetWmiProperty("Win32_BaseBoard", "SerialNumber") ?? string.Empty;
            string cpu = GetWmiProperty("Win32_Processor", "ProcessorId") ?? string.Empty;

            string rawFingerprint = machineGuid + uuid + board + cpu;

            // システム情報が全く取得できない場合、ローカルファイルからGUIDを取得または生成
            if (string.IsNullOrEmpty(rawFingerprint))
            {
                // This branch runs only when all four sources failed or were empty. The file
                // persists across runs so the identifier stays the same after a restart, and its
                // text is returned as is, without hashing.
                string fileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evnevo");
                Directory.CreateDirectory(fileFolder);
                string fileName = Path.Combine(fileFolder, "machine_fingerprint_guid.dat");

                // 既存のGUID/UUIDファイルがあれば読み込み
                if (File.Exists(fileName))
                {
                    rawFingerprint = File.ReadAllText(fileName).Trim();
                }
                else
                {
                    // なければ新規にGUID生成して書き込み
                    rawFingerprint = Guid.NewGuid().ToString();
                    File.WriteAllText(fileName, rawFingerprint);
                }

                return rawFingerprint;
            }

            // SHA256で16進文字列化
            byte[] inputBytes = Encoding.UTF8.GetBytes(rawFingerprint);
            using (SHA256 sha = SHA256.Create())
            {
                // BitConverter gives dash-separated pairs such as A1-B2; removing the dashes and
                // lowering the case yields 64 hex characters for the 32-byte hash.
                return BitConverter.ToString(sha.ComputeHash(inputBytes))
                                   .Replace("-", "")
                                   .ToLower();
            }
        }

        /// <summary>
        /// レジストリからMachineGuidを取得
        /// </summary>
        private static string GetMachineGuid()
        {
            try
            {
                // The 64-bit registry view is opened explicitly so that a 32-bit process on 64-bit
                // Windows reads the real key rather than the redirected one. Any error yields
                // null.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (key == null) return null;
                    return key.GetValue("MachineGuid") as string;
                }
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// WMIからプロパティ値を取得
        /// </summary>
        private static string GetWmiProperty(string wmiClass, string propertyName)
        {
            try
            {
                string result = null;
                var mc = new System.Management.ManagementClass(wmiClass);
                foreach (System.Management.ManagementObject mo in mc.GetInstances())
                {
                    try
                    {
                        // An unknown property name throws, which the inner catch swallows, and the
                        // object is still disposed in the finally block.
                        var value = mo.Properties[propertyName]?.Value;
                        if (value != null)
                        {
                            result = value.ToString();
                        }
                    }
                    catch { }
                    finally
                    {
                        mo.Dispose();
                    }
                    // The loop stops at the first instance with a non-empty value; for example,
                    // with two processors the first one's ID is used.
                    if (!string.IsNullOrEmpty(result))
                        break;
                }
                mc.Dispose();
                return result;
            }
            catch
            {
                return null;
            }
        }
        #endregion
    }
}
