/*
 * Derives from AdmBase and adds no server logic of its own; Page_Load is empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Vote.Admin
{
    public partial class Vote_ViewDetail : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
