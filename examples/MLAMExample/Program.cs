/*
 * Runs each IMLAccess call once, in an order where later calls depend on earlier ones: SetConfig
 * first, because TokenClient reads the consumer key it stores. Then come two registrations, a
 * token for alice, her password change, lookups and deletions with that token, and finally a call
 * with the token of the user just deleted. The out variables are reused, so each line prints only
 * what its own call left in them.
 */
using System;
using Evnevo.MLAM;
using Evnevo.MLAM.Models;

namespace MLAMExample
{
    /// <summary>
    /// Calls every IMLAccess member against the ML web API stub (mono MLWebApiStub.exe, started
    /// beforehand with its default port, key and secret) and prints each MLErrCode and result.
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            IMLAccess ml = new MLAccess();
            Console.WriteLine("SetConfig: " + ml.SetConfig(args.Length > 0 ? args[0] : "http://localhost:5090", "example-key", "example-secret"));

            string err, data;
            MLUserInfo user;
            // user is read right after the call, so this line expects the registration to succeed;
            // the repeated alice registration below prints only the code.
            Console.WriteLine("AddMlUser alice: {0} {1}", ml.AddMlUser("alice", "pass-1", out user, out err), user.userInfo.userid);
            Console.WriteLine("AddMlUser bob: {0} {1}", ml.AddMlUser("bob", "pass-2", out user, out err), user.userInfo.userid);
            Console.WriteLine("AddMlUser alice again: {0}", ml.AddMlUser("alice", "pass-3", out user, out err));

            Token token;
            // TokenClient maps the server's PD00101 answer to NGNoData and leaves token null, so
            // only the token from the next call is used.
            Console.WriteLine("GetToken bob, wrong password: {0}", ml.GetToken("bob", "wrong", out token, out err));
            Console.WriteLine("GetToken alice: {0}", ml.GetToken("alice", "pass-1", out token, out err));
            // Needs the GetToken above to return OK, because token is null otherwise.
            Console.WriteLine("  oauth_token={0} muid={1} domainid={2} expiretime={3}", token.OAuthToken, token.MUID, token.DomainID, token.ExpireTime);

            MLUpdUserInfo upd;
            // Changes alice's password from pass-1 to pass-9, so the next call, which still gives
            // pass-1 as the old password, is the failing case.
            Console.WriteLine("UpdateMlUser alice: {0} {1}", ml.UpdateMlUser("alice", "pass-1", "pass-9", out upd, out err), upd.userInfo.userid);
            Console.WriteLine("UpdateMlUser alice, wrong old password: {0}", ml.UpdateMlUser("alice", "pass-1", "pass-8", out upd, out err));

            MLHashInfo hash;
            Console.WriteLine("GetSecHash: {0} {1}", ml.GetSecHash(token, out hash, out err), hash.sechash);
            Console.WriteLine("GetServices indcd=01: {0} {1}", ml.GetServices(token, new BusinessInfo { iCode = "01", sCode = "S2" }, out data, out err), data);
            Console.WriteLine("GetServices indcd=99: {0}", ml.GetServices(token, new BusinessInfo { iCode = "99" }, out data, out err));
            Console.WriteLine("GetAccounts indcd=01: {0} {1}", ml.GetAccounts(token, "01", out data, out err), data);

            // MUID is parsed as the login info sid for the goods and detail calls; a MUID that is
            // not a number throws FormatException here.
            int sid = int.Parse(token.MUID);
            Console.WriteLine("GetMeisai logininfosid={0}: {1} {2}", sid, ml.GetMeisai(token, new MeisaiCondInfo { logininfoSid = sid, settlemonth = 202701 }, out data, out err), data);
            Console.WriteLine("DeleteGoods gdsid=2: {0}", ml.DeleteGoods(token, sid, 2, out err));
            // Deletes the same goods a second time to show the answer once it is already gone.
            Console.WriteLine("DeleteGoods gdsid=2 again: {0}", ml.DeleteGoods(token, sid, 2, out err));
            Console.WriteLine("GetMeisai after the delete: {0} {1}", ml.GetMeisai(token, new MeisaiCondInfo { logininfoSid = sid }, out data, out err), data);

            // The token outlives its user, and the next call shows what using it afterwards
            // returns.
            Console.WriteLine("DeleteMlUser alice: {0}", ml.DeleteMlUser(token, out err));
            Console.WriteLine("GetSecHash with the deleted user's token: {0}", ml.GetSecHash(token, out hash, out err));
        }
    }
}
