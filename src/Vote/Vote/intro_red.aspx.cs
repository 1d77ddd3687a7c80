/*
 * Shows one candidate's detail in a FormView on first load, reading the vote_candidate row for the
 * id and sid query values through Helper.GetCache.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


namespace Vote.Vote
{
    public class intro_red : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected FormView fv_detail;

        protected void Page_Load(object sender, EventArgs e)
        {






            if (!Page.IsPostBack)
            {
                string sid = Request.QueryString["sid"];
                string id = Request.QueryString["id"];
                // The key uses the raw query strings while the SQL uses parsed integers, so sid=05
                // and sid=5 make different keys for the same row. A missing or non-numeric value
                // makes int.Parse throw.
                string key = "candidate_id_" + id + "_" + sid;
                string sql = " select * from vote_candidate  WITH(NOLOCK)  where id=" + int.Parse(id) + " and sid=" + int.Parse(sid);
                DataSet ds = Helper.GetCache(key, sql);
             
                fv_detail.DataSource = ds; //如果使用类型化DataSet作为源，则默认插入模板将不会显示
                fv_detail.DataBind();
            }



        }
    }
}
