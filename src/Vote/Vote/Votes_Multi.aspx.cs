/*
 * Multi-choice version of the subject page. It loads the subject and up to 12 candidates, and
 * publishes the subject's counts as the public MAX string. It also switches two pairs of panels
 * depending on whether a hasvote_<sid> cookie exists. The banner and status line work as on the
 * single-choice page, but the admin link is tied to the administrators role.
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
    public class Votes_Multi_Red : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Literal lt_title;
        protected Literal lt_s;
        protected Literal lt_e;
        protected Label lt_intro;
        protected Label Label1;
        protected PlaceHolder pnl_voted2;
        protected PlaceHolder pnl_vote2;
        protected Repeater dl_staff;
        protected PlaceHolder pnl_voted;
        protected PlaceHolder pnl_vote;
        protected Label status;

        public int sid = 0;
        /// <summary>
        /// Holds the subject's counts value as text. It stays "0" when the subject is missing or
        /// reading fails before it is set.
        /// </summary>
        public string MAX = "0";
        public string banner = "";
        protected void Page_Load(object sender, EventArgs e)
        {

            string path = Request.Url.AbsolutePath.ToLower();
            // Lower-casing makes the match case-insensitive, and other page names fall back to the
            // red banner.
            if (path.Contains("votes_multi_blue.aspx"))
            {

                banner = "style_blue/banner.png";
            }
            else if (path.Contains("votes_multi_red.aspx"))
            {

                banner = "style_red/banner.png";
            }
            else
            {
                banner = "style_red/banner.png";

            }

            // A redirect with true ends the response, so sid is always present when it is parsed.
            if (Request.QueryString["sid"] == null) Response.Redirect("Default.aspx", true);
            sid = int.Parse(Request.QueryString["sid"]);

            // select * returns every candidate column, capped at 12 and ordered by orderid then
            // id, both descending.
            string sql = "   select * from  vote_subject where id=" + sid.ToString() + " ; select  top 12  * from vote_candidate where sid=" + sid.ToString() + "  order by orderid desc,id desc ";


            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            if (ds.Tables[0].Rows.Count > 0)
            {
                try
                {
                    // This is read first in the try, so MAX is set even if a later line throws.
                    MAX = ds.Tables[0].Rows[0]["counts"].ToString();



                    // Newlines in the rules text become <br> for display.
                    lt_intro.Text = ds.Tables[0].Rows[0]["law"].ToString().Replace("\n", "<br>");
                    lt_title.Text = Page.Title = ds.Tables[0].Rows[0]["votename"].ToString();

                    lt_s.Text = DateTime.Parse(ds.Tables[0].Rows[0]["starttime"].ToString()).ToString("yyyy-MM-dd");
                    lt_e.Text = DateTime.Parse(ds.Tables[0].Rows[0]["endtime"].ToString()).ToString("yyyy-MM-dd");
                    lt_title.Visible = ds.Tables[0].Rows[0]["isshowtitle"].ToString() == "0" ? false : true;

                    // The banner is trimmed, so a value of only spaces keeps the banner picked
                    // from the page name.
                    if (ds.Tables[0].Rows[0]["banner"].ToString().Trim() != "")
                    {
                        banner = ds.Tables[0].Rows[0]["banner"].ToString().Trim();
                    }

                }
                catch
                {


                }
            }

            dl_staff.DataSource = ds.Tables[1];
            dl_staff.DataBind();

            // Only the cookie's presence matters, whatever its value. Present hides both vote
            // panels and shows both voted panels; absent does the reverse. This page only reads
            // it.
            if (Request.Cookies["hasvote_" + sid.ToString()] == null)
            {
                pnl_vote.Visible = true;
                pnl_voted.Visible = false;
                pnl_vote2.Visible = true;
                pnl_voted2.Visible = false;
            }
            else
            {
                pnl_vote.Visible = false;
                pnl_voted.Visible = true;
                pnl_vote2.Visible = false;
                pnl_voted2.Visible = true;
            }


            if (UserHelper.GetUserId > 0)
            {

                // The user name is HTML-encoded before it is put into the markup.
                status.Text = "<span>您好,<a href=../myprofile.aspx >" + HttpUtility.HtmlEncode(UserHelper.GetUserName) + "</a></span> ";
                // The admin link appears only for users in the administrators role.
                if (UserHelper.IsInAnyRoles("administrators"))
                {
                    status.Text += "<a href='../admin/'>管理中心</a>    ";
                }
                status.Text += " <a href='../Logout.aspx'>退出</a> ";

            }
            else
            {

                status.Text = "<a href='../login.aspx'>请登录</a>   ";


            }
        }
    }
}
