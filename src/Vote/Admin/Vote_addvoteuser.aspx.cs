/*
 * Links a voter (uid) to a vote subject (sid) in vote_subjects_users when the request carries
 * t=add. The link is only inserted if that pair is not already present, and the response is ended
 * with no markup. Other requests render the page normally.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Common;

namespace Vote.Admin
{
    public class Vote_addvoteuser : AdmBase
    {
        protected TextBox txt_username;
        protected TextBox txt_dept;
        protected Button btn_search;
        protected ListView ListView1;
        protected DataPager DataPager1;
        protected SqlDataSource SqlDataSource1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["t"] == "add")
            {
                // int.Parse throws on a missing or non-numeric sid or uid, so only whole numbers
                // are written into the SQL text.
                int sid = int.Parse(Request["sid"]);
                int uid = int.Parse(Request["uid"]);

                string sql = "";
                // The existence check means the same sid/uid pair sent twice still leaves a single
                // row.
                sql = @" 
               
                declare @uid int
                declare @sid int 
                set @uid=" + uid.ToString() + @"
                set @sid=" + sid.ToString() + @" 
               
              
                if(not exists( select * from vote_subjects_users where sid=@sid and uid=@uid ))
                begin
                  insert into  vote_subjects_users(sid,uid)   values (@sid,@uid) 
                end 
                
";
                DBHelper.Instance.ExeNonquery(sql);

                // Ending the response stops page rendering, so the caller gets an empty body after
                // the insert.
                Response.End();
            }
        }
    }
}
