/*
 * Lists records from the meisai endpoint with an OAuth 1.0 signed GET, filtered by the optional
 * fields of MeisaiCondInfo. Each filter above zero is written to both the query string and the
 * signed parameter set with identical text. GetAuth builds the Authorization value, Get sends the
 * request, and on ServerError the error code is mapped to NGNoData or NGParamLid. The response
 * body is returned in outdata with two dash characters swapped for full-width forms.
 */
using Evnevo.MLAM.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Evnevo.MLAM.API
{
    internal class MeisaiClient : RestClient
    {
        /// <summary>
        /// PD10202 and PD10203 map to NGNoData and PD10201 maps to NGParamLid; any other code stays
        /// ServerError.
        /// </summary>
        private const string ErrNotDef = "PD10201";
        private const string ErrNoDataLid = "PD10202"; 
        private const string ErrNoDataGid = "PD10203";


        private const string urlPath = "api/meisai/list";

        public MeisaiClient() : base(urlPath, "GET")
        {
            base.HeadKey = "Authorization";
        }
        /// <summary>
        /// A null cInfo sends no filters. A null token throws and is returned as ServerError from
        /// the catch.
        /// </summary>
        public MLErrCode GetMeisai(Token token, MeisaiCondInfo cInfo, out string outdata, out string errLogMsg)
        {
            outdata = "";
            MLErrCode rt = MLErrCode.OK;
            errLogMsg = string.Empty;
            try
            {

                NameValueCollection gets = HttpUtility.ParseQueryString(string.Empty);

                DateTime dt = DateTime.UtcNow;
                TimeSpan st = dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);    // UTCで1970/1/1からの秒数を含むTimeSpanオブジェクト
                UInt32 timestamp = (UInt32)st.TotalSeconds;

                var oauthParams = new Dictionary<string, string>();

                // Zero or negative values leave a filter out. enddate, gdsid and the login key are
                // added before the oauth_ block and the rest after it, so keys stay in ascending
                // name order for GetAuth, which does not sort.
                if (cInfo != null && cInfo.enddate > 0)
                {
                    gets["enddate"] = (cInfo.enddate).ToString();
                    oauthParams.Add("enddate", cInfo.enddate.ToString());
                }
                if (cInfo != null && cInfo.gdsid>0)
                {
                    gets["gdsid"] = cInfo.gdsid.ToString();
                    oauthParams.Add("gdsid", cInfo.gdsid.ToString());
                }
                string lId = Defines.PrmLoginSid.ToLower();
                if (cInfo != null && cInfo.logininfoSid > 0)
                {
                    gets[lId] = cInfo.logininfoSid.ToString();
                    oauthParams.Add(lId, cInfo.logininfoSid.ToString());
                }

                Guid uuid = Guid.NewGuid();
                oauthParams.Add("oauth_consumer_key", Settings.consumerKey);
                oauthParams.Add("oauth_nonce", uuid.ToString().ToUpper());
                oauthParams.Add("oauth_signature_method", "HMAC-SHA1");
                oauthParams.Add("oauth_timestamp", timestamp.ToString());
                oauthParams.Add("oauth_token", token.OAuthToken);
                oauthParams.Add("oauth_version", "1.0");

                if (cInfo != null && cInfo.settledate > 0)
                {
                    gets["settledate"] = cInfo.settledate.ToString();
                    oauthParams.Add("settledate", cInfo.settledate.ToString());
                }
                if (cInfo != null && cInfo.settlemonth > 0)
                {
                    // settlemonth is read as YYYYMM. For example, 123405 / 100 gives 1234 and
                    // 123405 % 100 gives 5, producing "1234年5月分" with no zero padding on the
                    // month.
                    string strSettleMonth = string.Format("{0}年{1}月分", cInfo.settlemonth / 100, cInfo.settlemonth % 100);
                    gets["settlemonth"] = strSettleMonth;
                    oauthParams.Add("settlemonth", strSettleMonth);
                }
                if (cInfo != null && cInfo.startdate > 0)
                {
                    gets["startdate"] = cInfo.startdate.ToString();
                    oauthParams.Add("startdate", cInfo.startdate.ToString());
                }

                if (cInfo != null && cInfo.transkind > 0)
                {
                    gets["transkind"] = cInfo.transkind.ToString();
                    oauthParams.Add("transkind", cInfo.transkind.ToString());
                }

                string strAuth = string.Empty;
                if (!base.GetAuth(token, oauthParams, out strAuth, out errLogMsg))
                {
                    return MLErrCode.NGCreateAuth;
                }

                // 通信
                string query = gets.ToString();
                string res = null;
                // The collection from ParseQueryString renders URL-encoded pairs joined by &. With
                // no filters the query is empty, and Get uses the bare URL.
                rt = base.Get(query, HeadKey, strAuth, out res, out errLogMsg);
                outdata = res;
                // Only outdata is changed here; res stays raw for GetErrorCode below. Get never
                // returns a null result, so these Replace calls are safe to reach on errors too.
                outdata = outdata.Replace("—", "―").Replace("−", "－"); //  全角変換
                if (rt != MLErrCode.OK)
                {
                    // Codes such as NGExpiredTime return here, after outdata has already been set.
                    if (rt != MLErrCode.ServerError)
                    {
                        return rt;
                    }

                    string errCode = base.GetErrorCode(res);
                    if (errCode == ErrNoDataLid || errCode == ErrNoDataGid)
                    {
                        rt = MLErrCode.NGNoData;
                    }
                    else if (errCode == ErrNotDef)
                    {
                        rt = MLErrCode.NGParamLid;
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
