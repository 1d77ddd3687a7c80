using System;
using System.Web.UI.WebControls;

namespace Helpdesk.Admin
{
    /// <summary>The page Config_Email switches to; its one job is the way back to SMTP mail.</summary>
    public class Config_Email_EWS : AdmBase
    {
        protected LinkButton lb_switch;

        protected void lb_switch_Click(object sender, EventArgs e)
        {
            Helper.UpdateWebconfig("isusenetsendmail", "1");
            Response.Redirect("Config_Email.aspx");
        }
    }
}
