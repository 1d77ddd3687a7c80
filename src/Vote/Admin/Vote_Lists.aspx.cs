/*
 * Backs the vote subject list: the grid gv1 and its data source are declared in markup, and this
 * code adds three behaviours. Checked subject ids arrive in hf_ids for a bulk delete. Each grid
 * row gets a status text and an icon for whether it is the current subject. The "setcurrent" row
 * command makes a chosen subject the only current one.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Vote.Admin
{
    public partial class Vote_Lists : System.Web.UI.Page
    {
        string sql = "";
        /// <summary>
        /// Taken once per request, so every row's status is judged against the same moment.
        /// </summary>
        DateTime now = DateTime.Now;
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void lb_delete_Click(object sender, EventArgs e)
        {
            // Keeps only entries that parse as integers, so "3, 5,x," becomes "3,5". An empty
            // result skips the delete.
            string ids = string.Join(",", (Request["hf_ids"] ?? "").Split(',')
                .Select(s => s.Trim())
                .Where(s => { int n; return int.TryParse(s, out n); }));
            sql = " delete from vote_subject where id in (" + ids + ")";
            if (ids != "")
                DBHelper.Instance.ExeNonquery(sql);
            // Redirects to the same URL so the list is rebuilt from the database after the delete.
            Response.Redirect(Request.Url.PathAndQuery);

        }

        protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                DataRowView drv = e.Row.DataItem as DataRowView;
                ImageButton ibut = e.Row.FindControl("ImageButton1") as ImageButton;

                var starttime = DateTime.Parse(drv["starttime"].ToString());
                var endtime = DateTime.Parse(drv["endtime"].ToString());
                Label stat = e.Row.FindControl("stat") as Label;
                // A subject is not started before its start time, ended after its end time, and in
                // progress otherwise, including exactly at either boundary.
                if (starttime > now)
                {
                    stat.Text = "<font color=#333>投票未开始</font>";
                }
                else if (endtime < now)
                {
                    stat.Text = "<font color=#808080>投票已结束</font>";
                }
                else
                {
                    stat.Text = "<font color=#ff0000>投票进行中</font>";
                }


                // Only an iscurrent value of "1" shows the default icon; any other value shows the
                // other one.
                if (drv["iscurrent"].ToString() == "1")
                {
                    ibut.ImageUrl = "images/default.png";
                }
                else
                {
                    ibut.ImageUrl = "images/undefault.png";
                }
            }
        }

        protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            string sql = "";


            if (e.CommandName == "setcurrent")
            {
                var id = e.CommandArgument?.ToString() ?? "";
                // Clears the flag on every subject and then sets it on the chosen id, so at most
                // one subject is current afterwards.
                sql = @" declare @id int 
                set @id=" + id + @"  update vote_subject  set iscurrent=0 ; 
                update vote_subject set iscurrent=1 where id=@id
                ";
                DBHelper.Instance.ExeNonquery(sql);
                gv1.DataBind();

            }

        }
    }
}
