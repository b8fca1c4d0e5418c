/*
 * Runs the ML web API stub inside this process on port 5190 and checks MLAccess against it: user
 * registration, update and deletion, token issue, signed data calls that filter by their
 * arguments, and the MLErrCode each error answer maps to. The stub is started once and kept in a
 * static field, so users stay registered across tests. NewUser gives each test a fresh user id
 * from a counter, and each test then gets a Token through TokenOf for the signed calls.
 */
using System.Net;
using Evnevo.MLAM;
using Evnevo.MLAM.Models;
using static Evnevo.Tests.Runner;

namespace Evnevo.Tests
{
    public static class MLAMTests
    {
        private const string BaseUrl = "http://localhost:5190";
        /// <summary>
        /// Set by the first NewUser call and reused by every later one.
        /// </summary>
        private static HttpListener stub;
        /// <summary>
        /// Counts registrations, so ids run user1, user2 and on; the stub keeps earlier users, so a
        /// repeated id would hit NGUserExist.
        /// </summary>
        private static int users;

        /// <summary>Starts the ML web API stub in this process, configures the client and registers a new user.</summary>
        private static IMLAccess NewUser(out string userId)
        {
            if (stub == null)
            {
                stub = MLWebApiStub.Program.Start(5190, "test-key", "test-secret");
            }
            IMLAccess ml = new MLAccess();
            Equal(MLErrCode.OK, ml.SetConfig(BaseUrl, "test-key", "test-secret"), "SetConfig");
            userId = "user" + ++users;
            MLUserInfo info;
            string err;
            Equal(MLErrCode.OK, ml.AddMlUser(userId, "pass-1", out info, out err), "AddMlUser " + err);
            Equal(userId, info.userInfo.userid, "registered user");
            return ml;
        }

        private static Token TokenOf(IMLAccess ml, string userId, string password)
        {
            Token token;
            string err;
            Equal(MLErrCode.OK, ml.GetToken(userId, password, out token, out err), "GetToken " + err);
            return token;
        }

        public static void UsersAreRegisteredUpdatedAndDeleted()
        {
            string userId, err;
            IMLAccess ml = NewUser(out userId);
            MLUserInfo info;
            // The user NewUser just registered is added again and must be refused as existing.
            Equal(MLErrCode.NGUserExist, ml.AddMlUser(userId, "pass-2", out info, out err), "duplicate user");
            Equal(MLErrCode.NGParamUser, ml.AddMlUser("", "pass-2", out info, out err), "no user id");
            // Form delimiters in a user id or password arrive as they are; test.sh runs this in a time zone
            // that is not UTC, where a Created stamp that is not UTC is refused.
            Equal(MLErrCode.OK, ml.AddMlUser(userId + " a&b=c", "p&ss=1+2%", out info, out err), "AddMlUser with form delimiters " + err);
            Equal(userId + " a&b=c", info.userInfo.userid, "user id with form delimiters");
            // Getting a token proves the password with form delimiters was stored as sent, not
            // only the user id.
            TokenOf(ml, userId + " a&b=c", "p&ss=1+2%");

            MLUpdUserInfo upd;
            Equal(MLErrCode.OK, ml.UpdateMlUser(userId, "pass-1", "pass+2&x", out upd, out err), "UpdateMlUser " + err);
            Equal(userId, upd.userInfo.userid, "updated user");
            // pass-1 is no longer the password after the update above, so the same call now fails
            // with NGUpdate.
            Equal(MLErrCode.NGUpdate, ml.UpdateMlUser(userId, "pass-1", "pass-3", out upd, out err), "wrong old password");
            Equal(MLErrCode.NGParamUser, ml.UpdateMlUser(userId, "pass+2&x", "", out upd, out err), "no new password");

            Token token;
            // GetToken answers NGNoData for a user and password pair it can't match.
            Equal(MLErrCode.NGNoData, ml.GetToken(userId, "pass-1", out token, out err), "old password");
            token = TokenOf(ml, userId, "pass+2&x");
            Check(token.OAuthTokenSecret.Length > 0 && token.MUID.Length > 0 && token.ExpireTime.Length > 0, "token fields");

            Equal(MLErrCode.OK, ml.DeleteMlUser(token, out err), "DeleteMlUser " + err);
            // After DeleteMlUser the user can no longer get a token.
            Equal(MLErrCode.NGNoData, ml.GetToken(userId, "pass+2&x", out token, out err), "deleted user");
        }

