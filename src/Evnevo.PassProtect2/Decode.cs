/*
 * Reverses Protect.EncryptStringAES. It decodes the Base64 text, then decrypts it with Rijndael
 * using the key and IV cached per password in Common, deriving and caching them on first use.
 * Failures come back as an empty string with the message in errMsg.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;

namespace Evnevo.PassProtect2
{
	public class Decode
	{
		/// <summary>
		/// 復号化
		/// </summary>
		/// <param name="PrtcString">暗号化されたBase64文字列</param>
		/// <param name="sCommonPassword">共通鍵文字列</param>
		/// <param name="errMsg">戻り値（何かエラーがあった場合）</param>
		/// <returns></returns>
		public static string DecryptStringAES(string PrtcString, string sCommonPassword, out string errMsg)
		{
			string Dcdstring = null;
			RijndaelManaged rijndaelCSP = null;
			try
			{
				
				errMsg = string.Empty;
				
				// 復号化
				rijndaelCSP = new RijndaelManaged();

				byte[] CommonKey, CommonIV;
				// The lock makes the null check, the lookup and the insert one step, so two
				// threads using a new password cannot both create the dictionaries or race on the
				// same entry.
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
						// Each entry is added to both dictionaries in the same locked step, so a
						// key found here has a matching IV.
						CommonKey = Common.dicKey[sCommonPassword];
						CommonIV = Common.dicvector[sCommonPassword];
					}
					else
					{
						// Default RijndaelManaged sizes give 256/8 = 32 key bytes and 128/8 = 16
						// IV bytes. These must match Protect so that a password yields the same
						// pair in both.
						int iKeySize = rijndaelCSP.KeySize / 8; // 32byte * 8bit = 256bit
						int iVectorSize = rijndaelCSP.BlockSize / 8; // 16byte * 8bit = 128bit
						if (!Common.CreateKey(sCommonPassword, iKeySize, iVectorSize, out CommonKey, out CommonIV, out errMsg))
						{
							// Returning here still runs the finally block, and errMsg already
							// holds the message from CreateKey.
							return string.Empty; //暗号文はエラー
						}
						// 後の復号化作業用に鍵を保存
						Common.dicKey[sCommonPassword] = CommonKey;
						Common.dicvector[sCommonPassword] = CommonIV;
					}
				}


				// base64文字列をバイトの配列に復元する
				byte[] toDecryptArray = Convert.FromBase64String(PrtcString);
				
				// 復号用Decryptorの取得
				var decryptor = rijndaelCSP.CreateDecryptor(CommonKey, CommonIV);

				// CryptoStreamへ入力するMemoryStream
				using (var msDecrypt = new MemoryStream(toDecryptArray))
				{
					// 出力用CryptoStream
					using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
					{
						// 出力用StreamReader
						using (var sr = new StreamReader(csDecrypt))
						{
							// 出力用StreamReaderから復号化された文字列を取り出す
							Dcdstring = sr.ReadToEnd();
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Invalid Base64 or data that fails to decrypt ends up here. An empty return alone
				// also matches an encrypted empty string, so callers should test errMsg.
				errMsg = ex.Message;
				return string.Empty; //暗号文はエラー
			}
			finally
			{
				if (rijndaelCSP != null)
				{
					rijndaelCSP.Clear(); // キーをクリア
				}
			}

			return Dcdstring;
		}


	}
}
