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

            string path = "../temp/" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(fudExcel.PostedFile.FileName);

            //保存文件到服务器
            fudExcel.SaveAs(Server.MapPath(path));

            if (cb_del.Checked)
            {
                DBHelper.Instance.ExeNonquery(" truncate table vote_users ");
            }

            //读取execl数据
            DataTable dt = ExcelHelper.ExcelToTable(path);
                  BuckCopy("vote_users", dt);
         
           
            Helper.Result(this, "导入成功");
        }

        
        public void BuckCopy(string strTableName, DataTable dtData)
        {
            var connectionString = Helper.GetCon("connectionString");
            DataTable dt = new DataTable();
            using (SqlBulkCopy copy = new SqlBulkCopy(connectionString, SqlBulkCopyOptions.KeepIdentity))
            {
                copy.DestinationTableName = strTableName;
                for (int i = 0; i < list.Count; i++)
                {
                    copy.ColumnMappings.Add(list[i][1], list[i][0]);
                }
                copy.WriteToServer(dtData);
                copy.Close();

            }
        }
    }
}
