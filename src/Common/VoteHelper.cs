using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace Common
{
    public static class VoteHelper
    {
        /// <summary>The departments of vote_users as a picker that fills the dept box.</summary>
        public static void SetPopDept(Literal literal)
        {
            var html = new StringBuilder("<select onchange=\"document.getElementById('dept').value=this.value\"><option value=\"\"></option>");
            foreach (DataRow row in DBHelper.Instance.ExeDataSet("select distinct dept from vote_users order by dept").Tables[0].Rows)
            {
                var dept = HttpUtility.HtmlAttributeEncode(row[0].ToString());
                html.Append("<option value=\"" + dept + "\">" + dept + "</option>");
            }
            literal.Text = html.Append("</select>").ToString();
        }

        /// <summary>The vote_subject row of sid, cached under the key the vote pages use.</summary>
        public static DataRow Subject(int sid)
        {
            return Helper.GetCache("vote_" + sid, "select * from vote_subject where id=@id", new SqlParameter("@id", sid)).Tables[0].Rows[0];
        }

        /// <summary>Whether now lies in the subject's vote period, its end day included; a year of 1900 or no date sets no limit.</summary>
        public static bool IsOpen(DataRow subject)
        {
            DateTime st, et;
            bool started = !DateTime.TryParse(subject["starttime"].ToString(), out st) || st.Year == 1900 || st <= DateTime.Now;
            bool ended = DateTime.TryParse(subject["endtime"].ToString(), out et) && et.Year != 1900 && et.AddDays(1) < DateTime.Now;
            return started && !ended;
        }
    }
}
