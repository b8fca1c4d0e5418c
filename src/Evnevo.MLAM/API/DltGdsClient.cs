/*
 * Deletes one goods entry for a login info record through an OAuth 1.0 signed POST. DeleteGds puts
 * the goods id and the login info id into both the signed parameter set and the form body, and
 * gets the Authorization value from RestClient.GetAuth. It sends the request with RestClient.Post
 * and, when the server reports an error, maps its error code to a specific MLErrCode. No data from
 * a successful reply is returned; the result is the code alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Evnevo.MLAM.Models;

namespace Evnevo.MLAM.API
{
    internal class DltGdsClient : RestClient
    {
        /// <summary>
        /// PD10701 and PD10702 map to NGParamLid, PD10703 maps to NGParamGid and PD10709 maps to
        /// NGNoData. ErrDltGid has no branch of its own and, like any unknown code, stays
        /// ServerError.
        /// </summary>
        private const string ErrNotDef = "PD10701";
        private const string ErrNoLid = "PD10702";
        private const string ErrNoGid = "PD10703";
        private const string ErrDltGid = "PD10704";
        private const string ErrNoData = "PD10709";


        private const string urlPath = "api/goods/delete";


        public DltGdsClient() : base(urlPath, "POST") 
        {
            base.HeadKey = "Authorization";
        }

        /// <summary>
        /// Returns OK, NGCreateAuth when signing fails, Post's own code for failures other than
        /// ServerError (such as NGExpiredTime), a mapped code for server errors, or ServerError
        /// when anything throws, for example on a null token.
        /// </summary>
        public MLErrCode DeleteGds(Token token, int logininfosid, int gdsid, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            errLogMsg = string.Empty;
            try
            {
                // 現在時刻からUNIX時間を取得
                DateTime dt = DateTime.UtcNow;
                TimeSpan st = dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);    // UTCで1970/1/1からの秒数を含むTimeSpanオブジェクト
                // The cast to UInt32 keeps whole seconds and drops the fraction.
                UInt32 timestamp = (UInt32)st.TotalSeconds;


                // The two resource keys are added before the oauth_ keys, so the dictionary stays
                // in ascending name order for GetAuth, which signs pairs without sorting them.
                var oauthParams = new Dictionary<string, string>();
                // Keys are lowercased to "gdsid" and "logininfosid". The body below must use
                // the same names and values, or the signed set differs from what is sent.
                oauthParams.Add(Defines.PrmGdSid.ToLower(), gdsid.ToString());
                oauthParams.Add(Defines.PrmLoginSid.ToLower(), logininfosid.ToString());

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

                // The body is built separately from the signed dictionary, so any change here must
                // be mirrored in the signed dictionary above.
                List<string> prms = new List<string>();
                prms.Add(string.Format(_PRMFMT, "gdsid", gdsid));
                prms.Add(string.Format(_PRMFMT, Defines.PrmLoginSid.ToLower(), logininfosid));
                // Integer values need no URL encoding; the pairs are joined with & in the same
                // order as in the signed set.
                string body = string.Join("&", prms.ToArray());

                // 通信
                string res = null;
                // The POST goes to the bare endpoint URL, which is also the URL used in the
                // signature base string.
                rt = base.Post(null, base.HeadKey, strAuth, body, out res, out errLogMsg);
                if (rt != MLErrCode.OK)
                {
                    if (rt != MLErrCode.ServerError)
                    {
                        return rt;
                    }

                    string errCode = base.GetErrorCode(res);
                    if (errCode == ErrNotDef)
                    {
                        rt = MLErrCode.NGParamLid;
                    }
                    else if (errCode == ErrNoLid)
                    {
                        rt = MLErrCode.NGParamLid;
                    }
                    else if (errCode == ErrNoGid)
                    {
                        rt = MLErrCode.NGParamGid;
                    }
                    else if (errCode == ErrNoData)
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
