/*
 * Holds the shared settings for REST calls: the constructor loads the API base URL and timeout
 * from ConfigReader, and subclasses append their path to _uri, build a query and call _Post.
 */
using Evnevo.QAAccess.Common;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Evnevo.QAAccess.RestAccess
{
    /// <summary>
    /// REST接続基盤クラス
    /// </summary>
    public class RestAccessBase
    {
        #region 定数
        /// <summary>URLクエリのキー</summary>
        protected const string _paramSSRALNo = "S_SRAL_No";
        protected const string _paramSymbol = "Symbol";
        protected const string _paramMsgID = "MsgID";
        protected const string _paramLink = "Link";
        protected const string _paramAdr = "Adr";
        protected const string _paramMsgQuery = "MsgQuery";
        #endregion 定数
        #region メンバ変数
        /// <summary>タイムアウト時間（ms）</summary>
        protected int _timeout;
        /// <summary>URI</summary>
        protected string _uri;
        /// <summary>属性</summary>
        protected NameValueCollection _params = new NameValueCollection();
        #endregion
        public RestAccessBase()
        {
            ConfigReader conf = new ConfigReader();
            _uri = conf.ECWebAPIUrl;
            _timeout = conf.Timeout;
        }
        #region protected関数
        protected void _Post(string query)
        {
            string encodedString = "={}";
            // The caller's data travels as the URL query string. UriBuilder adds the leading
            // question mark and replaces any query already present in _uri.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new UriBuilder(_uri) { Query = query }.Uri);
            req.Timeout = _timeout;
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must equal the number of bytes written, here the fixed body counted as
            // UTF-8, or writing the request fails.
            req.ContentLength = Encoding.GetEncoding("UTF-8").GetByteCount(encodedString);
            using (StreamWriter stream = new StreamWriter(req.GetRequestStream()))
            {
                stream.Write(encodedString);
            }
            // GetResponse throws WebException on an HTTP error status or a timeout, and that
            // exception reaches the caller; disposing the stream releases the connection.
            using (Stream stream = req.GetResponse().GetResponseStream())
            {
            }
        }
        #endregion
    }
}
