using System.Runtime.InteropServices;

namespace Evnevo.MLAM
{
    /// <summary>
    /// MLAMI
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMLAccess
    {
        /// <summary>
        /// ユーザーのトークン取得処理
        /// </summary>
        /// <param name="userId">MLのユーザー名</param>
        /// <param name="password">MLのパスワード</param>
        /// <param name="token">MLのトークン情報</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode GetToken(string userId, string password,
                            out Models.Token token, out string errLogMsg);

        /// <summary>
        /// MLユーザー登録
        /// </summary>
        /// <param name="userId">ユーザー名</param>
        /// <param name="password">パスワード</param>
        /// <param name="userInfo">登録内容</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode AddMlUser(string userId, string password, out Models.MLUserInfo userInfo, out string errLogMsg);

        /// <summary>
        /// MLユーザー情報変更
        /// </summary>
        /// <param name="userId">ユーザー名</param>
        /// <param name="oldPass">元パスワード</param>
        /// <param name="newPass">新パスワード</param>
        /// <param name="userInfo">変更内容</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode UpdateMlUser(string userId, string oldPass, string newPass, out Models.MLUpdUserInfo userInfo, out string errLogMsg);

        /// <summary>
        /// MLユーザー情報削除
        /// </summary>
        /// <param name="token">認証情報</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode DeleteMlUser(Models.Token token, out string errLogMsg);

        /// <summary>
        /// MLセキュリティハッシュ取得
        /// </summary>
        /// <param name="token">認証情報</param>
        /// <param name="hInfo">セキュリティハッシュ情報</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode GetSecHash(Models.Token token, out Models.MLHashInfo hInfo, out string errLogMsg);

        /// <summary>
        /// ML事業者従業者事業所取得
        /// </summary>
        /// <param name="token">認証情報</param>
        /// <param name="bInfo">事業所情報</param>
        /// <param name="outdata">データ情報</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode GetServices(Models.Token token, Models.BusinessInfo bInfo, out string outdata, out string errLogMsg);

        /// <summary>
        /// ML口座情報取得
        /// </summary>
        /// <param name="token">認証情報</param>
        /// <param name="indCd">事業種コード</param>
        /// <param name="outdata">データ情報</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode GetAccounts(Models.Token token, string indCd, out string outdata, out string errLogMsg);


        /// <summary>
        /// ML照会用売掛金一覧表削除
        /// </summary>
        /// <param name="token">認証情報</param>
        /// <param name="logininfosid">ML事業所SID</param>
        /// <param name="gdsid">MLテンプレートSID</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode DeleteGoods(Models.Token token, int logininfosid, int gdsid, out string errLogMsg);


        /// <summary>
        /// ML明細送付、請求確定通知
        /// </summary>
        /// <param name="token">認証情報</param>
        /// <param name="cInfo">取得情報</param>
        /// <param name="outdata">データ情報</param>
        /// <param name="errLogMsg">WEBAPI、パースエラーのエラーログ詳細</param>
        /// <returns>エラーコード</returns>
        MLErrCode GetMeisai(Models.Token token, Models.MeisaiCondInfo cInfo, out string outdata, out string errLogMsg);


        /// <summary>
        /// 初期設定
        /// </summary>
        /// <param name="baseurl">アクセスURL</param>
        /// <param name="consumerkey">コンシューマキー</param>
        /// <param name="consumersecret">コンシューマシークレット</param>
        /// <returns>エラーコード</returns>
        MLErrCode SetConfig(string baseurl, string consumerkey, string consumersecret);
    }

    /// <summary>
    /// エラーコード
    /// </summary>
    public enum MLErrCode
    {
        /// <summary>
        /// 認証ヘッダ作成失敗
        /// </summary>
        NGCreateAuth = -1,

        /// <summary>
        /// 正常終了
        /// </summary>
        OK = 0,

        /// <summary>
        /// 認可時の有効期限切れ
        /// </summary>
        NGExpiredTime = 1,

        /// <summary>
        /// IDPASSワードが一致しない
        /// </summary>
        NGNoData = 2,

        /// <summary>
        /// ユーザーID重複エラー
        /// </summary>
        NGUserExist = 3,

        /// <summary>
        /// ユーザー登録失敗（その他エラー）
        /// </summary>
        NGRegister = 4,

        /// <summary>
        /// ユーザー削除失敗
        /// </summary>
        NGDelete = 5,

        /// <summary>
        /// ユーザー編集失敗
        /// </summary>
        NGUpdate = 6,

        /// <summary>
        /// 事業者情報取得時の事業種コードパラメータ誤り
        /// </summary>
        NGParamIndCd = 100,

        /// <summary>
        /// 明細送付_LoginSidパラメータ誤り
        /// </summary>
        NGParamLid = 101,

        /// <summary>
        /// 明細送付_gidパラメータ誤り
        /// </summary>
        NGParamGid = 102,

        /// <summary>
        /// 明細送付_公開用ユーザーIDパラメータ誤り
        /// </summary>
        NGParamUser = 103,

        /// <summary>
        /// サーバーエラー
        /// </summary>
        ServerError = -99
    }
}
