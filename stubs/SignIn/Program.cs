// Stand-in for the sign-in service, which is not part of this code: prints a staff token for a
// user, company and login type, made the way CommonFunctionHelper.ValidSession reads it (the
// session as JSON, DES-encrypted with LoginContextEncryKey.Key, URL-encoded).
// Usage: mono stubs/SignIn/bin/SignIn.exe <userId> <companyId> <loginType> [allCompany] [stock] [postName]
using System;
using System.Web;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;

namespace SignIn
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: SignIn.exe <userId> <companyId> <loginType> [allCompany] [stock] [postName]");
                return 2;
            }
            UserSession session = new UserSession
            {
                UserId = long.Parse(args[0]),
                Company = long.Parse(args[1]),
                LoginType = args[2],
                AllCompany = args.Length > 3 ? args[3] : args[1],
                Stock = args.Length > 4 && args[4] != "" ? args[4] : null,
                PostName = args.Length > 5 ? args[5] : null,
                LoginDate = DateTime.Now,
            };
            string token = EncryDecryHelper.DESEncrypt(JsonConvert.SerializeObject(session), LoginContextEncryKey.Key);
            Console.WriteLine(HttpUtility.UrlEncode(token));
            return 0;
        }
    }
}
