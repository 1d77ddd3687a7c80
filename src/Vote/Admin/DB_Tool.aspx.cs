/*
 * Admin page of database maintenance actions: empty the temp folder, truncate user tables not
 * named in a keep file, back up the database to a timestamped .bak file, and run an install script
 * named after the database. Only the install action catches errors, and it writes them to the
 * response. The other actions report success through Helper.Result.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace Helpdesk.Admin
{
    public class DB_Tool : AdmBase
    {
        protected Button btn_back;
        protected Button btn_del;
        protected Button btn_install;
        protected Button btn_clear;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        
        protected void btn_clear_ext_Click(object sender, EventArgs e)
        {
             
            // Deleting recursively and then recreating leaves an empty temp folder whether or not
            // one existed.
            string folderPath = Server.MapPath(AppHelper.GetAppPath() + "temp");
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
            if (!System.IO.Directory.Exists(folderPath))
            {

                System.IO.Directory.CreateDirectory(folderPath);
            }


            Helper.Result(this, "操作成功");  
           
        }
        protected void btn_del_ext_Click(object sender, EventArgs e)
        {

            string  s= GetTable();

            DBHelper.Instance.ExeNonquery(s);

          
            Helper.Refresh();



          
        }
        /// <summary>
        /// Builds one batch of truncate statements. The keep file is lowercased and split on any
        /// whitespace, and each table name from sysobjects type 'U' is lowercased too, so matching
        /// ignores case. With a keep file of "users config", table "Orders" adds " truncate table
        /// orders ; " while "Users" is skipped. If every table is kept the result is an empty
        /// string.
        /// </summary>
        public string GetTable()
        {
            string[] s = File.ReadAllText(Server.MapPath("~/app_data/keep_db.txt")).ToLower().Split(new[] { '\r', '\n', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
           

            string sql = "";
            SqlDataReader reader = DBHelper.Instance.ExeDataReader(" select name from sysobjects where type='U' ");
            string tbname = "";
            while (reader.Read())
            {
                tbname = reader["name"].ToString().ToLower();

                if (Array.IndexOf(s, tbname) >= 0)
                {
                    continue ;
                }
                sql = sql + " truncate table " + tbname + " ; ";
            }
            reader.Close();

            return sql;
        
        }

        protected void btn_back_ext_Click(object sender, EventArgs e)
        {

            if (!System.IO.Directory.Exists(Server.MapPath("../dbback")))
            {
             
                     System.IO.Directory.CreateDirectory(Server.MapPath("../dbback"));
            
            } 
            // The file name is the current local time as 14 digits, year through second, so
            // backups taken in different seconds don't overwrite each other.
            string s = "../dbback/" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
           

            // The connection is never opened here; it only parses the connection string to get the
            // database name.
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            string database = conn.Database;
            // BACKUP TO DISK is carried out by the SQL Server service, so the mapped path must be
            // reachable and writable from the database server.
            string str = " use " + database + "; backup database " + database + " to disk='" + Server.MapPath(s) + "'";
            DBHelper.Instance.ExeNonquery(str);

            Helper.Result(this, "操作成功,请保存数据库,请到服务器dbback文件夹下查看bak文件");  
        }

        protected void btn_install_ext_Click(object sender, EventArgs e)
        {
            SqlConnection conn =new SqlConnection(Helper.GetCon());
         
            string path ="";

                path = conn.Database + ".sql";
            

            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(Server.MapPath("~/app_data/" + path)))
                {
               
                    // Open the connection
                    conn.Open();
                    // Splits the script on lines that are just GO, ignoring case and surrounding
                    // spaces, because GO is a client batch separator rather than T-SQL. Batches
                    // run in order, and any text after the last GO runs as the final batch.
                    while (!sr.EndOfStream)
                    {
                        StringBuilder cmdTextBuilder = new StringBuilder();

                        SqlCommand command = conn.CreateCommand();
                        // Read the file until the GO statement and execute it
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line != null && line.ToUpper().Trim().Equals("GO"))
                            {
                                break;
                            }
                            cmdTextBuilder.AppendLine(line);
                        }
                        
                        command.CommandText = cmdTextBuilder.ToString();
                        command.CommandTimeout = 3000;
                        command.ExecuteNonQuery();
                    }
                }
                Helper.Result(this, "操作成功");  
                
            }
            catch (Exception ex)
            {
                // There is no transaction, so batches that ran before the failing one stay
                // applied.
                Response.Write(string.Format("An error occured: {0}", ex.ToString()));
            }
            finally
            {
                // Close the connection
                if (conn != null)
                {
                    try
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    catch (Exception ex2)
                    {
                        Response.Write(string.Format("Could not close the connection.  Error was {0}", ex2.ToString()));
                    }
                }
            }
        }

        protected void btn_alwayto_Click(object sender, EventArgs e)
        {
             
        }


        protected void btn_clear2_Click(object sender, EventArgs e)
        {
             
        }
    }
}
