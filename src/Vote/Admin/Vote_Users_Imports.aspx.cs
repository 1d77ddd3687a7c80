/*
 * Imports voters into vote_users from an uploaded Excel sheet. The upload is saved under a
 * timestamped name, read into a DataTable, and has each row's password replaced by a hash keyed on
 * the staff code. An optional truncate and the bulk copy then run in one transaction, so a failed
 * copy leaves the existing users in place.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using Dotnet.Utilities;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Vote.Admin
{
    public partial class Vote_Users_Imports : AdmBase
    {
        /// <summary>
        /// Each pair holds a table column and its Excel header. The click handler fills the list
        /// before BulkCopy reads it, and a new page instance per request starts with an empty list.
        /// </summary>
        List<string[]> list = new List<string[]>();
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            list.Add(new[] { "username", "姓名" });
            list.Add(new[] { "staffcode", "员工号" });
            list.Add(new[] { "dept", "部门" });
            list.Add(new[] { "pwd", "密码" });

            // The extension is lower-cased first, so ".XLSX" is accepted as well.
            string ext = Path.GetExtension(fudExcel.PostedFile.FileName).ToLower();
            if (ext != ".xls" && ext != ".xlsx")
            {
                Helper.Result(this, "请上传Excel文件(.xls或.xlsx)");
                return;
            }
            string path = "../temp/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ext;

            //保存文件到服务器
            fudExcel.SaveAs(Server.MapPath(path));

            //读取execl数据
            DataTable dt = ExcelHelper.ExcelToTable(path);
            foreach (DataRow row in dt.Rows)
            {
                // Needs sheet columns headed 员工号 and 密码; the plain password is overwritten in the
                // table before any copy.
                row["密码"] = UserHelper.HashPwd(row["员工号"].ToString(), row["密码"].ToString());
            }

            //清空与导入在同一事务中：导入失败时原有用户不丢失
            using (var conn = new SqlConnection(Helper.GetCon("connectionString")))
            {
                conn.Open();
                // If anything throws before Commit, disposing the connection rolls back both the
                // truncate and the partial copy.
                SqlTransaction tran = conn.BeginTransaction();
                if (cb_del.Checked)
                {
                    new SqlCommand(" truncate table vote_users ", conn, tran).ExecuteNonQuery();
                }
                BulkCopy("vote_users", dt, tran);
                tran.Commit();
            }

            Helper.Result(this, "导入成功");
        }

        
        public void BulkCopy(string strTableName, DataTable dtData, SqlTransaction tran)
        {
            using (SqlBulkCopy copy = new SqlBulkCopy(tran.Connection, SqlBulkCopyOptions.KeepIdentity, tran))
            {
                copy.DestinationTableName = strTableName;
                for (int i = 0; i < list.Count; i++)
                {
                    // Maps each Excel header to its table column; sheet columns not in the list
                    // are not copied.
                    copy.ColumnMappings.Add(list[i][1], list[i][0]);
                }
                copy.WriteToServer(dtData);
                copy.Close();

            }
        }
    }
}
