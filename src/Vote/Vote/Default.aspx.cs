/*
 * Entry page for voting that picks one vote subject and redirects to the page matching it. The
 * subject comes from the sid query value, or else the current, newest row. Its theme and voteby
 * columns then choose one of four pages.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Vote.Vote
{
    public class Default : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            CopyRight.Check(this.Page);


            #region
            // Defaults used when no subject row is found: red theme with login-name voting, which
            // redirects to votes_red.aspx?sid=-1.
            object sid = -1;

            string theme = "red";

            string voteby = "votebyloginname";
            string sql = "";
            if (Request.QueryString["sid"] != null)
            {
                // A present but non-numeric sid makes int.Parse throw, so only an integer reaches
                // the SQL text.
                sql = " select top 1 id , voteby, theme from vote_subject " +
                      " where id=" + int.Parse(Request.QueryString["sid"]);
            }
            else
            {
                // Without sid, a subject flagged iscurrent sorts first, and among equals the
                // highest id wins.
                sql = " select top 1 id , voteby,theme from vote_subject " +
                      " order by iscurrent desc, id desc ";

            }
            SqlDataReader reader = DBHelper.Instance.ExeDataReader(sql);
            try
            {
                reader.Read();
                if (reader.HasRows)
                {
                    sid = reader["id"].ToString();
                    theme = reader["theme"].ToString();
                    voteby = reader["voteby"].ToString();

                }
                
              
              
                reader.Close();
            }
            catch (Exception ex)
            {

                throw ex;
            
            }

            if (theme == "red" && voteby == "votebyloginname" || (theme == "red" && voteby == "votebyusername"))

            {

                Response.Redirect("votes_red.aspx?sid=" + sid.ToString(), true);

            }
            if (theme == "blue" && voteby == "votebyloginname" || (theme == "blue" && voteby == "votebyusername"))

            {
                Response.Redirect("votes_blue.aspx?sid=" + sid.ToString(), true);



            }

            // votebyip and cookie subjects go to the multi pages. Any theme or voteby outside
            // these pairs matches no branch, and the page renders without redirecting.
            if (theme == "red" && voteby == "votebyip" || (theme == "red" && voteby == "cookie"))

            {
                Response.Redirect("votes_multi_red.aspx?sid=" + sid.ToString(), true);



            }
            if (theme == "blue" && voteby == "votebyip" || (theme == "blue" && voteby == "cookie"))

            {
                Response.Redirect("votes_multi_blue.aspx?sid=" + sid.ToString(), true);


            }

            #endregion
        }
    }
}
