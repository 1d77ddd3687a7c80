/*
 * Casting page for one candidate of one subject, taking sid and id from the query string. It shows
 * the identity fields for the subject's voting mode: login name, staff code and password, client
 * IP, or cookie. On the button it checks the time window and per-mode limits, then inserts a vote
 * row and increments the candidate's tally. Subject rules are put into hidden fields on first load
 * and read again from the database and cookies on every postback, so pollBtn_Click and StartVote
 * work from server values. A random eight-character prefix kept in the "cookiepre" cookie names
 * the per-browser counters used by the cookie mode.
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
using System.Web.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace Vote.Vote
{
    public class Poll_Red : System.Web.UI.Page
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
        protected Label staffList;
        protected DropDownList staffs;
        protected LinkButton pollBtn;

        /// <summary>
        /// Subject id from the query string, set at the start of every request before any other
        /// method reads it.
        /// </summary>
        int sid = 0;
        /// <summary>
        /// Candidate id to preselect in the dropdown on first load.
        /// </summary>
        int id = 0;
        /// <summary>
        /// Per-browser prefix. A new one is made each request, but it is replaced by the stored
        /// cookie when the browser already has one.
        /// </summary>
        public string cookiepre = "";
        //cookie保存的小时时间
        public string time = WebConfigurationManager.AppSettings["cookie_hour"];
        /// <summary>
        /// Order matters: cookiepre must be settled before GetCookie and GetVoteBy build cookie
        /// names and keys from it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            // int.Parse throws when sid or id is missing or not a number, so the page fails before
            // any vote logic runs.
            sid = int.Parse(Request.QueryString["sid"]);
            id = int.Parse(Request.QueryString["id"]);
            cookiepre = System.Guid.NewGuid().ToString().Substring(0, 8);

            if (Request.Cookies["cookiepre"] == null)
            {
                Response.Cookies["cookiepre"].Value = cookiepre;
                // The prefix cookie lives for cookie_hour hours from appSettings. double.Parse
                // throws if that setting is absent or not numeric.
                Response.Cookies["cookiepre"].Expires = DateTime.Now.AddHours(double.Parse(time));
                Response.Cookies["cookiepre"].Path = "/";
            }
            else
            {
                cookiepre = Request.Cookies["cookiepre"].Value;
            }

            if (!Page.IsPostBack)
            {

                GetVoteBy(sid);
                GetCookie();

                // The cache key is per subject, so each subject's candidate list is cached under
                // its own key.
                string key = "candi_" + sid.ToString();
                string sql = @" select id, username from vote_candidate   WITH(NOLOCK)  where sid=" + sid.ToString() + " order by orderid asc ";


                DataSet ds = Common.Helper.GetCache(key, sql);


                staffs.DataSource = ds;
                staffs.DataTextField = "username";
                staffs.DataValueField = "id";
                staffs.DataBind();

                // Setting SelectedValue preselects the candidate from the link. It throws if id is
                // not among this subject's candidates.
                staffs.SelectedValue = id.ToString();

            }
            else
            {
                //投票规则取自服务器与cookie，而非页面回传的隐藏字段
                GetCookie();
                // On postback the subject row from VoteHelper.Subject overwrites voteby, counts
                // and maxperperson, replacing whatever the hidden fields posted back.
                DataRow dr = VoteHelper.Subject(sid);
                hf_voteby.Value = dr["voteby"].ToString();
                hf_counts.Value = dr["counts"].ToString();
                hf_maxperson.Value = dr["maxperperson"].ToString();
            }
        }

        /// <summary>
        /// 获取投票类型,并绘制相应界面
        /// </summary>
        /// <param name="sid"></param>
        public void GetVoteBy(int sid)
        {
            // The parameter sid shadows the field. Page_Load passes the field, so both hold the
            // query-string value.
            string key = "vote_" + sid.ToString();
            string sql = @" select * from vote_subject   WITH(NOLOCK)  where id=" + sid.ToString();


            DataSet ds = Common.Helper.GetCache(key, sql);

            // Rows[0] requires the subject to exist; an unknown sid throws here.
            DataRow dr = ds.Tables[0].Rows[0];


            DateTime st = DateTime.Parse(dr["starttime"].ToString());
            // One day is added so the end date counts in full: et becomes midnight after the
            // stored end day, and a vote on that day still passes.
            DateTime et = DateTime.Parse(dr["endtime"].ToString()).AddDays(1);

            string voteby = dr["voteby"].ToString();
            string counts = dr["counts"].ToString();
            string maxperperson = dr["maxperperson"].ToString();
            hf_voteby.Value = voteby;
            hf_counts.Value = counts;
            hf_maxperson.Value = maxperperson;
            // A start time in year 1900 skips this check, leaving the window open on that side.
            // The end check below follows the same rule.
            if (st.Year != 1900)
            {
                if (st > DateTime.Now)
                {
                    // Returning here leaves the mode-specific labels and fields unset, with the
                    // button hidden and disabled.
                    Helper.Result(this, "投票还未开始");
                    pollBtn.Visible = false;
                    pollBtn.Enabled = false;

                    return;
                }
            }
            if (et.Year != 1900)
            {
                if (et < DateTime.Now)
                {

                    pollBtn.Enabled = false;
                    pollBtn.Visible = false;

                    Helper.Result(this, "投票已经结束");

                    return;
                }
            }

            // A voteby value that matches no case leaves the identity fields as the markup defines
            // them.
            switch (voteby)
            {
                case "votebyloginname":
                    // With no logged-in user, a client script alerts and closes the enclosing
                    // layer dialog, and the button is hidden.
                    if (UserHelper.GetUserId <= 0)
                    {
                        this.Page.RegisterClientScriptBlock("xx", "<script>alert('请先单击底部的登录按钮，登录后投票'); var index = parent.layer.getFrameIndex(window.name);parent.layer.close(index); </script> ");
                        pollBtn.Visible = false;

                        return;
                    }
                    else
                    {
                        lbl_label1name.Text = "登录名";

                        // The login name is filled from the account and the box is disabled, so it
                        // cannot be edited on the page.
                        txt_label1value.Text = UserHelper.GetLoginName;
                        txt_label1value.Enabled = false;
                        tr_pwd.Visible = false;
                    }
                    break;
                case "votebyusername":
                    lbl_label1name.Text = "员工号";

                    txt_label1value.Attributes.Add("style", "background-color:#ffffff");
                    lbl_label2name.Text = "密码";
                    tr_pwd.Visible = true;
                    // Values that StartVote saved in the session are put back, so a returning
                    // voter in the same session sees the fields filled.
                    if (Session["staffcode"] != null)
                    {
                        txt_label1value.Text = Session["staffcode"]?.ToString() ?? "";

                    }
                    if (Session["pwd"] != null)
                    {
                        txt_label2value.Text = Session["pwd"]?.ToString() ?? "";

                    }
                    break;
                case "votebyip":
                    lbl_label1name.Text = "IP地址";
                    // The IP shown is the client address as the server sees it, the same value
                    // StartVote records.
                    txt_label1value.Text = Request.UserHostAddress;
                    txt_label1value.Enabled = false;
                    tr_user.Visible = true;
                    tr_pwd.Visible = false;
                    break;
                case "cookie":

                    lbl_label1name.Text = "Cookie";
                    // The cookie-mode key is prefix + "_sid_" + subject. For example, prefix
                    // ab12cd34 and sid 5 give ab12cd34_sid_5, and StartVote stores this same
                    // string as votekey.
                    txt_label1value.Text = cookiepre + "_sid_" + sid.ToString();
                    txt_label1value.Enabled = false;
                    tr_user.Visible = true;
                    tr_pwd.Visible = false;

                    break;
            }



        }
        /// <summary>
        /// 判断已经投票多少次
        /// </summary>
        public void GetCookie()
        {
            // Counter cookie names are scoped to prefix and subject. For example, prefix ab12cd34
            // and sid 5 give ab12cd34_times_5 and ab12cd34_ulists_5.
            string times = "0";
            string ulists = "";
            string cookie_times = cookiepre + "_times_" + sid.ToString();
            string cookie_ulists = cookiepre + "_ulists_" + sid.ToString();

            #region 初始化时，设置cookie_times了的值  cookie_ulists
            if (Request.Cookies[cookie_times] == null)
            {
                // A browser without the counter starts at 0. The new cookie only goes out with
                // this response, so this request uses the default values.
                Response.Cookies[cookie_times].Value = "0";
                Response.Cookies[cookie_times].Expires = DateTime.Now.AddHours(double.Parse(time));
                Response.Cookies[cookie_times].Path = "/";
            }
            else
            {
                times = Request.Cookies[cookie_times].Value;
            }
            if (Request.Cookies[cookie_ulists] == null)
            {
                Response.Cookies[cookie_ulists].Value = "";
                // The candidate list cookie first gets a 360-day life. StartVote resets it to
                // cookie_hour hours each time it rewrites the list.
                Response.Cookies[cookie_ulists].Expires = DateTime.Now.AddDays(360);
                Response.Cookies[cookie_ulists].Path = "/";
            }
            else
            {
                ulists = Request.Cookies[cookie_ulists].Value;
            }


            #endregion
            // The cookie values are copied into hidden fields for the click handlers. Page_Load
            // runs this again on every postback, so the fields reflect the cookies.
            hf_cookie_times.Value = times;
            hf_cookie_ulists.Value = ulists;
        }


        #region 投票前验证
        /// <summary>
        /// Checks run in a fixed order: the time window, then the per-mode limits, and StartVote
        /// only if all pass. Any failure shows a message and returns without recording a vote.
        /// </summary>
        protected void pollBtn_Click(object sender, EventArgs e)
        {
            // The window is checked again on click, because the page may have been opened while
            // voting was still open.
            if (!VoteHelper.IsOpen(VoteHelper.Subject(sid)))
            {
                Helper.Result(this, "不在投票时间内");
                return;
            }
            // counts is the total number of votes allowed per voter and maxperperson the limit per
            // candidate. A value of 0 or less turns that limit off.
            int counts = int.Parse(hf_counts.Value);
            int maxperperson = int.Parse(hf_maxperson.Value);
            string voteby = hf_voteby.Value;

            int userVoteCounts = 0;
            switch (voteby)
            {
                case "cookie":
                    if (counts > 0)
                    {
                        int times = int.Parse(hf_cookie_times.Value);
                        // For example, with counts 3 and a times cookie of 3, a fourth vote is
                        // refused.
                        if (times >= counts)
                        {
                            Helper.Result(this, "在" + time + "小时内，该账户已经达到投票的限制，无法继续投票");
                            return;
                        }
                    }

                    if (maxperperson > 0)
                    {
                        //同一个人限制
                        string[] ulists = hf_cookie_ulists.Value.Split('_');

                        string sel = staffs.SelectedItem.Value;
                        // The list holds ids joined by underscores with a leading empty entry. For
                        // example, "_4_4_7" splits into "", "4", "4", "7", so candidate 4 counts 2
                        // and is refused when maxperperson is 2.
                        int votesper = (from s in ulists where s == sel select s).Count();
                        if (votesper >= maxperperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperperson.ToString() + "票");
                            return;
                        }
                    }

                    break;

                default:
                    // Staff mode first requires the staff code and hashed password to match a user
                    // who is linked to this subject in vote_subjects_users.
                    if (voteby == "votebyusername")
                    {

                        string sql = @" select count(*) from vote_users  with(nolock) inner join vote_subjects_users  with(nolock) on vote_users.id=vote_subjects_users.uid where sid=" + sid.ToString() + " and  staffcode=@staffcode and pwd=@pwd";
                        object o = Common.DBHelper.Instance.ExeScalar(sql, new SqlParameter("@staffcode", txt_label1value.Text),
                            new SqlParameter("@pwd", UserHelper.HashPwd(txt_label1value.Text, txt_label2value.Text)));
                        if (int.Parse(o.ToString()) <= 0)
                        {
                            Helper.Result(this, "密码错误或者无投票权");
                            return;
                        }



                    }
                    // For the database-backed modes, the total is counted from stored rows with
                    // the same vote key in this subject. For example, counts 1 refuses a second
                    // vote with that key.
                    if (counts > 0)
                    {
                        userVoteCounts = int.Parse(DBHelper.Instance.ExeScalar(" select count(*) from vote_votingdetail with(nolock) where votekey='" + txt_label1value.Text.Replace("'", "''") + "' and sid=" + sid.ToString()).ToString());
                        if (userVoteCounts >= counts)
                        {
                            Helper.Result(this, "该账户已经达到投票的限制，无法继续投票");
                            return;
                        }
                    }
                    break;
            }


            StartVote();

        }

        #endregion


        /// <summary>
        /// 投票执行
        /// </summary>
        public void StartVote()
        {
            #region 记录投票
            // The client IP is stored as voteip in every mode and is also the vote key in IP mode.
            string ip = HttpContext.Current.Request.UserHostAddress;

            int counts = int.Parse(hf_counts.Value);
            int maxperperson = int.Parse(hf_maxperson.Value);
            string voteby = hf_voteby.Value;

            int userVoteCounts = 0;
            string sql = "";
            // The selected id is parsed to a number before it is placed in the SQL text of the
            // count and tally queries.
            string cnd_id = int.Parse(staffs.SelectedItem.Value).ToString();
            // This first switch applies the per-candidate limit for the IP, login and staff modes.
            // In cookie mode it instead updates both counters and inserts the vote itself, so
            // cookie mode has no case in the second switch.
            switch (voteby)
            {
                case "votebyip":




                    // Counts this IP's earlier votes for the chosen candidate in this subject,
                    // compared with maxperperson just below.
                    userVoteCounts = int.Parse(DBHelper.Instance.ExeScalar(" select COUNT(*) from  vote_votingdetail with(nolock)  where sid=" + sid.ToString() + " and candidateid=" + cnd_id + " and votekey='" + ip + "'").ToString());
                    if (maxperperson > 0)
                    {
                        if (userVoteCounts >= maxperperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperperson.ToString() + "票");
                            return;
                        }
                    }
                    break;
                case "votebyloginname":
                    {
                        string key = txt_label1value.Text;
                        userVoteCounts = int.Parse(DBHelper.Instance.ExeScalar(" select COUNT(*) from  vote_votingdetail with(nolock) where sid=" + sid.ToString() + " and candidateid=" + cnd_id + " and votekey='" + key.Replace("'", "''") + "'").ToString());
                        if (maxperperson > 0)
                        {
                            if (userVoteCounts >= maxperperson)
                            {
                                Helper.Result(this, "同一候选人，最多只能够投" + maxperperson.ToString() + "票");
                                return;
                            }
                        }

                        break;
                    }
                case "votebyusername":
                    {
                        // The staff code and password hash are kept in the session so GetVoteBy
                        // can fill the form on the next visit.
                        Session["staffcode"] = txt_label1value.Text;
                        Session["pwd"] = UserHelper.HashPwd(txt_label1value.Text, txt_label2value.Text);
                        userVoteCounts = int.Parse(DBHelper.Instance.ExeScalar(" select COUNT(*) from  vote_votingdetail with(nolock) where sid=" + sid.ToString() + " and candidateid=" + cnd_id + " and votekey='" + txt_label1value.Text.Replace("'", "''") + "'").ToString());
                        if (maxperperson > 0)
                        {
                            if (userVoteCounts >= maxperperson)
                            {
                                Helper.Result(this, "同一候选人，最多只能够投" + maxperperson.ToString() + "票");
                                return;
                            }
                        }
                    }
                    break;
                case "cookie":

                    //保存cookie名字和值
                    string cookie_times = cookiepre + "_times_" + sid.ToString();
                    string cookie_ulists = cookiepre + "_ulists_" + sid.ToString();

                    // The posted counter is incremented, for example 2 becomes 3, and written back
                    // under the same name GetCookie reads.
                    Response.Cookies[cookie_times].Value = (int.Parse(hf_cookie_times.Value) + 1).ToString();


                    Response.Cookies[cookie_times].Expires = DateTime.Now.AddHours(double.Parse(time));
                    Response.Cookies[cookie_times].Path = "/";

                    // Appending "_" and the id keeps the format that pollBtn_Click splits, for
                    // example "_4" becomes "_4_7".
                    Response.Cookies[cookie_ulists].Value = hf_cookie_ulists.Value + "_" + staffs.SelectedItem.Value;


                    // Both counters now expire cookie_hour hours after this vote, so each vote
                    // moves the window forward.
                    Response.Cookies[cookie_ulists].Expires = DateTime.Now.AddHours(double.Parse(time));
                    Response.Cookies[cookie_ulists].Path = "/";

                    #region 统计信息

                    SqlParameter[] t = {
                                    new SqlParameter("@candidateid", staffs.SelectedItem.Value),
                                    new SqlParameter("@candidatename", staffs.SelectedItem.Text),
                                     new SqlParameter("@votekey", cookiepre + "_sid_" + sid.ToString()),
                                       new SqlParameter("@voteip", ip),
                                       new SqlParameter("@votedate",DateTime.Now),
                                        new SqlParameter("@sid",sid)
                    };
                    sql = @" insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid) values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    DBHelper.Instance.ExeNonquery(sql, t);


                    #endregion
                    break;
            }

            // Each mode inserts the detail row with its own vote key: the IP, or the text in the
            // identity box for the login and staff modes.
            switch (voteby)
            {

                case "votebyip":
                    #region 统计信息

                    SqlParameter[] vbip = {
                                    new SqlParameter("@candidateid", staffs.SelectedItem.Value),
                                    new SqlParameter("@candidatename", staffs.SelectedItem.Text),
                                     new SqlParameter("@votekey", ip),
                                       new SqlParameter("@voteip", ip),
                                       new SqlParameter("@votedate",DateTime.Now),
                                        new SqlParameter("@sid",sid)
                                      };
                    sql = @" insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid) values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    DBHelper.Instance.ExeNonquery(sql, vbip);


                    #endregion
                    break;
                case "votebyloginname":
                    {
                        #region 统计信息

                        SqlParameter[] vbln = {
                                    new SqlParameter("@candidateid", staffs.SelectedItem.Value),
                                    new SqlParameter("@candidatename", staffs.SelectedItem.Text),
                                     new SqlParameter("@votekey", txt_label1value.Text),
                                       new SqlParameter("@voteip", ip),
                                       new SqlParameter("@votedate",DateTime.Now),
                                        new SqlParameter("@sid",sid)
                                      };
                        sql = @" insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid)  values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                        DBHelper.Instance.ExeNonquery(sql, vbln);


                        #endregion
                    }
                    break;
                case "votebyusername":
                    {
                        #region 统计信息


                        SqlParameter[] vbun = {
                                    new SqlParameter("@candidateid", staffs.SelectedItem.Value),
                                    new SqlParameter("@candidatename", staffs.SelectedItem.Text),
                                     new SqlParameter("@votekey", txt_label1value.Text),
                                       new SqlParameter("@voteip", ip),
                                       new SqlParameter("@votedate",DateTime.Now),
                                        new SqlParameter("@sid",sid)
                                      };
                        sql = @"


          
insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid)  
values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid )
 
";

                        DBHelper.Instance.ExeNonquery(sql, vbun);


                        #endregion
                    }
                    break;

            }

            // The tally update runs after the detail insert in every mode. The id and sid
            // conditions keep it to the chosen candidate of this subject.
            DBHelper.Instance.ExeNonquery(" update vote_candidate set polling=polling+1 where id=" + cnd_id + " and sid=" + sid.ToString());

            #endregion

            // The script alerts success and closes all layer dialogs in the parent window.
            this.Page.RegisterClientScriptBlock("this", "<script>alert('投票成功'); parent.layer.closeAll();</script>");

        }
    }
}