        public static void SignedCallsAnswerTheUsersData()
        {
            string userId, err, data;
            IMLAccess ml = NewUser(out userId);
            Token token = TokenOf(ml, userId, "pass-1");
            // MUID is parsed as the login info sid that GetMeisai and DeleteGoods take, so it must
            // be a number.
            int sid = int.Parse(token.MUID);

            MLHashInfo hash;
            Equal(MLErrCode.OK, ml.GetSecHash(token, out hash, out err), "GetSecHash " + err);
            Equal(64, hash.sechash.Length, "hash length");
            // sCode S2 should leave only service S2 in the answer, which the check below tests by
            // S1 being absent.
            Equal(MLErrCode.OK, ml.GetServices(token, new BusinessInfo { bCode = "20", cCode = "100", iCode = "01", sCode = "S2" }, out data, out err), "GetServices " + err);
            Check(data.Contains("svccd=\"S2\"") && !data.Contains("S1"), "services filtered: " + data);
            Equal(MLErrCode.OK, ml.GetAccounts(token, "02", out data, out err), "GetAccounts " + err);
            Check(data.Contains("Credit Union") && !data.Contains("First Bank"), "accounts filtered: " + data);

            // Dates are given as yyyyMMdd numbers and settlemonth as yyyyMM; gdsid 2 picks the
            // goods whose details must come back without those of goods 1.
            var cond = new MeisaiCondInfo { logininfoSid = sid, gdsid = 2, startdate = 20261201, enddate = 20261231, settledate = 20270112, settlemonth = 202701, transkind = 1 };
            Equal(MLErrCode.OK, ml.GetMeisai(token, cond, out data, out err), "GetMeisai " + err);
            Check(data.Contains("gdsid=\"2\"") && !data.Contains("gdsid=\"1\"") && data.Contains("Goods 2 ―"), "details: " + data);
            Equal(MLErrCode.OK, ml.DeleteGoods(token, sid, 2, out err), "DeleteGoods " + err);
            // The same condition after goods 2 is deleted finds nothing.
            Equal(MLErrCode.NGNoData, ml.GetMeisai(token, cond, out data, out err), "details of deleted goods");
        }

        public static void ErrorAnswersAreMappedToErrorCodes()
        {
            string userId, err, data;
            IMLAccess ml = NewUser(out userId);
            Token token = TokenOf(ml, userId, "pass-1");
            int sid = int.Parse(token.MUID);

            Equal(MLErrCode.NGParamIndCd, ml.GetServices(token, new BusinessInfo { iCode = "99" }, out data, out err), "unknown industry");
            Equal(MLErrCode.NGNoData, ml.GetServices(token, new BusinessInfo { iCode = "01", sCode = "S9" }, out data, out err), "no service: " + data);
            Equal(MLErrCode.NGNoData, ml.GetAccounts(token, "99", out data, out err), "no account");
            // Both 0 and an sid 1000 above this user's fail as login info; a goods id of 0 is a
            // parameter error, while an unknown one, 9, is NGNoData.
            Equal(MLErrCode.NGParamLid, ml.DeleteGoods(token, 0, 1, out err), "login info 0");
            Equal(MLErrCode.NGParamLid, ml.DeleteGoods(token, sid + 1000, 1, out err), "other login info");
            Equal(MLErrCode.NGParamGid, ml.DeleteGoods(token, sid, 0, out err), "goods 0");
            Equal(MLErrCode.NGNoData, ml.DeleteGoods(token, sid, 9, out err), "unknown goods");
            Equal(MLErrCode.NGParamLid, ml.GetMeisai(token, new MeisaiCondInfo { logininfoSid = sid + 1000 }, out data, out err), "details of other login info");

            MLHashInfo hash;
            // A token the stub never issued maps to NGExpiredTime.
            Equal(MLErrCode.NGExpiredTime, ml.GetSecHash(new Token { OAuthToken = "unknown", OAuthTokenSecret = "x" }, out hash, out err), "unknown token");
            // Nothing listens on 5191, so the call can't connect; the test expects the same
            // NGExpiredTime for that failure.
            ml.SetConfig("http://localhost:5191", "test-key", "test-secret");
            Equal(MLErrCode.NGExpiredTime, ml.GetAccounts(token, "01", out data, out err), "no server");
        }
    }
}
