using System;
using System.Web.Security;

namespace Vote
{
    /// <summary>Signs the voter out and goes back to the vote.</summary>
    public class Logout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            FormsAuthentication.SignOut();
            Response.Redirect("Vote/Default.aspx");
        }
    }
}
