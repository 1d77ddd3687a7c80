/*
 * Looks up vote_users for the typed staff code together with the password as hashed by
 * UserHelper.HashPwd from code and password. No row shows an error message; a match issues a
 * non-persistent forms cookie and redirects.
 */
using System;
using System.Data.SqlClient;
using System.Web.Security;
using System.Web.UI.WebControls;

namespace Vote
{
    /// <summary>Sign in with a vote_users staff code and password: a forms ticket whose name is the staff code.</summary>
    public class login : System.Web.UI.Page
    {
        protected TextBox txt_staffcode;
        protected TextBox txt_pwd;

        protected void btn_login_Click(object sender, EventArgs e)
        {
            object id = DBHelper.Instance.ExeScalar("select id from vote_users where staffcode=@staffcode and pwd=@pwd",
                new SqlParameter("@staffcode", txt_staffcode.Text), new SqlParameter("@pwd", UserHelper.HashPwd(txt_staffcode.Text, txt_pwd.Text)));
            if (id == null)
            {
                Helper.Result(this, "员工号或密码错误");
                return;
            }
            FormsAuthentication.SetAuthCookie(txt_staffcode.Text, false);
            // Without ReturnUrl the user lands on Vote/Default.aspx; with one, GetRedirectUrl
            // picks the target.
            Response.Redirect(Request.QueryString["ReturnUrl"] == null ? "Vote/Default.aspx" : FormsAuthentication.GetRedirectUrl(txt_staffcode.Text, false));
        }
    }
}
