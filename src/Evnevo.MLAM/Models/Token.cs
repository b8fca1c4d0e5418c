namespace Evnevo.MLAM.Models
{
    /// <summary>
    /// Access token from GetToken: oauth_token and oauth_token_secret sign the later calls, and
    /// muid, domainid and expiretime are taken from the same answer.
    /// </summary>
    public class Token
    {
        public string OAuthToken { get; set; }

        public string OAuthTokenSecret { get; set; }

        public string MUID { get; set; }

        public string DomainID { get; set; }

        public string ExpireTime { get; set; }
    }
}
