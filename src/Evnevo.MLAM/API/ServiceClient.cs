/*
 * Searches services with an OAuth 1.0 signed GET, filtered by up to four codes from BusinessInfo.
 * Each non-empty code goes into both the query string and the signed parameter set. GetAuth signs
 * the set, Get sends the request, and on ServerError the XML error code is mapped to a more
 * specific MLErrCode. outdata holds the raw response body even when the call fails.
 */
using Evnevo.MLAM.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Evnevo.MLAM.API
{
    internal class ServiceClient : RestClient
    {
        /// <summary>
        /// PD00501 maps to NGParamIndCd and PD00502 maps to NGNoData; any other code stays
        /// ServerError.
        /// </summary>
        private const string ErrNotDef = "PD00501";
        private const string ErrNoData = "PD00502";

        private const string urlPath = "api/search/service";

        public ServiceClient() : base(urlPath, "GET")
        {
            base.HeadKey = "Authorization";
        }

        /// <summary>
        /// bInfo and token are dereferenced without a null check. If either is null, the
        /// NullReferenceException is caught and returned as ServerError.
        /// </summary>
        public MLErrCode GetServices(Token token, BusinessInfo bInfo, out string outdata, out string errLogMsg)
        {
            errLogMsg = string.Empty;
            outdata = string.Empty;
            MLErrCode rt = MLErrCode.OK;
            try
            {
                NameValueCollection gets = HttpUtility.ParseQueryString(string.Empty);

                DateTime dt = DateTime.UtcNow;
                TimeSpan st = dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);    // UTCで1970/1/1からの秒数を含むTimeSpanオブジェクト
                UInt32 timestamp = (UInt32)st.TotalSeconds;

                var oauthParams = new Dictionary<string, string>();
                // bracd, comcd and indcd are added before the oauth_ keys and svccd after them, so
                // the keys stay in ascending name order for GetAuth, which signs without sorting.
                if (!string.IsNullOrEmpty(bInfo.bCode))
                {
                    oauthParams.Add("bracd", bInfo.bCode);
                    gets["bracd"] = bInfo.bCode;
                }
                if (!string.IsNullOrEmpty(bInfo.cCode))
                {
                    oauthParams.Add("comcd", bInfo.cCode);
                    gets["comcd"] = bInfo.cCode;
                }
                if (!string.IsNullOrEmpty(bInfo.iCode))
                {
                    oauthParams.Add("indcd", bInfo.iCode);
                    gets["indcd"] = bInfo.iCode;
                }

                oauthParams.Add("oauth_consumer_key", Settings.consumerKey);
                // The default Guid format gives a lowercase nonce that is fresh for each request.
                oauthParams.Add("oauth_nonce", System.Guid.NewGuid().ToString());
                oauthParams.Add("oauth_signature_method", "HMAC-SHA1");
                oauthParams.Add("oauth_timestamp", timestamp.ToString());
                oauthParams.Add("oauth_token", token.OAuthToken);
                oauthParams.Add("oauth_version", "1.0");

                if (!string.IsNullOrEmpty(bInfo.sCode))
                {
                    oauthParams.Add("svccd", bInfo.sCode);
                    gets["svccd"] = bInfo.sCode;
                }

                string strAuth = string.Empty;
                if (!base.GetAuth(token, oauthParams, out strAuth, out errLogMsg))
                {
                    return MLErrCode.NGCreateAuth;
                }

                // 通信
                string query = gets.ToString();
                string res = null;
                // The query is the URL-encoded pairs from the collection. With no codes it is
                // empty, and Get sends to the bare URL.
                rt = base.Get(query, base.HeadKey, strAuth, out res, out errLogMsg);
                outdata = res;
                if (rt != MLErrCode.OK)
                {
                    // NGExpiredTime and other codes that are not ServerError return as they are;
                    // only ServerError leads to parsing the error XML.
                    if (rt != MLErrCode.ServerError)
                    {
                        return rt;
                    }

                    string errCode = base.GetErrorCode(res);
                    if (errCode == ErrNoData)
                    {
                        rt = MLErrCode.NGNoData;
                    }
                    else if (errCode == ErrNotDef)
                    {
                        rt = MLErrCode.NGParamIndCd;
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
