/*
 * Supplies the timeout, service URLs and encryption passphrase. Built-in defaults are set first,
 * then any appSettings in a config file beside this assembly overwrite them key by key; the
 * passphrase has no default and comes from the file alone. Each new instance reads the file again.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Evnevo.QAAccess.Common
{
    /// <summary>
    /// 設定リーダークラス
    /// </summary>
    public class ConfigReader
    {
        readonly Dictionary<string, string> _DicValue = new Dictionary<string, string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConfigReader()
        {
            _DicValue["Timeout"] = "10000";
            _DicValue["QAWebAPIUrl"] = "https://qawebapi.example/API/";
            _DicValue["QAWebAPPUrl"] = "https://qawebapp.example/";
            // This must run after the defaults are set so file values replace them; keys absent
            // from the file keep their defaults.
            _Load();
        }
        private void _Load()
        {
            //config設定
            string s_conf = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Evnevo.QAAccess.config");
            if (File.Exists(s_conf))
            {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = s_conf;
                Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                foreach (string key in conf.AppSettings.Settings.AllKeys)
                {
                    _DicValue[key] = conf.AppSettings.Settings[key].Value;
                }
            }
        }
        /// <summary>
        /// タイムアウト時間取得
        /// </summary>
        public int Timeout
        {
            get
            {
                // The value is parsed on every read and is used as milliseconds, so the default
                // 10000 means 10 seconds. A non-numeric value in the file throws FormatException
                // here.
                return int.Parse(_DicValue["Timeout"]);
            }
        }
        /// <summary>
        /// EC用webAPI
        /// </summary>
        public string ECWebAPIUrl
        {
            get
            {
                return _DicValue["QAWebAPIUrl"];
            }
        }
        /// <summary>
        /// EC用webApp
        /// </summary>
        public string ECWebAPPUrl
        {
            get
            {
                return _DicValue["QAWebAPPUrl"];
            }
        }
        /// <summary>
        /// 暗号化パスフレーズ
        /// </summary>
        public string PassPhrase
        {
            get
            {
                return _DicValue["PassPhrase"];
            }
        }
    }
}
