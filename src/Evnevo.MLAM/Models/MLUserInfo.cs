namespace Evnevo.MLAM.Models
{
    /// <summary>
    /// Answer of api/user/autoregist, read by XmlSerializer.
    /// </summary>
    public class MLUserInfo
    {
        public UserInfo userInfo;
    }

    /// <summary>
    /// The registered user.
    /// </summary>
    public class UserInfo
    {
        public string userid;
    }

    /// <summary>
    /// Answer of api/user/autoupdate, read by XmlSerializer.
    /// </summary>
    public class MLUpdUserInfo
    {
        public UpdUserInfo userInfo;
    }

    /// <summary>
    /// The updated user.
    /// </summary>
    public class UpdUserInfo
    {
        public string userid;
    }

    /// <summary>
    /// Answer of api/sechash/refer, read by XmlSerializer.
    /// </summary>
    public class MLHashInfo
    {
        public string sechash;
    }

    /// <summary>
    /// Error answer of every API, read by XmlSerializer; errorCode is mapped to MLErrCode by each client.
    /// </summary>
    public class MLErrorInfo
    {
        public string errorCode;
    }
}
