/*
 * Exposes the ML client calls as a COM-visible class with no generated class interface, so COM
 * callers reach it through IMLAccess. Each member except SetConfig builds a new client from the
 * API namespace and returns that client's result and out values unchanged, so nothing is kept here
 * between calls. SetConfig writes the static Settings that the clients read, so it is expected to
 * run first, as the example does.
 */
using Evnevo.MLAM.API;
using Evnevo.MLAM.Models;
using System.Runtime.InteropServices;

namespace Evnevo.MLAM
{
    /// <summary>
    /// Implements IMLAccess: SetConfig fills Settings, and each other member hands on to its client in API.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class MLAccess : IMLAccess
    {
        public MLErrCode GetToken(string userId, string password, out Token token, out string errLogMsg)
        {
            return new TokenClient().GetToken(userId, password, out token, out errLogMsg);
        }

        public MLErrCode AddMlUser(string userId, string password, out MLUserInfo userInfo, out string errLogMsg)
        {
            return new AddMlUserClient().AddMlUser(userId, password, out userInfo, out errLogMsg);
        }

        public MLErrCode UpdateMlUser(string userId, string oldPass, string newPass, out MLUpdUserInfo userInfo, out string errLogMsg)
        {
            return new UpdMlUserClient().UpdateMlUser(userId, oldPass, newPass, out userInfo, out errLogMsg);
        }

        public MLErrCode DeleteMlUser(Token token, out string errLogMsg)
        {
            return new DltUserClient().DeleteMlUser(token, out errLogMsg);
        }

        public MLErrCode GetSecHash(Token token, out MLHashInfo hInfo, out string errLogMsg)
        {
            return new HashReferClient().GetSecHash(token, out hInfo, out errLogMsg);
        }

        public MLErrCode GetServices(Token token, BusinessInfo bInfo, out string outdata, out string errLogMsg)
        {
            return new ServiceClient().GetServices(token, bInfo, out outdata, out errLogMsg);
        }

        public MLErrCode GetAccounts(Token token, string indCd, out string outdata, out string errLogMsg)
        {
            return new AccountClient().GetAccounts(token, indCd, out outdata, out errLogMsg);
        }

        public MLErrCode DeleteGoods(Token token, int logininfosid, int gdsid, out string errLogMsg)
        {
            return new DltGdsClient().DeleteGds(token, logininfosid, gdsid, out errLogMsg);
        }

        public MLErrCode GetMeisai(Token token, MeisaiCondInfo cInfo, out string outdata, out string errLogMsg)
        {
            return new MeisaiClient().GetMeisai(token, cInfo, out outdata, out errLogMsg);
        }

        /// <summary>
        /// Stores the values as given, with no check, and always returns OK; because Settings is
        /// static, the values hold for every MLAccess instance in the process.
        /// </summary>
        public MLErrCode SetConfig(string baseurl, string consumerkey, string consumersecret)
        {
            Settings.baseUrl = baseurl;
            Settings.consumerKey = consumerkey;
            Settings.consumerSecret = consumersecret;
            return MLErrCode.OK;
        }
    }
}
