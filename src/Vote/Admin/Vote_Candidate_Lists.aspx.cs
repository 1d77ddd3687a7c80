/*
 * Serves the admin list of candidates for one vote subject and also works as a small endpoint that
 * moves a candidate up or down. When the query value "t" is "up" or "down", the request swaps the
 * candidate's orderid with its nearest neighbour in the same subject and then ends, so no page
 * HTML is sent. Otherwise, on first load the subject dropdown is filled before the repeater is
 * bound, because Bind reads ddl_subject.SelectedValue. Candidates are shown by orderid descending,
 * so a larger orderid appears higher in the list.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Dotnet.Utilities;

namespace Vote.Admin
{
    public partial class Vote_Candidate_Lists : System.Web.UI.Page
    {
        string sql = "";
        protected void Page_Load(object sender, EventArgs e)
        {
          // Moving up means swapping with the smallest orderid that is still greater than the
          // current one. For example, with orderids 1, 2, 5 and 7 and the current one at 2, the
          // query returns 7 and 5, ordered descending. The last row, 5, is the swap partner.
          if (Request["t"] == "up")
          {
            // Both ids pass through ParseId, so a missing or non-numeric value becomes 0 and
            // matches no candidate.
            string sid = ParseId(Request["sid"]);
            string id = ParseId(Request["id"]);
            string orderid = DBHelper.Instance.ExeScalar(" select orderid from vote_candidate where id=" + id)?.ToString() ?? "";
            sql = " SELECT id, min(orderid) as orderid " +
                  " from vote_candidate where sid=" + sid +
                  " and orderid>'" + orderid + "' " +
                  " group by id order by orderid desc, " +
                  " ID desc ";
            var dt = DBHelper.Instance.ExeDataSet(sql).Tables[0];
            var c = dt.Rows.Count;
            if (c > 0)
            {
              // The last row of a descending list holds the smallest of the larger orderids, which
              // is the nearest neighbour above.
              var swapid = dt.Rows[c-1]["id"].ToString();
              var swaporderid = dt.Rows[c - 1]["orderid"].ToString();

              sql = "";
              // The two updates run in one batch and exchange the two orderid values; when no
              // neighbour exists (c is 0), nothing changes.
              sql += " update vote_candidate set orderid=" + swaporderid + " where id=" + id + "; ";
              sql += " update vote_candidate set orderid=" + orderid + " where id=" + swapid + "; ";
              DBHelper.Instance.ExeNonquery(sql);
            }
            // Ends the response here so the move request returns no page markup and skips the
            // normal binding below.
            Response.End();

          }
          if (Request["t"] == "down")
          {
            string sid = ParseId(Request["sid"]);
            string id = ParseId(Request["id"]);
            string orderid = DBHelper.Instance.ExeScalar(" select orderid from vote_candidate where id=" + id)?.ToString() ?? "";
            // Moving down is the mirror case: among the orderids below the current one, the
            // largest is taken. With 1, 2, 5 and 7 and the current one at 5, the query returns 2
            // and 1, and the first row, 2, is swapped.
            sql = " SELECT id, max(orderid) as orderid " +
                  " from vote_candidate where sid=" + sid +
                  " and orderid<'" + orderid + "' " +
                  " group by id order by orderid desc, " +
                  " ID desc ";
            var dt = DBHelper.Instance.ExeDataSet(sql).Tables[0];
            var c = dt.Rows.Count;
            if (c > 0)
            {
              var swapid = dt.Rows[0]["id"].ToString();
              var swaporderid = dt.Rows[0]["orderid"].ToString();

              sql = "";
              sql += " update vote_candidate set orderid=" + swaporderid + " where id=" + id + "; ";
              sql += " update vote_candidate set orderid=" + orderid + " where id=" + swapid + "; ";
              DBHelper.Instance.ExeNonquery(sql);
            }
            Response.End();
          }
            if (!Page.IsPostBack)
            {
                BindDdl();
                Bind();
            }
        }

        /// <summary>
        /// Returns the integer written back as text, or "0" when the value is null, non-numeric or
        /// outside int range. For example, "12" gives "12", "007" gives "7" and "abc" gives "0".
        /// </summary>
        private static string ParseId(string value)
        {
            int result;
            return int.TryParse(value, out result) ? result.ToString() : "0";
        }

        public void BindDdl()
        {
            string sql = "";
            // Lists the current subject first and then the newest by id, so the default selection
            // is the current vote.
            sql = " select id,votename from vote_subject  order by  " +
            " iscurrent desc , id desc ";
            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            ddl_subject.DataSource = ds;
            ddl_subject.DataTextField = "votename"; //定义显示的字段值
            ddl_subject.DataValueField = "id"; //定义实体的字段值
            ddl_subject.DataBind();
        }

        public void Bind()
        {
            string sql = "";
            // Uses the same orderid-descending, then id-descending order as the swap queries, so
            // an up or down move is what changes a candidate's visible position.
            sql = " select * from vote_candidate " +
                " where sid=" + ddl_subject.SelectedValue +
                " order by orderid desc ,id desc ";
            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            rpt_lists.DataSource = ds;
            rpt_lists.DataBind();

        }

        protected void ddl_subject_SelectedIndexChanged(object sender, EventArgs e)
        {
            Bind();
        }
    }
}
