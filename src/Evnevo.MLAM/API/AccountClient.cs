/*
 * Fetches the account list with an OAuth 1.0 signed GET and maps the server's error reply to an
 * MLErrCode. GetAccounts builds the parameter set and asks RestClient.GetAuth for the
 * Authorization value. It sends the request through RestClient.Get and reads the XML error code
 * only when Get reports ServerError. The raw response body goes back in outdata whether or not the
 * call succeeded.
 */
using Evnevo.MLAM.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Evnevo.MLAM.API
{
    internal class AccountClient : RestClient
    {
        /// <summary>
        /// Server error code that becomes NGNoData; any other code in an error reply stays
        /// ServerError.
        /// </summary>
        private const string ErrNoData = "PD10101";

        private const string urlPath = "api/account/list";

        public AccountClient() : base(urlPath, "GET")
        {
            base.HeadKey = "Authorization";
        }
        /// <summary>
        /// Returns OK with the response text in outdata, or NGCreateAuth if signing fails. Get's
        /// own code comes back unchanged for failures other than ServerError, and ServerError
        /// covers exceptions such as a null token.
        /// </summary>
        public MLErrCode GetAccounts(Token token, string indcd, out string outdata, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            errLogMsg = string.Empty;
            outdata = string.Empty;
            try
            {
                NameValueCollection gets = HttpUtility.ParseQueryString(string.Empty);

                DateTime dt = DateTime.UtcNow;
                TimeSpan st = dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Whole seconds since the Unix epoch in UTC; the cast drops the fractional part.
                UInt32 timestamp = (UInt32)st.TotalSeconds;

                var oauthParams = new Dictionary<string, string>();
                // indcd goes into both the signed set and the query only when non-empty. Its key
                // comes before the oauth_ keys, which keeps the dictionary in ascending name order
                // because GetAuth signs it without sorting.
                if (!string.IsNullOrEmpty(indcd))
                {
                    oauthParams.Add("indcd", indcd);
                    gets["indcd"] = indcd;
                }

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
                string query = gets.ToString();
                string res = null;
                // outdata is set before the result is checked, so a caller also receives the error
                // XML when the call fails.
                rt = base.Get(query, base.HeadKey, strAuth, out res, out errLogMsg);
                outdata = res;
                if (rt != MLErrCode.OK)
                {
                    if (rt != MLErrCode.ServerError)
                    {
                        return rt;
                    }
                    string errCode = base.GetErrorCode(res);
                    if (errCode == ErrNoData)
                    {
                        rt = MLErrCode.NGNoData;
                    }
                    else
                    {
                        rt = MLErrCode.ServerError;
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
