/*
 * Gives the subject form a request endpoint, dispatched on the query value "t". "get" writes one
 * subject as a JSON array, "add" inserts a subject, and "update" rewrites one and clears its cache
 * entry. Every value is read from the request, and add and update pass them as SQL parameters.
 * Each branch compares "t" to a different literal, so at most one branch runs per request.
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
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Vote.Admin.ajax
{
    public partial class vote_new : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request["t"] == "get")
            {
                // The id "0" means a new subject, and the response is an empty JSON array.
                if (Request["id"] == "0")
                {
                    Response.Write("[]");
                }
                else
                {
                    int subjectId;
                    // A non-numeric id leaves subjectId at 0, so the query returns no rows and
                    // serializes to "[]".
                    int.TryParse(Request["id"], out subjectId);
                    // Style 120 gives yyyy-mm-dd hh:mi:ss, and nvarchar(10) keeps only the date
                    // part, which is returned as the extra fields start1 and end1.
                    string sql = "select *, convert(nvarchar(10),starttime,120)  start1,  convert(nvarchar(10),endtime,120)  end1 from vote_subject where id=" + subjectId;
                    DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                    // Json.NET writes a DataTable as an array of row objects keyed by column name.
                    string returnStr = JsonConvert.SerializeObject(ds.Tables[0]);
                    Response.Write(returnStr);
                }
            }

            if (Request["t"] == "add")
            {
                var parameters = new SqlParameter[]{
                 new SqlParameter("@votename",Request["votename"]),
                 new SqlParameter("@starttime",Request["starttime"]),
                 new SqlParameter("@endtime",Request["endtime"]),
                 new SqlParameter("@voteby",Request["voteby"]),
  new SqlParameter("@counts",Request["counts"]),
   new SqlParameter("@law",Request["law"]),
   new SqlParameter("@maxperperson",Request["maxperperson"]),
    new SqlParameter("@theme",Request["theme"]),
    new SqlParameter("@banner",Request["banner"]),
        new SqlParameter("@banner2",Request["banner2"]),
        new SqlParameter("@isshowtitle",Request["isshowtitle"])
                };
                string sql = @" insert into vote_subject(
      votename,starttime,endtime,voteby,counts,law,maxperperson,theme, banner,banner2, isshowtitle) 
 values(@votename,@starttime,@endtime,@voteby,@counts,@law,@maxperperson, @theme, @banner, @banner2 , @isshowtitle) ";

                DBHelper.Instance.ExeNonquery(sql, parameters);

            }

            if (Request["t"] == "update")
            {
                var parameters = new SqlParameter[]{
                    new SqlParameter("@votename",Request["votename"]),
                 new SqlParameter("@starttime",Request["starttime"]),
                 new SqlParameter("@endtime",Request["endtime"]),
                 new SqlParameter("@voteby",Request["voteby"]),
  new SqlParameter("@counts",Request["counts"]),
   new SqlParameter("@law",Request["law"]),
   new SqlParameter("@maxperperson",Request["maxperperson"]),
    new SqlParameter("@theme",Request["theme"]),
    new SqlParameter("@banner",Request["banner"]),
        new SqlParameter("@banner2",Request["banner2"]),
        new SqlParameter("@isshowtitle",Request["isshowtitle"]),
         new SqlParameter("@id",Request["id"])

                };
                string sql = @"  
 update vote_subject set votename=@votename, starttime=@starttime, endtime=@endtime, 
voteby=@voteby, counts=@counts, law=@law, 
maxperperson=@maxperperson, theme=@theme, 
banner=@banner, isshowtitle=@isshowtitle, banner2=@banner2  where id=@id
";
                DBHelper.Instance.ExeNonquery(sql, parameters);

                // Drops the cached entry for this subject, such as "vote_7" for id 7, so readers
                // of that key do not get the values from before the update.
                string CacheKey = "vote_" + Request["id"];
                Cache.Remove(CacheKey);
            }


        }
    }

}
