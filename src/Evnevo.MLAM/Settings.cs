namespace Evnevo.MLAM
{
    /// <summary>
    /// Process-wide connection settings shared by every caller in the process; they start as null
    /// and hold nothing until they are assigned, so requests built before that have no base URL,
    /// consumer key or consumer secret.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// アクセス先ベースURL
        /// </summary>
        public static string baseUrl;

        /// <summary>
        /// コンシューマキー
        /// </summary>
        public static string consumerKey;

        /// <summary>
        /// コンシューマシークレット
        /// </summary>
        public static string consumerSecret;
    }
}
