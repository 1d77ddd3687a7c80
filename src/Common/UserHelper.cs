using System;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Common
{
    /// <summary>The signed-in voter: the forms ticket's name is a vote_users staff code.</summary>
    public static class UserHelper
    {
        public static string GetLoginName
        {
            get
            {
                var user = HttpContext.Current.User;
                return user != null && user.Identity.IsAuthenticated ? user.Identity.Name : "";
            }
        }

        /// <summary>A column of the signed-in voter's vote_users row; null when nobody is signed in.</summary>
        static object Lookup(string column)
        {
            return GetLoginName == "" ? null : DBHelper.Instance.ExeScalar("select " + column + " from vote_users where staffcode=@staffcode",
                new SqlParameter("@staffcode", GetLoginName));
        }

        public static int GetUserId
        {
            get { return (int?)Lookup("id") ?? 0; }
        }

        public static string GetUserName
        {
            get { return Lookup("username")?.ToString() ?? ""; }
        }

        /// <summary>What vote_users.pwd keeps for a password: PBKDF2 of it, salted with the staff code.</summary>
        public static string HashPwd(string staffcode, string pwd)
        {
            using (var kdf = new Rfc2898DeriveBytes(pwd ?? "", Encoding.UTF8.GetBytes("vote_users:" + staffcode), 1000))
                return Convert.ToBase64String(kdf.GetBytes(32));
        }

        public static bool IsInAnyRoles(params string[] roles)
        {
            var user = HttpContext.Current.User;
            return user != null && roles.Any(user.IsInRole);
        }
    }

    public static class R
    {
        public static bool IsAdmin
        {
            get { return UserHelper.IsInAnyRoles("administrators"); }
        }
    }
}
