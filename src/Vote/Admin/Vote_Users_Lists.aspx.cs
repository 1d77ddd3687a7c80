/*
 * Manages the voter list: checked ids can be deleted in bulk, and new users can be added through
 * an 8 by 4 grid of text boxes. The grid is rebuilt in Page_Load on every request, postbacks
 * included, so the boxes exist again and receive their posted values before the add button's
 * handler reads them. The add handler builds one insert batch with numbered parameters and hashes
 * each password the same way the Excel import does.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Vote.Admin
{
    public partial class Vote_Users_Lists : System.Web.UI.Page
    {
        string sql = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // Must run on every request; without it, the posted text of the dynamic boxes would
            // have no controls to land in.
            GenerateTable(8, 4, Table1);
        }

        protected void lb_delete_Click(object sender, EventArgs e)
        {
            // Keeps only integer entries from hf_ids, so "4,,x,9" becomes "4,9". Empty input skips
            // the delete, and the grid is rebound either way.
            string ids = string.Join(",", (Request["hf_ids"] ?? "").Split(',')
                .Select(s => s.Trim())
                .Where(s => { int n; return int.TryParse(s, out n); }));
            sql = " delete from vote_users where id in (" + ids + ")";
            if (ids != "")
                DBHelper.Instance.ExeNonquery(sql);
            GridView1.DataBind();

        }

        /// <summary>
        /// 动态构造table，共numrows行，numcells列。逐个添加TextBox
        /// </summary>
        /// <param name="numrows"></param>
        /// <param name="numcells"></param>
        public void GenerateTable(int numrows, int numcells, HtmlTable tb)
        {
            int counter = 0;
            for (int i = 0; i < numrows; i++)
            {
                HtmlTableRow row = new HtmlTableRow();

                //生产一行...
                counter++;     //增加计数

                for (int j = 0; j < numcells; j++)
                {
                    HtmlTableCell cell = new HtmlTableCell();
                    TextBox txt = new TextBox();
                    // Gives columns 0 to 3 the classes txt0 to txt3, matching the name, staff
                    // code, department and password order read in btn_add_Click.
                    txt.CssClass = "txt" + j.ToString();
                    cell.Controls.Add(txt);
                    row.Cells.Add(cell);
                }
                tb.Rows.Add(row);
            }
        }

        protected void btn_add_Click(object sender, EventArgs e)
        {
            string name = "";
            string staffcode = "";
            string dept = "";
            string pwd = "";
            string sql1 = "";
            var parameters = new List<SqlParameter>();
            // Starts at row index 1, so row 0 of Table1 is never read.
            for (int i = 1; i < Table1.Rows.Count; i++)
            {
                name = (Table1.Rows[i].Cells[0].Controls[0] as TextBox).Text;
                staffcode = (Table1.Rows[i].Cells[1].Controls[0] as TextBox).Text;
                dept = (Table1.Rows[i].Cells[2].Controls[0] as TextBox).Text;
                pwd = (Table1.Rows[i].Cells[3].Controls[0] as TextBox).Text;
                // Rows with an empty name are skipped. Suffixing the row index keeps parameter
                // names unique in the batch, so row 3 uses @name3, @pwd3, @dept3 and @staffcode3.
                if (name != "")
                {
                    sql1 = sql1 + "  insert into vote_users(username,pwd,dept,staffcode)values(@name" + i + ",@pwd" + i + ", @dept" + i + ", @staffcode" + i + ") ;  ";
                    parameters.Add(new SqlParameter("@name" + i, name));
                    // Hashes the password with the staff code, matching how the import stores pwd.
                    parameters.Add(new SqlParameter("@pwd" + i, UserHelper.HashPwd(staffcode, pwd)));
                    parameters.Add(new SqlParameter("@dept" + i, dept));
                    parameters.Add(new SqlParameter("@staffcode" + i, staffcode));
                }
            }

            // Runs and redirects only when at least one row had a name; otherwise the click does
            // nothing.
            if (sql1 != "")
            {
                DBHelper.Instance.ExeNonquery(sql1, parameters.ToArray());
                Response.Redirect("Vote_Users_Lists.aspx");
            }
        }
    }
}
