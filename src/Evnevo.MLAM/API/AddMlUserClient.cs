/*
 * Registers a new user through a POST that uses a WSSE UsernameToken header instead of an OAuth
 * signature. AddMlUser derives the password digest from a fresh nonce, the current UTC time and
 * the consumer secret. It sends the user id and password as a form body via RestClient.Post and,
 * on success, deserializes the MLUserInfo XML reply. A ServerError reply is narrowed by its error
 * code into parameter, registration or duplicate-user failures.
 */
using Evnevo.MLAM.Models;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace Evnevo.MLAM.API
{
    internal class AddMlUserClient : RestClient
    {
        /// <summary>
        /// X-WSSE header value; Username is filled with the consumer key, and the other three
        /// fields come from values computed in AddMlUser.
        /// </summary>
        private const string reqHeadFmt = "UsernameToken Username={0}, PasswordDigest={1}, Created={2}, Nonce={3}";

        private const string reqBodyFmt = "userid={0}&password={1}";

        /// <summary>
        /// PD22001 maps to NGParamUser; PD22002, PD22003 and PD22005 map to NGRegister; PD22004
        /// maps to NGUserExist; any other code stays ServerError.
        /// </summary>
        private const string ErrParam = "PD22001";
        private const string ErrRegDtl = "PD22002"; 
        private const string ErrRegUsr = "PD22003";
        private const string ErrExist = "PD22004";
        private const string ErrRegist = "PD22005";



        private const string urlPath = "api/user/autoregist";


        public AddMlUserClient() : base(urlPath, "POST")
        {
            base.HeadKey = "X-WSSE";
        }
        /// <summary>
        /// userInfo is pre-filled with an empty MLUserInfo holding an empty UserInfo, so it is
        /// non-null on every return. It is replaced only by a successful deserialization.
        /// </summary>
        public MLErrCode AddMlUser(string userId, string userPass, out MLUserInfo userInfo, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            userInfo = new MLUserInfo();
            userInfo.userInfo = new UserInfo();
            errLogMsg = string.Empty;
            
            try
            {
                string userName = Settings.consumerKey;
                string userSecret = Settings.consumerSecret;
                DateTime time = DateTime.UtcNow;
                // Format "u" gives yyyy-MM-dd HH:mm:ssZ in UTC; this exact text is both hashed and
                // sent as Created.
                string created = time.ToString("u");

                Guid guid = System.Guid.NewGuid();
                string nonce = guid.ToString("N");
                // Digest input is the 32-hex-digit nonce text followed by created and the consumer
                // secret. The header carries the Base64 of its SHA-1 hash.
                string pwd = nonce + created + userSecret;
                byte[] byteArray = Encoding.UTF8.GetBytes(pwd);

                using (SHA1 sha1 = new SHA1CryptoServiceProvider())/*SHA1Managed　でも可*/
                {
                    byte[] calchash = sha1.ComputeHash(byteArray);
                    pwd = Convert.ToBase64String(calchash);
                }
                // The header's Nonce is the Base64 of the hex text's UTF-8 bytes, while the digest
                // above hashed the hex text itself. The nonce variable is overwritten, so the
                // digest must be computed first.
                byteArray = System.Text.Encoding.UTF8.GetBytes(nonce);
                nonce = Convert.ToBase64String(byteArray);

                string reqHead = string.Format(reqHeadFmt, userName, pwd, created, nonce);

                // ユーザ登録情報
                string reqBody = string.Format(reqBodyFmt, HttpUtility.UrlEncode(userId), HttpUtility.UrlEncode(userPass));

                // 通信実行
                string res = string.Empty;
                // The body URL-encodes userid and password so that an & or = inside them cannot
                // split the form fields. The POST goes to the bare endpoint URL.
                rt = base.Post(null, base.HeadKey, reqHead, reqBody, out res, out errLogMsg);

                // 正常
                if (rt == MLErrCode.OK)
                {
                    // Only an OK reply is parsed as MLUserInfo. A body that does not match that
                    // XML throws, which ends as ServerError with userInfo left as the empty
                    // default.
                    XmlSerializer xs = new XmlSerializer(typeof(MLUserInfo));
                    using (XmlReader reader = XmlReader.Create(new StringReader(res)))
                    {
                        userInfo = (MLUserInfo)(xs.Deserialize(reader));
                    }
                }
                else if (rt != MLErrCode.ServerError)
                {
                    // Codes such as NGExpiredTime return without the body being read.
                    return rt;
                }
                else
                {
                    string errCode = base.GetErrorCode(res);
                    if (errCode == ErrParam)
                    {
                        rt = MLErrCode.NGParamUser;
                    }
                    else if (errCode == ErrRegDtl || errCode == ErrRegist || errCode == ErrRegUsr)
                    {
                        rt = MLErrCode.NGRegister;
                    }
                    else if (errCode == ErrExist)
                    {
                        rt = MLErrCode.NGUserExist;
                    }
                    else
                    {
                        rt = MLErrCode.ServerError;
                    }
                }
            }
            catch (Exception ex)
            {
                rt = MLErrCode.ServerError;
                errLogMsg = ex.ToString();
            }

            return rt;
        }


    }
}
