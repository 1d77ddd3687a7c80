using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.UI;

namespace Common
{
    public static class Helper
    {
        /// <summary>The web.config connection string of that name; any spelling of "connectionString" finds it.</summary>
        public static string GetCon(string name = "connectionString")
        {
            var settings = ConfigurationManager.ConnectionStrings[name] ?? ConfigurationManager.ConnectionStrings["connectionString"];
            return settings.ConnectionString;
        }

        /// <summary>The DataSet of sql, kept in the cache under key for one minute.</summary>
        public static DataSet GetCache(string key, string sql, params SqlParameter[] parameters)
        {
            var ds = HttpRuntime.Cache[key] as DataSet;
            if (ds == null)
            {
                ds = DBHelper.Instance.ExeDataSet(sql, parameters);
                HttpRuntime.Cache.Insert(key, ds, null, DateTime.Now.AddMinutes(1), Cache.NoSlidingExpiration);
            }
            return ds;
        }

        public static void Result(Page page, string msg)
        {
            page.ClientScript.RegisterStartupScript(page.GetType(), "result",
                "<script>alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');</script>");
        }

        /// <summary>True, after telling the user, when a text that is not empty is not a date.</summary>
        public static bool BadDates(Page page, params string[] texts)
        {
            DateTime d;
            if (Array.TrueForAll(texts, t => t == "" || DateTime.TryParse(t, out d))) return false;
            Result(page, "日期格式错误");
            return true;
        }

        public static void Refresh()
        {
            var context = HttpContext.Current;
            context.Response.Redirect(context.Request.Url.PathAndQuery);
        }

        /// <summary>Read from the file: Mono keeps the old AppSettings after UpdateWebconfig (no app restart).</summary>
        public static string GetWebconfig(string key)
        {
            return WebConfigurationManager.OpenWebConfiguration("~").AppSettings.Settings[key]?.Value;
        }

        public static void UpdateWebconfig(string key, string value)
        {
            var config = WebConfigurationManager.OpenWebConfiguration("~");
            config.AppSettings.Settings[key].Value = value;
            config.Save();
        }

        public static DataSet Readxml(string path)
        {
            var ds = new DataSet();
            ds.ReadXml(HttpContext.Current.Server.MapPath(path));
            return ds;
        }

        public static DataTable ReadConfigXml(string path)
        {
            return Readxml(path).Tables[0];
        }

        /// <summary>The value on the row whose first column is key.</summary>
        public static string ReadConfigValue(DataTable table, string key)
        {
            foreach (DataRow row in table.Rows)
                if (row[0].ToString() == key) return row[1].ToString();
            return "";
        }

        /// <summary>Sends a mail over SMTP with the settings of App_Data/email.xml.</summary>
        public static void SendmailViaNet(string to, string subject, string body)
        {
            var mail = ReadConfigXml("~/app_data/email.xml");
            var client = new SmtpClient(ReadConfigValue(mail, "smtp"), int.Parse(ReadConfigValue(mail, "port")))
            {
                EnableSsl = ReadConfigValue(mail, "isssl") == "1"
            };
            if (ReadConfigValue(mail, "username") != "")
                client.Credentials = new NetworkCredential(ReadConfigValue(mail, "username"), ReadConfigValue(mail, "password"));
            var from = new MailAddress(ReadConfigValue(mail, "mail"), ReadConfigValue(mail, "friendlyname"));
            using (var message = new MailMessage(from, new MailAddress(to)) { Subject = subject, Body = body })
                client.Send(message);
        }
    }
}
