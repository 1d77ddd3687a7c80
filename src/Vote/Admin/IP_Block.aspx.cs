/*
 * Admin page that adds an IP address to the vote_ip_block table. The address comes from a text
 * box, and the grid of blocked entries is then shown again.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Common;
using System.Data.SqlClient;

namespace Vote.Admin
{
    public class ip_block : System.Web.UI.Page
    {
        protected TextBox txt_ip;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Button Button1;
        protected GridView GridView1;
        protected SqlDataSource SqlDataSource1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            string sql = @"insert into vote_ip_block(ip) values (@ip); ";

            // The text is passed as a parameter, so it is stored as typed, including any quotes.
            SqlParameter[] ps = { new SqlParameter("@ip", txt_ip.Text) };

            DBHelper.Instance.ExeNonquery(sql, ps);

            txt_ip.Text = "";
            // Rebinding after the insert makes the grid read its data again, so the new entry
            // appears in this same response.
            GridView1.DataBind();
        }
    }
}
