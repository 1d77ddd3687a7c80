/*
 * Voting form for the subject given by the sid query value. The first load disables or hides the
 * button when the time window is closed or a hasvote cookie shows this browser already voted. A
 * click re-checks those conditions plus a session verification code, an IP block list and a choice
 * limit. It then records each chosen candidate and sets the cookie so repeat votes are refused
 * until it expires.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;






namespace Vote.Vote
{
    public class Poll_M : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HiddenField hf_voteby;
        protected HiddenField hf_counts;
        protected HiddenField hf_maxperson;
        protected HiddenField hf_cookie_times;
        protected HiddenField hf_cookie_ulists;
        protected HtmlTableRow tr_user;
        protected Label lbl_label1name;
        protected TextBox txt_label1value;
        protected HtmlTableRow tr_pwd;
        protected Label lbl_label2name;
        protected TextBox txt_label2value;
        protected Label passwordLab;
        protected HtmlInputText VerifyCode;
        protected Label staffList;
        protected TextBox txt_ip;
        protected LinkButton pollBtn;

        /// <summary>
        /// Set from the query string on every request, including postbacks, because field values
        /// aren't kept between requests and the click handler needs it.
        /// </summary>
        private int sid = 0;
        public string cookiepre = "" ;

        protected void Page_Load(object sender, EventArgs e)
        {
            sid = int.Parse(Request.QueryString["sid"]);

            if (!Page.IsPostBack)
            {
                string key = "vote_" + sid.ToString();
                string sql = " select * from vote_subject   WITH(NOLOCK)  where id=" + sid.ToString();
                DataSet ds = Helper.GetCache(key, sql);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Any parse error is swallowed by the catch below, which skips the window
                    // checks and leaves the button enabled.
                    try
                    {
                        hf_counts.Value = ds.Tables[0].Rows[0]["counts"].ToString();
                        hf_maxperson.Value = ds.Tables[0].Rows[0]["maxperperson"].ToString();
                        hf_voteby.Value = ds.Tables[0].Rows[0]["voteby"].ToString();

                        DateTime dt = DateTime.Parse(ds.Tables[0].Rows[0]["starttime"].ToString());

                        // One day is added so the end date is inclusive: an end time of midnight
                        // keeps voting open until midnight of the next day.
                        DateTime dt2 = DateTime.Parse(ds.Tables[0].Rows[0]["endtime"].ToString()).AddDays(1);

                        // A year of 1900 marks an unset time, since SQL Server's default datetime
                        // falls in that year. Either bound can be unset on its own.
                        if (dt.Year != 1900)
                        {
                            if (dt > DateTime.Now)
                        {
                          


                            pollBtn.Enabled = false;

                          
                            Helper.Result(this, "投票还未开始");




                            return;


                        }
                    
                        
                        
                        }
                        if (dt2.Year != 1900)
                        {
                            if (dt2 < DateTime.Now)
                        {
                          



                            pollBtn.Enabled = false;

                            Helper.Result(this, "投票已经结束");




                            return;


                        } 
                        
                        }

                      
                    }
                    catch
                    {
                    }
                }
                
                

                //第一步取得客户端真实IP，
                txt_ip.Text = Request.ServerVariables["REMOTE_ADDR"];



                // REMOTE_ADDR is tried first, and the client address property is used only when
                // that comes back empty.
                if (txt_ip.Text == "")
                {
                    txt_ip.Text = Request.UserHostAddress;

                }
                if ( Request.Cookies["hasvote_" + sid.ToString()] == null)
                {


                    return;
                }
                else
                {
                    // maxperperson is shown as the number of hours between votes, matching the
                    // cookie lifetime set after a vote.
                    Helper.Result(this, hf_maxperson.Value + "小时只能投一次，您已经投过了");
                    pollBtn.Visible = false;

                    return;
                
                }

               





            }




        }



        





        protected void pollBtn_Click(object sender, EventArgs e)
        {
            string ip = "";

            ip = Request.UserHostAddress ?? "";


            // Each failed check returns before any database write. The checks run in this order:
            // cookie, voting window, verification code, blocked IP, choice limit.
            if (Request.Cookies["hasvote_" + sid.ToString()] != null)
            {
                RegisterClientScriptBlock("err1", "<script>alert('你已经投过票了!')</script>");
                return;
            }

            DataRow subject = VoteHelper.Subject(sid);
            if (!VoteHelper.IsOpen(subject))
            {
                Helper.Result(this, "不在投票时间内");
                return;
            }

            if (Session["GetCode"] == null)
            {
                this.Page.RegisterClientScriptBlock("error", "<script>alert('验证码过期，请单击验证码重新输入');</script>");


                return;
            }
           
            // The comparison ignores case and surrounding spaces, so "ab3k " matches "AB3K".
            if (VerifyCode.Value.ToLower().Trim() != Session["GetCode"].ToString().ToLower().Trim())
            {
                pollBtn.Enabled = true;
                this.Page.RegisterClientScriptBlock("error", "<script>alert('验证码错误，请单击验证码重新输入');</script>");
            
                return ;
            
            }


            // Single quotes in the address are doubled before it is spliced into the SQL literal.
            int num=int.Parse(DBHelper.Instance.ExeScalar( "  select count(*) from vote_ip_block where ip='"+ip.Replace("'", "''")+"' ").ToString());

            if (num > 0)
            {

                Helper.Result(this, "系统检测到该IP已经进入黑名单，暂停该IP进行投票");




                return;
            
            }

            // Duplicates are removed before counting, and empty entries are ignored. ids "3;5;5;"
            // gives 3, 5 and an empty string, so two choices count, and with counts of 1 that is
            // refused. A counts of 0 or a non-numeric value means no limit.
            string[] ids = Server.UrlDecode(Request.QueryString["ids"]).Split(';').Distinct().ToArray();
            int counts;
            int.TryParse(subject["counts"].ToString(), out counts);
            if (counts > 0 && ids.Count(s => s != "") > counts)
            {
                Helper.Result(this, "最多只能选择" + counts + "个候选人");
                return;
            }
            using (SqlConnection con = new SqlConnection(Helper.GetCon("Connectionstring")))
            {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;

            con.Open();

            string sql = "";


            foreach (string item in ids)
            {
                if (item != "")
                {

                    // The same command is reused for each candidate, so parameters from the
                    // previous pass are cleared first.
                    cmd.Parameters.Clear();

                    SqlParameter[] pars ={
                                            new SqlParameter ("@candidateid",item),
                                              new SqlParameter("@votekey", "cookie"),
                                               new SqlParameter("@voteip",ip),
                                               new SqlParameter("@votedate",DateTime.Now),
                                               new SqlParameter("@sid",this.sid)
                                        };

                    cmd.Parameters.AddRange(pars);





                    // Each batch looks up the candidate's name into a variable and stores it with
                    // the detail row. It raises polling only for a candidate in this subject, and
                    // votekey is always recorded as cookie.
                    sql = @" declare @candidatename nvarchar(100)  
                        select @candidatename=username from vote_candidate where id=@candidateid ;  
                       insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid) values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    sql += "update vote_candidate set polling=polling+1 where id=@candidateid and sid=" + sid;

                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }

            con.Close();
            }




            Response.Cookies["hasvote_" + sid.ToString()].Value = "www_example_org";
            // Expiry is maxperperson hours from now, and Path / makes the cookie visible to every
            // page of the site.
            Response.Cookies["hasvote_" + sid.ToString()].Expires = System.DateTime.Now.AddHours(double.Parse(subject["maxperperson"].ToString()));
            Response.Cookies["hasvote_" + sid.ToString()].Path = "/";
            Session.Remove("GetCode"); //验证码只用一次


            this.Page.RegisterClientScriptBlock("this", "<script>alert('投票成功'); parent.layer.closeAll();</script>");
        }
    }
}
