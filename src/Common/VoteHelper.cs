using System.Data;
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
    }
}
