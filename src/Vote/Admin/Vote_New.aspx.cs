/*
 * Switches the subject form between edit and add mode. A query "id" shows the two edit
 * placeholders; without one, the add placeholder is shown and the dates default to today and seven
 * days later.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Vote.Admin
{
    public partial class Vote_New : System.Web.UI.Page
    {
        /// <summary>
        /// Stays "0" in add mode; in edit mode it holds the raw query string value.
        /// </summary>
        public string id = "0";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["id"] != null)
            {
                id = Request.QueryString["id"];
                ph_edit1.Visible = true;
                ph_edit2.Visible = true;
            }
            else
            {
                txt_start.Text = DateTime.Now.ToString("yyyy-MM-dd");
                txt_end.Text = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd");
                ph_add.Visible = true;
            }
        }

    }
}
