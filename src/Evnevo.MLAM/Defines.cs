namespace Evnevo.MLAM
{
    /// <summary>
    /// Request header names, OAuth and xAuth parameter keys and query keys for the web service; the
    /// strings must match the server's names exactly, since any change sends a parameter the server
    /// will not recognise.
    /// </summary>
    public static class Defines
    {
        #region WebAPI通信に関わる定義
        /// <summary>
        /// HTTPリクエスト認証ヘッダのキー
        /// </summary>
        public const string AuthHeadKey = "Authorization";
        /// <summary>
        /// HTTPリクエスト認証ヘッダのキー (旧)
        /// </summary>
        public const string WSSEHeadKey = "X-WSSE";
        /// <summary>
        /// HTTPリクエスト PostMethod
        /// </summary>
        public const string POSTMETHOD = "POST";
        /// <summary>
        /// HTTPリクエスト GetMethod
        /// </summary>
        public const string GETMETHOD = "GET";
        /// <summary>
        /// HTTPリクエスト認証ヘッダの親
        /// </summary>
        public const string HEADER = "OAuth ";

        /// <summary>
        /// OAuth 1.0 signing settings sent with each request; the signature method named here must
        /// be the algorithm actually used to compute oauth_signature, or the server rejects the
        /// signature.
        /// </summary>
        public const string SIGN_METHOD = "HMAC-SHA1";
        /// <summary>
        /// Sent as oauth_version; OAuth 1.0 is the only version this value names.
        /// </summary>
        public const string OAUTH_VERSION = "1.0";
        /// <summary>
        /// Sent as x_auth_mode with the user name and password, so a token is obtained directly
        /// from the credentials without a browser redirect.
        /// </summary>
        public const string XAUTH_MODE = "client_auth";

        /// <summary>
        /// oauth_consumer_key
        /// </summary>
        public const string PrmOauthComsumerKey = "oauth_consumer_key";
        /// <summary>
        /// oauth_nonce
        /// </summary>
        public const string PrmOauthNonce = "oauth_nonce";
        /// <summary>
        /// oauth_signature_method
        /// </summary>
        public const string PrmOauthSignMethod = "oauth_signature_method";
        /// <summary>
        /// oauth_timestamp
        /// </summary>
        public const string PrmOauthTimestp = "oauth_timestamp";
        /// <summary>
        /// oauth_token
        /// </summary>
        public const string PrmOauthToken = "oauth_token";
        /// <summary>
        /// oauth_version
        /// </summary>
        public const string PrmOauthVersion = "oauth_version";
        /// <summary>
        /// x_auth_mode
        /// </summary>
        public const string PrmXauthMode = "x_auth_mode";
        /// <summary>
        /// x_auth_password
        /// </summary>
        public const string PrmXauthPassword = "x_auth_password";
        /// <summary>
        /// x_auth_username
        /// </summary>
        public const string PrmXauthUserName = "x_auth_username";
        /// <summary>
        /// oauth_signature
        /// </summary>
        public const string PrmOauthSignature = "oauth_signature";
        /// <summary>
        /// oauth_token_secret
        /// </summary>
        public const string PrmTokenSecret = "oauth_token_secret";
        /// <summary>
        /// muid
        /// </summary>
        public const string PrmOauthMUID = "muid";
        /// <summary>
        /// domainid
        /// </summary>
        public const string PrmOauthDomainID = "domainid";
        /// <summary>
        /// expiretime
        /// </summary>
        public const string PrmOauthExpireTime = "expiretime";
        #endregion

        #region MLアカウント情報APIに関わる定義
        /// <summary>
        /// msid
        /// </summary>
        public const string PrmMsID = "msid";
        /// <summary>
        /// indcd
        /// </summary>
        public const string PrmIndstryCd = "indcd";
        /// <summary>
        /// comcd
        /// </summary>
        public const string PrmCmpnyCd = "comcd";
        /// <summary>
        /// bracd
        /// </summary>
        public const string PrmBrnchCd = "bracd";
        /// <summary>
        /// svccd
        /// </summary>
        public const string PrmSrvcCd = "svccd";
        #endregion

        #region 明細送付 請求確定通知に関わる定義
        /// <summary>
        /// logininfoSid
        /// </summary>
        public const string PrmLoginSid = "logininfoSid";
        /// <summary>
        /// gdsid
        /// </summary>
        public const string PrmGdSid = "gdsid";
        /// <summary>
        /// startdate
        /// </summary>
        public const string PrmStDate = "startdate";
        /// <summary>
        /// enddate
        /// </summary>
        public const string PrmEdDate = "enddate";
        /// <summary>
        /// settlemonth
        /// </summary>
        public const string PrmStlMnth = "settlemonth";
        /// <summary>
        /// settledate
        /// </summary>
        public const string PrmStlDate = "settledate";
        /// <summary>
        /// transkind
        /// </summary>
        public const string PrmTrnsKnd = "transkind";
        /// <summary>
        /// tmpgdsid
        /// </summary>
        public const string PrmTmpGdsSid = "tmpgdsid";
        #endregion
    };
}
