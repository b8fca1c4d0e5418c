/*
 * Changes a user's password through a POST that uses a WSSE UsernameToken header rather than
 * OAuth. UpdateMlUser builds the password digest from a fresh nonce, the creation time and the
 * consumer secret, then posts the form body through RestClient.Post. It then either deserializes
 * the MLUpdUserInfo reply or maps the server's error code to an MLErrCode.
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
    internal class UpdMlUserClient : RestClient
    {
        /// <summary>
        /// X-WSSE header value; Username is filled with the consumer key, not with the user being
        /// updated.
        /// </summary>
        private const string reqHeadFmt = "UsernameToken Username={0}, PasswordDigest={1}, Created={2}, Nonce={3}";

        private const string reqBodyFmt = "userid={0}&oldpass={1}&newpass={2}";

        /// <summary>
        /// PD22001 maps to NGParamUser and PD22002 or PD22003 maps to NGUpdate; any other code
        /// stays ServerError. These codes are mapped differently in AddMlUserClient's registration
        /// call.
        /// </summary>
        private const string ErrParam = "PD22001";
        private const string ErrNoData = "PD22002";
        private const string ErrUpdate = "PD22003";

        private const string urlPath = "api/user/autoupdate";


        public UpdMlUserClient() : base(urlPath, "POST")
        {
            base.HeadKey = "X-WSSE";
        }

        /// <summary>
        /// userInfo starts as an empty MLUpdUserInfo holding an empty UpdUserInfo, so it is
        /// non-null on every return. It is replaced only by a successful deserialization.
        /// </summary>
        public MLErrCode UpdateMlUser(string userId, string oldPass, string newPass, out MLUpdUserInfo userInfo, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            userInfo = new MLUpdUserInfo();
            userInfo.userInfo = new UpdUserInfo();
            errLogMsg = string.Empty;

            try
            {
                string userName = Settings.consumerKey;

                // 更新

                string userSecret = Settings.consumerSecret;
                DateTime time = DateTime.UtcNow;
                // Format "u" gives yyyy-MM-dd HH:mm:ssZ in UTC, and the same text goes into both
                // the digest and the header.
                string created = time.ToString("u");

                Guid guid = System.Guid.NewGuid();
                string nonce = guid.ToString("N");
                // Digest input is the 32-hex-digit nonce text followed by created and the consumer
                // secret; the header carries the Base64 of its SHA-1 hash.
                string pwd = nonce + created + userSecret;
                byte[] byteArray = Encoding.UTF8.GetBytes(pwd);

                using (SHA1 sha1 = new SHA1CryptoServiceProvider())/*SHA1Managed　でも可*/
                {
                    byte[] calchash = sha1.ComputeHash(byteArray);
                    pwd = Convert.ToBase64String(calchash);
                }
                // The header's Nonce is the Base64 of the hex text's UTF-8 bytes, while the digest
                // hashed the hex text itself. The variable is overwritten, so this step must come
                // after the hash.
                byteArray = System.Text.Encoding.UTF8.GetBytes(nonce);
                nonce = Convert.ToBase64String(byteArray);

                string reqHead = string.Format(reqHeadFmt, userName, pwd, created, nonce);

                // ユーザ登録情報
                string reqBody = string.Format(reqBodyFmt, HttpUtility.UrlEncode(userId), HttpUtility.UrlEncode(oldPass), HttpUtility.UrlEncode(newPass));

                // 通信実行
                string res = string.Empty;
                // userid, oldpass and newpass are URL-encoded in the body so that an & or = inside
                // a password cannot split the fields.
                rt = base.Post(null, base.HeadKey, reqHead, reqBody, out res, out errLogMsg);

                // 正常
                if (rt == MLErrCode.OK)
                {
                    XmlSerializer xs = new XmlSerializer(typeof(MLUpdUserInfo));
                    using (XmlReader reader = XmlReader.Create(new StringReader(res)))
                    {
                        userInfo = (MLUpdUserInfo)(xs.Deserialize(reader));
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
                    else if (errCode == ErrNoData || errCode == ErrUpdate)
                    {
                        rt = MLErrCode.NGUpdate;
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
