/*
 * Lists vote records for a chosen subject, filtered by an IP fragment and a date range. It can
 * also fill in a region for each listed record by looking its IP up in a local qqwry.dat file. On
 * first load it fills the subject list and a default date range, then calls Bind. Every subject
 * change, page change or search click calls Bind again, which rebuilds the query from the current
 * controls.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using Common;

namespace Vote.Admin
{
    public class ip_fx : System.Web.UI.Page
    {
        protected Button btn_gen_pro;
        protected DropDownList ddl_votesubject;
        protected TextBox txt_ip;
        protected TextBox txt_dt1;
        protected TextBox txt_dt2;
        protected Button Button1;
        protected GridView gv_list;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {

                // Current subjects sort first and then the newest, so the dropdown's first and
                // default item is the current subject. At most 50 are offered.
                string sql = @"  select top 50 id, votename from vote_subject order by  iscurrent desc, id desc ";

                DataSet ds = DBHelper.Instance.ExeDataSet(sql);

                ddl_votesubject.DataSource = ds;
                ddl_votesubject.DataValueField = "id";
                ddl_votesubject.DataTextField = "votename";
                ddl_votesubject.DataBind();


                // The default range runs from two days ago through today. Today is included
                // because Bind adds one day to the end date.
                txt_dt1.Text = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd");
                txt_dt2.Text = DateTime.Now.ToString("yyyy-MM-dd");

                Bind();

            }
        }
        protected void btn_gen_pro_Click(object sender, EventArgs e)
        {
            string path = Server.MapPath("~/app_data/qqwry.dat");
            if (!File.Exists(path))
            {
                Helper.Result(this, "请先下载纯真IP数据库，然后将 qqwry.dat 复制到 app_data  目录下");
                return;

            }



            string sql = "";
            string ip = "";
            string area = "";
            string id = "";
            // Only the rows on the grid's current page are visited, so regions are filled for the
            // records now shown, not for the whole filtered set.
            foreach (GridViewRow dr in this.gv_list.Rows)
            {
                if (dr.RowType == DataControlRowType.DataRow)
                {

                    id = dr.Cells[0].Text;
                    // Cells are read by position: column 0 is ID and column 7 is IP, in the order
                    // Bind selects them. Changing that select list or the grid's columns shifts
                    // these indexes.
                    ip = dr.Cells[7].Text;
                    if (ip != "")
                    {
                        try
                        {
                            // A failed lookup gives an empty region for that row instead of
                            // stopping the batch.
                            area = IPLocation.IPLocation.IPLocate(path, ip);
                        }
                        catch { area = ""; }
                        // All updates are joined into one batch and sent in a single call. Quotes
                        // in the region are doubled so they stay inside the string literal.
                        sql += " update vote_votingdetail set province='" + (area ?? "").Replace("'", "''") + "' where id=" + id + "; ";

                    }
                }
            }


            // A page with no data rows builds no statements, so no database call is made.
            if (sql != "")
            {
                DBHelper.Instance.ExeNonquery(sql);
            }

            // The grid is not rebound here, so the new regions appear once the list is loaded
            // again by a search or page change.
            Helper.Result(this, "生成成功，现在可以查看了");
        }

        public void Bind()
        {
            // Bind returns without touching the grid when Helper.BadDates rejects the dates or no
            // subject is selected.
            if (Helper.BadDates(this, txt_dt1.Text, txt_dt2.Text) || ddl_votesubject.SelectedIndex == -1) return;
            string sql = "";

            // The subject id goes through int.Parse so only a number is embedded. The column
            // aliases become the grid's headers.
            sql = @" select ID, candidatename as 候选人, votekey as 投票规则, Username as  投票人, staffcode as 员工号, dept as 部门, votedate as 投票日期, voteip as IP, province as 地区 from vote_votingdetail where sid=" + int.Parse(ddl_votesubject.SelectedItem.Value).ToString();

            if (txt_ip.Text != "")
            {
                sql += " and voteip like '%" + txt_ip.Text.Replace("'", "''") + "%' ";
            }

            if (txt_dt1.Text != "")
            {
                sql += " and votedate>='" + txt_dt1.Text.Replace("'", "''") + "'";
            }

            if (txt_dt2.Text != "")
            {
                // Adding a day makes the end exclusive at the next midnight: an end date of day D
                // matches every vote up to the end of D.
                sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
            }

            sql += " order by id desc  ";


            gv_list.DataSource = DBHelper.Instance.ExeDataSet(sql);
            gv_list.DataBind();
        }
        protected void gv_list_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The new page index must be set before rebinding, because Bind rebuilds the data
            // source each time.
            gv_list.PageIndex = e.NewPageIndex;
            Bind();
        }
        protected void ddl_votesubject_SelectedIndexChanged(object sender, EventArgs e)
        {
            Bind();
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            Bind();
        }
    }
}
