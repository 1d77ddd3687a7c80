/*
 * Lists one vote's rows from voteDetails, chosen by the voteid query value, as large-font lines
 * showing each option's text and its count.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace vote
{
    public class showResult :System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            string voteid=Request.QueryString["voteid"].ToString();
            using(SqlConnection conn=DB.createConnection())
            {
                conn.Open();
                SqlCommand comm=new SqlCommand("select * from voteDetails where voteID=@voteid",conn);
                // The voteid value is bound as a parameter rather than joined into the SQL text.
                comm.Parameters.AddWithValue("@voteid",voteid);
                SqlDataReader dr=comm.ExecuteReader();
                while(dr.Read())
                {
                    // Columns are read by position, so voteDetails must keep text at index 2 and
                    // an integer at index 3.
                    Response.Write("<font size=10>"+Server.HtmlEncode(dr.GetString(2))+"-"+dr.GetInt32(3).ToString()+"</font><br>");
                }
                dr.Close();
                conn.Close();
            }
        }

    }
}
