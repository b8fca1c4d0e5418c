/*
 * Shared HTTP plumbing for the API clients. Each subclass passes its path and verb to the
 * constructor and sets HeadKey, then calls GetAuth to sign, Get or Post to send, and GetErrorCode
 * to read an error reply. The endpoint URL is fixed at construction and serves both as the request
 * address and as the URL part of the OAuth signature. Get and Post turn a WebException into an
 * MLErrCode and still return the response body for HTTP error statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using Evnevo.MLAM.Models;

namespace Evnevo.MLAM.API
{
    internal class RestClient
    {
        protected const string _HEADFMT = "{0}=\"{1}\"";
        /// <summary>
        /// One key=value pair, used both for the signed parameter string and for form bodies.
        /// </summary>
        protected const string _PRMFMT = "{0}={1}";

        /// <summary>
        /// Name of the credential header; each subclass sets it in its constructor and passes it
        /// back into Get or Post.
        /// </summary>
        protected string HeadKey { get; set; }
        protected string CallApi { get { return callApi; } }
        private string Method { get; set; }

        private string callApi = string.Empty;

        /// <summary>
        /// The path is appended after a single slash, so a baseUrl that ends in a slash yields a
        /// double slash. method is used only as the verb in the signature base string; Get and Post
        /// set the request verb themselves.
        /// </summary>
        public RestClient(string urlPath, string method)
        {
            // 呼び出しURLを作る
            this.callApi = Settings.baseUrl + "/" + urlPath;
            this.Method = method;
        }
        /// <summary>
        /// Builds an OAuth 1.0 HMAC-SHA1 Authorization value. The key is consumerSecret + "&amp;" +
        /// the token secret, with nothing after the &amp; when the token has no secret. The base
        /// string is the escaped Method, the escaped CallApi and the escaped parameter list joined
        /// by &amp;, for example GET&amp;&lt;escaped
        /// URL&gt;&amp;indcd%3D...%26oauth_consumer_key%3D.... Returns false with the exception
        /// text if any step throws.
        /// </summary>
        protected bool GetAuth(Token token, Dictionary<string, string> dicSignature, out string header, out string errLogMsg)
        {
            header = string.Empty;
            errLogMsg = string.Empty;
            try
            {
                // 署名作るための秘密鍵を作る
                // <consumer_secret>&<token_secret>
                string hmac_str = Settings.consumerSecret + "&";
                if (token != null && !string.IsNullOrEmpty(token.OAuthTokenSecret))
                {
                    hmac_str += token.OAuthTokenSecret;
                }

                List<string> lstHeader = new List<string>();
                lstHeader.Add(Uri.EscapeDataString(this.Method));
                lstHeader.Add(Uri.EscapeDataString(this.CallApi));

                // パラメータの作成
                StringBuilder prmBlder = new StringBuilder();
                // Pairs are joined in the order the dictionary enumerates them, and values are not
                // escaped one by one. Nothing is sorted here, so callers add their keys in
                // ascending name order.
                int prmCnt = 0;
                foreach (KeyValuePair<string, string> prm in dicSignature)
                {
                    if (prmCnt > 0)
                    {
                        prmBlder.Append("&");
                    }
                    prmBlder.Append(string.Format(_PRMFMT, prm.Key, prm.Value));
                    ++prmCnt;
                }
                // The whole parameter string is escaped once as the third part of the base string,
                // which turns = into %3D and & into %26.
                lstHeader.Add(Uri.EscapeDataString(prmBlder.ToString()));

                //署名の作成
                string hmac_txt = string.Join("&", lstHeader.ToArray());
                lstHeader.Clear();

                string signature = string.Empty;
                using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(hmac_str)))
                {
                    byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(hmac_txt));

                    // The Base64 digest is percent-escaped so that +, / and = are carried safely
                    // inside the quoted header value.
                    signature = Uri.EscapeDataString(Convert.ToBase64String(hash));
                }

                // AuthorizationHTTPヘッダフィールドの作成
                lstHeader.Add(string.Format(_HEADFMT, "oauth_consumer_key", dicSignature["oauth_consumer_key"]));
                // Each oauth_ key read from dicSignature here must exist; a missing one throws
                // KeyNotFoundException, and GetAuth returns false.
                lstHeader.Add(string.Format(_HEADFMT, "oauth_nonce", dicSignature["oauth_nonce"]));
                lstHeader.Add(string.Format(_HEADFMT, "oauth_signature_method", dicSignature["oauth_signature_method"]));
                lstHeader.Add(string.Format(_HEADFMT, "oauth_timestamp", dicSignature["oauth_timestamp"]));
                lstHeader.Add(string.Format(_HEADFMT, "oauth_version", dicSignature["oauth_version"]));
                // oauth_token is taken from token rather than from dicSignature, and it is omitted
                // when the token has none.
                if (token != null && !string.IsNullOrEmpty(token.OAuthToken))
                {
                    lstHeader.Add(string.Format(_HEADFMT, "oauth_token", token.OAuthToken));
                }
                lstHeader.Add(string.Format(_HEADFMT, "oauth_signature", signature));
                string auth = string.Join(",", lstHeader.ToArray());

                // The result looks like OAuth
                // oauth_consumer_key="...",oauth_nonce="...",...,oauth_signature="...", with items
                // joined by commas and no spaces.
                header = "OAuth " + auth;
                lstHeader.Clear();
            }
            catch (Exception ex)
            {
                errLogMsg = ex.ToString();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads errorCode from an MLErrorInfo XML body. An empty or non-XML body throws; every
        /// caller here calls this inside its own try, where the exception becomes ServerError.
        /// </summary>
        protected string GetErrorCode(string res)
        {
            string rt = string.Empty;
            MLErrorInfo errInfo = null;
            XmlSerializer xs = new XmlSerializer(typeof(MLErrorInfo));
            using (XmlReader reader = XmlReader.Create(new StringReader(res)))
            {
                errInfo = (MLErrorInfo)(xs.Deserialize(reader));
                rt = errInfo.errorCode;
            }

            return rt;
        }
        /// <summary>
        /// Sends a POST to CallApi with one credential header and an optional form body. Returns OK
        /// on a success status, NGExpiredTime when no response arrives or the server answers 401,
        /// and ServerError for any other error status. result holds the body whenever a response
        /// arrived, so callers can parse the error XML.
        /// </summary>
        public MLErrCode Post(string query, string headKey, string headVal, string body, out string result, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            errLogMsg = string.Empty;
            result = string.Empty;

            // クエリストリングの取得
            UriBuilder ub = null;
            // A null or empty query leaves the URL as built in the constructor.
            if (!string.IsNullOrEmpty(query))
            {
                ub = new UriBuilder(this.CallApi) { Query = query };
            }
            else
            {
                ub = new UriBuilder(this.CallApi);
            }

            // The 10000 ms timeout set below means a slow server raises a WebException with no
            // response, which ends as NGExpiredTime.
            HttpWebRequest req = ((HttpWebRequest)WebRequest.Create(ub.Uri));

            // 常時セットするヘッダのセット
            req.Timeout = 10000;
            req.Method = "POST";
            req.Headers.Add(headKey, headVal);
            req.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
            // Uses a byte count rather than a character count, because multibyte UTF-8 text such
            // as Japanese is longer in bytes than in chars.
            req.ContentLength = string.IsNullOrEmpty(body) ? 0 : Encoding.UTF8.GetByteCount(body);

            // リクエストのボディをセット
            HttpWebResponse res = null;
            try
            {
                // The request stream is opened even for an empty body, and nothing is written when
                // ContentLength is 0. StreamWriter's default UTF-8 has no byte order mark, which
                // keeps the byte count above exact.
                using (StreamWriter writer = new StreamWriter(req.GetRequestStream()))
                {
                    if (!string.IsNullOrEmpty(body))
                    {
                        writer.Write(body);
                    }
                }

                res = ((HttpWebResponse)req.GetResponse());
            }
            catch (WebException ex)
            {
                // 通信エラー
                rt = MLErrCode.ServerError;
                errLogMsg = ex.ToString();

                // 長時間通信のない(ｂ 機能リスフレッシュが必要)
                res = (HttpWebResponse)ex.Response;
                // An HTTP error status brings its response, whose body is read in finally. A null
                // response means no reply reached the client, for example on a timeout or a
                // connection failure.
                if (res == null || res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    rt = MLErrCode.NGExpiredTime;
                }
            }
            finally
            {            
                // Runs for both success and error responses. A failure while reading the body is
                // appended to errLogMsg and leaves rt unchanged.
                if (res != null)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(res.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        errLogMsg += ex.ToString();
                    }

                    res.Close();
                }

            }

            return rt;
        }
        /// <summary>
        /// Same flow as Post, without a body: OK, NGExpiredTime for no response or a 401, otherwise
        /// ServerError, with the body in result whenever a response arrived.
        /// </summary>
        public MLErrCode Get(string query, string headKey, string headVal, out string result, out string errLogMsg)
        {
            MLErrCode rt = MLErrCode.OK;
            errLogMsg = string.Empty;
            result = string.Empty;

            // クエリストリングの取得
            UriBuilder ub = null;
            if (!string.IsNullOrEmpty(query))
            {
                ub = new UriBuilder(this.CallApi) { Query = query };
            }
            else
            {
                ub = new UriBuilder(this.CallApi);
            }

            HttpWebRequest req = ((HttpWebRequest)WebRequest.Create(ub.Uri));

            // 常時セットするヘッダのセット
            req.Timeout = 10000;
            req.Method = "GET";
            req.Headers.Add(headKey, headVal);
            req.ContentType = "application/x-www-form-urlencoded";

            HttpWebResponse res = null;
            try
            {
                res = ((HttpWebResponse)req.GetResponse());
            }
            catch (WebException ex)
            {
                // 通信エラー
                rt = MLErrCode.ServerError;
                errLogMsg = ex.ToString();

                res = (HttpWebResponse)ex.Response;
                if (res == null || res.StatusCode == HttpStatusCode.Unauthorized)
                {
                    rt = MLErrCode.NGExpiredTime;
                }
            }
            finally
            {
                if (res != null)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(res.GetResponseStream()))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        errLogMsg += ex.ToString();
                    }

                    res.Close();
                }

            }

            return rt;
        }
    }
}
