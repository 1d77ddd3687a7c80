/*
 * Provides the form that adds, edits or deletes one vote candidate. A numeric "id" in the query
 * string switches to edit mode: the candidate's fields are loaded and the update controls are
 * shown instead of the add controls. A new candidate gets one more than the highest orderid in its
 * subject, which puts it at the top of the descending list. Every write clears cache entries and
 * then redirects to the candidate list.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.SqlClient;

namespace Vote.Admin
{
    public partial class Vote_Candidate_New : System.Web.UI.Page
    {
        /// <summary>
        /// Holds 0 in add mode. Page_Load sets it again from the query string on every request,
        /// including postbacks, and the delete handler depends on that; int.Parse throws on a
        /// non-numeric id.
        /// </summary>
        int id = 0;
        string sql = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["id"] != null)
            {
                id = int.Parse(Request.QueryString["id"]);
                Page.Title = "修改候选人";
            }
            if (!Page.IsPostBack)
            {
                VoteHelper.SetPopDept(lt_dept);


                // Loads only ten subjects, current one first. The edit branch below adds the
                // candidate's own subject when it falls outside these ten.
                string sql = " select top 10 id, votename from vote_subject order by iscurrent desc, id desc " +
                             " ";
                ddl_subject.DataSource = DBHelper.Instance.ExeDataSet(sql);
                ddl_subject.DataTextField = "votename"; //定义显示的字段值
                ddl_subject.DataValueField = "id"; //定义实体的字段值
                ddl_subject.DataBind();

                if (id > 0)
                {
                    div_update.Visible = true;
                    // Rows[0] needs a candidate with this id to exist.
                    var v = DBHelper.Instance.ExeDataSet("select * from vote_candidate where id=" + id);
                    username.Text = v.Tables[0].Rows[0]["username"].ToString();
                    staffcode.Text = v.Tables[0].Rows[0]["staffcode"].ToString();
                    intro.Text = v.Tables[0].Rows[0]["intro"].ToString();
                    dept.Text = v.Tables[0].Rows[0]["dept"].ToString();



                    // The hidden fields carry the small (fm) and big (fm2) image paths, which are
                    // posted back unchanged unless the page alters them.
                    fm.Value = v.Tables[0].Rows[0]["image_small"].ToString();
                    fm2.Value = v.Tables[0].Rows[0]["image_big"].ToString();

                    try
                    {
                        string sid = v.Tables[0].Rows[0]["sid"].ToString();
                        // Adds the stored subject as an extra item so that it can be selected. Any
                        // failure here is swallowed, and the dropdown then keeps its default
                        // selection.
                        if (ddl_subject.Items.FindByValue(sid) == null) //不在最近10个投票中
                        {
                            ddl_subject.Items.Add(new ListItem(VoteHelper.Subject(int.Parse(sid))["votename"].ToString(), sid));
                        }
                        ddl_subject.Items.FindByValue(sid).Selected = true;
                    }
                    catch
                    {

                    }
                }
                else
                {
                    div_add.Visible = true;
                }

            }

        }

        protected void btn_add_Click(object sender, EventArgs e)
        {

            // max(orderid) is null when the subject has no candidates. That gives "", then "1",
            // and the first candidate gets 2. With an existing maximum of 7, the new candidate
            // gets 8.
            var orderid = DBHelper.Instance.ExeScalar(" select max(orderid) from vote_candidate where sid=" + ddl_subject.SelectedValue)?.ToString() ?? "";
            if (orderid == "")
            {
                orderid = "1";
            }
            orderid = (int.Parse(orderid) + 1).ToString();
            var parameters = new SqlParameter[]{
                new SqlParameter("@username",username.Text),
                new SqlParameter("@staffcode",staffcode.Text),
                new SqlParameter("@dept",dept.Text),
                new SqlParameter("@intro",intro.Text),
                new SqlParameter("@image_big",fm2.Value),
                new SqlParameter("@image_small",fm.Value) ,
                new SqlParameter("@sid",ddl_subject.SelectedItem.Value),
                new SqlParameter("@orderid",orderid)
            };

            sql = @"

            insert into vote_candidate(username,staffcode,dept,intro,image_small,image_big,sid, orderid)values
              (@username,@staffcode,@dept,@intro,@image_small,@image_big,@sid,@orderid ) 
              select SCOPE_IDENTITY()
             ";
            DBHelper.Instance.ExeScalar(sql, parameters);
            string CacheKey = "candidate";
            // Removes the cached "candidate" entry after the write, so a copy cached before the
            // change is not reused.
            Cache.Remove(CacheKey);
            Response.Redirect("Vote_Candidate_Lists.aspx");

        }

        /// <summary>
        /// The subject can be changed here, but orderid is kept, so a moved candidate keeps its old
        /// position number inside the new subject.
        /// </summary>
        protected void btn_update_Click(object sender, EventArgs e)
        {
            var parameters = new SqlParameter[]{
                new SqlParameter("@id",Request.QueryString["id"]),
                new SqlParameter("@username",username.Text),
                new SqlParameter("@staffcode",staffcode.Text),
                new SqlParameter("@dept",dept.Text),
                new SqlParameter("@intro",intro.Text),
                new SqlParameter("@image_small",fm.Value),
                new SqlParameter("@image_big",fm2.Value), 
                new SqlParameter("@sid",ddl_subject.SelectedItem.Value)
            };

            var sql = @"
           update vote_candidate set 

          username=@username,
          staffcode=@staffcode, 
          dept=@dept, 
          intro=@intro, 
          image_small=@image_small, 
          image_big=@image_big,
          sid=@sid
          where  id=@id
             ";
            DBHelper.Instance.ExeNonquery(sql, parameters);
            string CacheKey = "candidate";
            Cache.Remove(CacheKey);
            Response.Redirect("Vote_Candidate_Lists.aspx");

        }

        protected void DeleteBtn_Click(object sender, EventArgs e)
        {

            // Deletes by the id read from the query string. The per-subject keys use the
            // dropdown's value, which on load was set to the candidate's subject; with id 12 and
            // subject 3, the keys are "candi_3" and "candidate_id_12_3".
            DBHelper.Instance.ExeNonquery(" delete from vote_candidate where id=" + id);
            Cache.Remove("candidate");
            Cache.Remove("candi_" + ddl_subject.SelectedValue);
            Cache.Remove("candidate_id_" + id + "_" + ddl_subject.SelectedValue);
            Response.Redirect("Vote_Candidate_Lists.aspx");
        }
    }



}
