/*
 * Deletes the user tied to the given OAuth token through a signed POST that has no body.
 * DeleteMlUser signs only the six oauth_ parameters with RestClient.GetAuth. It returns
 * RestClient.Post's code directly and never reads a server error code from the reply.
 */
using Evnevo.MLAM.Models;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evnevo.MLAM.API
{
    internal class DltUserClient : RestClient
    {
        private const string ErrDelete = "PD20801";

        private const string urlPath = "api/user/delete";

        public DltUserClient() : base(urlPath, "POST")
        {
            base.HeadKey = "Authorization";
        }

        /// <summary>
        /// Returns OK, NGCreateAuth, NGExpiredTime or ServerError as signing and Post report them.
        /// ServerError also covers any exception, including one from a null token.
        /// </summary>
        public MLErrCode DeleteMlUser(Token token, out string errLogMsg)
        {
            errLogMsg = string.Empty;
            MLErrCode rt = MLErrCode.OK;
            try
            {
                // 現在時刻からUNIX時間を取得
                DateTime dt = DateTime.UtcNow;
                TimeSpan st = dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);    // UTCで1970/1/1からの秒数を含むTimeSpanオブジェクト
                UInt32 timestamp = (UInt32)st.TotalSeconds;

                var oauthParams = new Dictionary<string, string>();
                oauthParams.Add("oauth_consumer_key", Settings.consumerKey);
                // The default Guid format gives a lowercase, hyphenated nonce that is fresh for
                // each request.
                oauthParams.Add("oauth_nonce", System.Guid.NewGuid().ToString());
                oauthParams.Add("oauth_signature_method", "HMAC-SHA1");
                oauthParams.Add("oauth_timestamp", timestamp.ToString());
                oauthParams.Add("oauth_token", token.OAuthToken);
                oauthParams.Add("oauth_version", "1.0");

                string strAuth = string.Empty;
                if (!base.GetAuth(token, oauthParams, out strAuth, out errLogMsg))
                {
                    return MLErrCode.NGCreateAuth;
                }

                // 通信
                string res = null;
                // A null body is sent with a Content-Length of 0, and the response text in res is
                // discarded.
                rt = base.Post(null, base.HeadKey, strAuth, null, out res, out errLogMsg);
            }
            catch (Exception ex)
            {
                errLogMsg = ex.ToString();
                rt = MLErrCode.ServerError;
            }
            return rt;
        }
    }
}
