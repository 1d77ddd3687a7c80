/*
 * Shows vote statistics for one subject within a date range. It reports the total number of votes,
 * the number of distinct voters counted by votekey, and the ten IP and province pairs with the
 * most votes. On first load it fills up to 50 subjects, sets the range from seven days ago to
 * today, and binds. Bind sends one batch of three SELECTs and reads the three result tables in
 * order into two labels and the grid.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Vote.Admin
{
    public partial class Vote_Data : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                var sql = @"  select top 50 id, votename from vote_subject order by  iscurrent desc, id desc ";
                var ds = DBHelper.Instance.ExeDataSet(sql);
                ddl_votesubject.DataSource = ds;
                ddl_votesubject.DataValueField = "id";
                ddl_votesubject.DataTextField = "votename";
                ddl_votesubject.DataBind();
                // By default the range runs from seven days before today up to and including
                // today.
                txt_dt1.Text = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd");
                txt_dt2.Text = DateTime.Now.ToString("yyyy-MM-dd");
                Bind();
            }
        }


        public void Bind()
        {
            // Returns without querying when Helper.BadDates returns true for the two date texts.
            if (Helper.BadDates(this, txt_dt1.Text, txt_dt2.Text)) return;
            // SelectedIndex is -1 when there are no subjects, and then nothing is bound.
            if (ddl_votesubject.SelectedIndex != -1)
            {
                string sid = ddl_votesubject.SelectedItem.Value;
                string sql = " select count(*) as totalcount from vote_votingdetail where sid=" + sid;
                if (txt_dt1.Text != "")
                {
                    // The lower bound is inclusive and starts at midnight of the start day.
                    sql += " and votedate>='" + DateTime.Parse(txt_dt1.Text).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
                if (txt_dt2.Text != "")
                {
                    // The upper bound is exclusive at midnight after the end day, so for an end
                    // day D any vote before D+1 00:00:00, including 23:59 on D, is counted.
                    sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "' ; ";
                }

                // Groups rows by votekey and counts the groups, which gives the number of distinct
                // voters rather than votes.
                sql += " select COUNT(*) as people from (select count(*) c from vote_votingdetail  where sid=" + sid;
                if (txt_dt1.Text != "")
                {
                    sql += " and votedate>='" + DateTime.Parse(txt_dt1.Text).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
                if (txt_dt2.Text != "")
                {
                    sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "'  ";
                }
                sql += " group by votekey ) T ";

                // Puts the ten IP and province pairs with the most votes in the same range into
                // the grid.
                sql += "  select top 10  voteip as IP ,Province ,count(*) Count from vote_votingdetail where sid=" + sid;
                if (txt_dt1.Text != "")
                {
                    sql += " and votedate>='" + DateTime.Parse(txt_dt1.Text).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
                if (txt_dt2.Text != "")
                {
                    sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "'  ";
                }
                sql += " group by voteip, province order by count(*)  desc  ";
                var ds = DBHelper.Instance.ExeDataSet(sql);
                // Tables 0, 1 and 2 match the three SELECT statements in the order they were
                // appended.
                lbl_total.Text = ds.Tables[0].Rows[0][0].ToString();
                lbl_people.Text = ds.Tables[1].Rows[0][0].ToString();

                GridView1.DataSource = ds.Tables[2];
                GridView1.DataBind();
            }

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
