/*
 * Derives an AES key and IV from a password with Rfc2898DeriveBytes (PBKDF2, 10000 iterations,
 * constant salt) and holds the static per-password caches of those values. Protect and Decode fill
 * the caches under LockObj.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Evnevo.PassProtect2
{
	public class Common
	{
		public static Dictionary<string, byte[]> dicKey
		{
			get;
			set;
		}

		public static Dictionary<string, byte[]> dicvector
		{
			get;
			set;
		}

		/// <summary>
		/// Guards dicKey and dicvector, which encryption and decryption on any thread read and fill.
		/// </summary>
		internal static readonly object LockObj = new object();

		public static bool CreateKey(string sCommonPassword, int iCommonKeySize, int iVectorSize, out byte[] CommonKey, out byte[] CommonIV, out string errMsg)
		{
			CommonKey = null;
			CommonIV = null;
			errMsg = string.Empty;

			try
			{
				
				// 共通鍵を作成する
				byte[] bKeySalt = new UTF8Encoding().GetBytes("SALT_PLACEHOLDER"); // 塩を作成
				var deriveBytes = new Rfc2898DeriveBytes(sCommonPassword, bKeySalt); // Rfc2898DeriveBytesへ入力値と塩を設定
				deriveBytes.IterationCount = 10000; // ハッシュ計算を行う繰り返し回数

				// Rfc2898DeriveBytesから指定した長さのハッシュ値を取得
				CommonKey = deriveBytes.GetBytes(iCommonKeySize);
				// The IV comes from the same derived stream right after the key, so with a 32-byte
				// key and a 16-byte IV it is output bytes 33 to 48. Swapping these two calls would
				// change both values and break decryption of existing ciphertext.
				CommonIV = deriveBytes.GetBytes(iVectorSize);
			}
			catch (Exception ex)
			{
				errMsg = ex.Message;
				return false;
			}
			return true;
		}
	}
}
