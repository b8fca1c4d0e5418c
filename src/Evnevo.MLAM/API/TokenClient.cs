/*
 * Builds the xAuth request for a user's access token and turns the answer into a Token. GetToken
 * collects the OAuth and x_auth parameters and has the base RestClient sign them into an
 * Authorization value with GetAuth. It then posts the x_auth values as a form body to
 * oauth/access_token and parses the form-encoded answer. A server error whose code is PD00101
 * becomes NGNoData, and any exception becomes ServerError with the exception text in errLogMsg.
 */
using Evnevo.MLAM.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Evnevo.MLAM.API
{
    /// <summary>
    /// Gets the user's access token by xAuth: an OAuth-signed POST to oauth/access_token with the
    /// user name and password, answered form-encoded.
    /// </summary>
    internal class TokenClient : RestClient
    {
        private const string ErrNoData = "PD00101";

        private const string urlPath = "oauth/access_token";

        /// <summary>
        /// The constructor fixes the path and POST for every call, and HeadKey is handed with the
        /// signature to Post below.
        /// </summary>
        public TokenClient() : base(urlPath, Defines.POSTMETHOD)
        {
            base.HeadKey = Defines.AuthHeadKey;
        }

        /// <summary>
        /// token is null unless the call returns OK. A user name and password that don't match give NGNoData.
        /// </summary>
        public MLErrCode GetToken(string userId, string password, out Token token, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            token = null;
            errLogMsg = string.Empty;
            try
            {
                // Seconds since the Unix epoch in UTC; the cast drops the fraction, so 90.7
                // seconds after the epoch gives 90.
                TimeSpan st = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                UInt32 timestamp = (UInt32)st.TotalSeconds;

                var oauthParams = new Dictionary<string, string>();
                oauthParams.Add(Defines.PrmOauthComsumerKey, Settings.consumerKey);
                // A new GUID per call gives each request its own nonce.
                oauthParams.Add(Defines.PrmOauthNonce, Guid.NewGuid().ToString().ToUpper());
                oauthParams.Add(Defines.PrmOauthSignMethod, Defines.SIGN_METHOD);
                oauthParams.Add(Defines.PrmOauthTimestp, timestamp.ToString());
                oauthParams.Add(Defines.PrmOauthVersion, Defines.OAUTH_VERSION);
                oauthParams.Add(Defines.PrmXauthMode, Defines.XAUTH_MODE);
                // The x_auth values go both into the signed parameters here and into the body
                // below, so the signature covers what is posted.
                oauthParams.Add(Defines.PrmXauthPassword, password);
                oauthParams.Add(Defines.PrmXauthUserName, userId);

                string strAuth = string.Empty;
                // If signing fails, nothing is sent and the caller gets NGCreateAuth, with
                // errLogMsg from GetAuth.
                if (!base.GetAuth(null, oauthParams, out strAuth, out errLogMsg))
                {
                    return MLErrCode.NGCreateAuth;
                }

                // The body carries the x_auth values URL-encoded; the server decodes them before checking the signature.
                List<string> prms = new List<string>();
                prms.Add(string.Format(_PRMFMT, Defines.PrmXauthMode, HttpUtility.UrlEncode(Defines.XAUTH_MODE)));
                prms.Add(string.Format(_PRMFMT, Defines.PrmXauthPassword, HttpUtility.UrlEncode(password)));
                prms.Add(string.Format(_PRMFMT, Defines.PrmXauthUserName, HttpUtility.UrlEncode(userId)));
                string body = string.Join("&", prms.ToArray());

                // 通信
                string res = null;
                rt = base.Post(null, base.HeadKey, strAuth, body, out res, out errLogMsg);
                if (rt == MLErrCode.OK)
                {
                    // Form-decodes the answer; a key missing from it leaves that Token field null,
                    // but a Token is still built whenever the call is OK.
                    NameValueCollection answer = HttpUtility.ParseQueryString(res);
                    token = new Token
                    {
                        OAuthToken = answer[Defines.PrmOauthToken],
                        OAuthTokenSecret = answer[Defines.PrmTokenSecret],
                        MUID = answer[Defines.PrmOauthMUID],
                        DomainID = answer[Defines.PrmOauthDomainID],
                        ExpireTime = answer[Defines.PrmOauthExpireTime]
                    };
                }
                else if (rt == MLErrCode.ServerError)
                {
                    // Any other error code, or none, leaves the result as ServerError.
                    string errCode = base.GetErrorCode(res);
                    if (errCode == ErrNoData)
                    {
                        rt = MLErrCode.NGNoData;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from signing, posting or parsing returns ServerError with the full
                // exception text; token is still null, because it is assigned last.
                errLogMsg = ex.ToString();
                rt = MLErrCode.ServerError;
            }
            return rt;
        }
    }
}
