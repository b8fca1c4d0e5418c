/*
 * Fetches the security hash record for the token's user with an OAuth 1.0 signed GET that carries
 * no query parameters. GetSecHash signs the six oauth_ values and sends the request through
 * RestClient.Get. On OK it deserializes the XML body into MLHashInfo; on ServerError it checks the
 * error code for the no-data case.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Evnevo.MLAM.Models;

namespace Evnevo.MLAM.API
{
    internal class HashReferClient : RestClient
    {
        private const string ErrNoData = "PD30101";


        private const string urlPath = "api/sechash/refer";

        public HashReferClient() : base(urlPath, "GET")
        {
            base.HeadKey = "Authorization";
        }

        /// <summary>
        /// hInfo is null on every non-OK return. It is set only when an OK reply deserializes.
        /// </summary>
        public MLErrCode GetSecHash(Token token, out MLHashInfo hInfo, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            errLogMsg = string.Empty;
            hInfo = null;
            try
            {
                DateTime dt = DateTime.UtcNow;
                TimeSpan st = dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);    // UTCで1970/1/1からの秒数を含むTimeSpanオブジェクト
                UInt32 timestamp = (UInt32)st.TotalSeconds;

                var oauthParams = new Dictionary<string, string>();
                Guid uuid = Guid.NewGuid();
                oauthParams.Add("oauth_consumer_key", Settings.consumerKey);
                oauthParams.Add("oauth_nonce", uuid.ToString().ToUpper());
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
                // An empty query makes Get use the bare endpoint URL, which matches the URL that
                // was signed.
                rt = base.Get(string.Empty, base.HeadKey, strAuth, out res, out errLogMsg);

                // 正常
                if (rt == MLErrCode.OK)
                {
                    XmlSerializer xs = new XmlSerializer(typeof(MLHashInfo));
                    // A body that is not MLHashInfo XML throws here, and the method then returns
                    // ServerError.
                    using (XmlReader reader = XmlReader.Create(new StringReader(res)))
                    {
                        hInfo = (MLHashInfo)(xs.Deserialize(reader));
                    }
                }
                else if (rt != MLErrCode.ServerError)
                {
                    return rt;
                }
                else
                {
                    string errCode = base.GetErrorCode(res);
                    // PD30101 becomes NGNoData; any other code leaves rt as ServerError.
                    if (errCode == ErrNoData)
                    {
                        rt = MLErrCode.NGNoData;
                    }
                }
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
