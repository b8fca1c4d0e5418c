/*
 * Encrypts a string with Rijndael under a password-derived key and IV and returns the ciphertext
 * as Base64. The text passes through a StreamWriter into a CryptoStream backed by a MemoryStream,
 * and the key material comes from the same locked per-password cache that Decode uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;


namespace Evnevo.PassProtect2
{
	public class Protect
	{
		/// <summary>
		/// AESで暗号化
		/// </summary>
		/// <param name="DcdString">暗号化されていない文字列</param>
		/// <param name="sCommonPassword">共通鍵文字列</param>
		/// <param name="errMsg">戻り値（何かエラーがあった場合）</param>
		/// <returns></returns>
		public static string EncryptStringAES(string DcdString, string sCommonPassword, out string errMsg)
		{
			string Prtcstring = null;
			RijndaelManaged rijndaelCSP = null;
			try
			{
				// AES暗号化 対称アルゴリズム
				errMsg = string.Empty;
				
				rijndaelCSP = new RijndaelManaged();

				byte[] CommonKey, CommonIV;
				lock (Common.LockObj)
				{
					if (Common.dicKey == null)
					{
						Common.dicKey = new Dictionary<string, byte[]>();
						Common.dicvector = new Dictionary<string, byte[]>();
					}

					// 2024/01/30→一回作成したキーと乱数は指定した鍵から作成したものを使い続ける。

					if (Common.dicKey.ContainsKey(sCommonPassword))
					{
						// Reusing the cached pair skips the 10000-iteration derivation on later
						// calls. Because the key and IV are fixed per password, equal plaintexts
						// give equal Base64 output.
						CommonKey = Common.dicKey[sCommonPassword];
						CommonIV = Common.dicvector[sCommonPassword];
					}
					else
					{
						int iKeySize = rijndaelCSP.KeySize / 8; // 32byte * 8bit = 256bit
						int iVectorSize = rijndaelCSP.BlockSize / 8; // 16byte * 8bit = 128bit
						if (!Common.CreateKey(sCommonPassword, iKeySize, iVectorSize, out CommonKey, out CommonIV, out errMsg))
						{
							return string.Empty; //暗号文はエラー
						}
						// 後の復号化作業用に鍵を保存
						Common.dicKey[sCommonPassword] = CommonKey;
						Common.dicvector[sCommonPassword] = CommonIV;
					}
				}

				// 暗号化用Encryptorの取得
				var encryptor = rijndaelCSP.CreateEncryptor(CommonKey, CommonIV);

				// 出力用MemoryStream
				using (var msEncrypt = new MemoryStream())
				{
					// 出力用CryptoStream
					using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
					{
						// 出力用StreamWriter
						using (var sw = new StreamWriter(csEncrypt))
						{
							// 出力用StreamWriterへ暗号化を行いたい文字列を出力
							sw.Write(DcdString);
						}
					}

					// ToArray runs only after the inner using blocks close. Disposing the writer
					// and CryptoStream flushes the final padded block, so reading earlier would
					// miss the tail of the ciphertext.
					Prtcstring = Convert.ToBase64String(msEncrypt.ToArray());
				}
			}
			catch(Exception ex)
			{
				errMsg = ex.Message;
				// A CreateKey failure also returns an empty string with errMsg set, so a non-empty
				// errMsg is how callers tell a failure apart.
				return string.Empty; //暗号文はエラー
			}
			finally
			{
				if (rijndaelCSP != null)
				{
					rijndaelCSP.Clear(); // キーをクリア
				}
			}
			return Prtcstring;
		}




	}
}
