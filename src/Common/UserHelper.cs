using System.Data.SqlClient;
using System.Linq;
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

        public static int GetUserId
        {
            get
            {
                if (GetLoginName == "") return 0;
                var id = DBHelper.Instance.ExeScalar("select id from vote_users where staffcode=@staffcode",
                    new SqlParameter("@staffcode", GetLoginName));
                return id == null ? 0 : (int)id;
            }
        }

        public static string GetUserName
        {
            get
            {
                return DBHelper.Instance.ExeScalar("select username from vote_users where staffcode=@staffcode",
                    new SqlParameter("@staffcode", GetLoginName))?.ToString() ?? "";
            }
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
