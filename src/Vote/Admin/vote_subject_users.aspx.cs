/*
 * Admin page class for the users of a vote subject. On load it does no work of its own, and
 * InitDept reads the department names from vote_users.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Common;

namespace Vote.Admin
{
    public class VoteUserBySid : AdmBase
    {
        protected TextBox txt_username;
        protected TextBox txt_dept;
        protected Button btn_search;
        protected ListView lv_lists;
        protected DataPager DataPager1;
        protected SqlDataSource SqlDataSource1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {

            }
        }
        /// <summary>
        /// 获取所有部门
        /// </summary>
        public void InitDept()
        {
            // group by yields each department once, and the result is sorted by name ascending.
            string sql = " select dept  from vote_users group by dept  order by dept asc ";
            string templist = "";
            string tempkey = "";
            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                tempkey = dr["dept"].ToString();
                templist = dr["dept"].ToString();
            }
        }
    }
}
