/*
 * Shows a subject's results: its candidates ordered by vote count, with the subject title and
 * banner. The subject comes from sid in the query string, or otherwise from the current or newest
 * subject. The banner is first picked from the page's file name, and a banner set on the subject
 * overrides it.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Common;
using System.Data;

namespace Vote.Vote
{
    public class Result_Red : System.Web.UI.Page
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected Literal lt_title;
        protected Repeater dl_lists;

        public string banner = "style_blue/banner.png";
        protected void Page_Load(object sender, EventArgs e)
        {

            // Lower-casing makes the file-name match case-insensitive. Any other page name falls
            // back to the red banner.
            string path = Request.Url.AbsolutePath.ToLower();
            if (path.Contains("result_blue.aspx"))
            {

                banner = "style_blue/banner.png";
            }
            else if (path.Contains("result_red.aspx"))
            {

                banner = "style_red/banner.png";
            }
            else
            {

                banner = "style_red/banner.png";

            }


            int poid = -1;
            if (Request.QueryString["sid"] == null)
            {

                // Without sid, the current subject is picked first and then the highest id. An
                // empty table gives -1, which matches no rows, so nothing is listed.
                object current = DBHelper.Instance.ExeScalar("  select top 1 id from vote_subject  order by iscurrent desc, id desc   ");
                if (current == null)
                {

                    poid = -1;
                }
                else
                {
                    poid = int.Parse(current.ToString());
                }

            }
            else
            {
                poid = int.Parse(Request.QueryString["sid"]);

            }


            Bind(poid);

        }



        /// <summary>
        /// 绑定投票结果
        /// </summary>
        /// <param name="poid"></param>
        public void Bind(int poid)
        {

            #region 结果


            string sql = "";

            // Two statements in one batch return two tables: the subject header and the candidates
            // sorted by polling descending.
            sql = @"  select votename,banner,isshowtitle from  vote_subject where id=" + poid.ToString() + " ; " +
                          " select sid, id, username, Image_big,Image_small, polling from vote_candidate where sid=" + poid.ToString() + " order by polling desc ";



            DataSet ds = DBHelper.Instance.ExeDataSet(sql);

            // If the subject is not found, the title stays empty and the banner stays as picked
            // from the page name. The candidate table is still bound.
            if (ds.Tables[0].Rows.Count > 0)
            {
                Page.Title = lt_title.Text = ds.Tables[0].Rows[0]["votename"].ToString();
                // An isshowtitle of "0" hides the title; any other value shows it.
                lt_title.Visible = ds.Tables[0].Rows[0]["isshowtitle"].ToString() == "0" ? false : true;
                if (ds.Tables[0].Rows[0]["banner"].ToString().Trim() != "")
                {
                    banner = ds.Tables[0].Rows[0]["banner"].ToString().Trim();
                }

            }



            dl_lists.DataSource = ds.Tables[1];
            dl_lists.DataBind();

            #endregion

        }
    }
}
