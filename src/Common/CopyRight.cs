using System.Web.Configuration;
using System.Web.UI;

namespace Common
{
    public static class CopyRight
    {
        /// <summary>The site must carry its copyright notice (appSettings "copyright"); without it the page ends here.</summary>
        public static void Check(Page page)
        {
            if (string.IsNullOrEmpty(WebConfigurationManager.AppSettings["copyright"]))
            {
                page.Response.Write("The copyright notice (appSettings \"copyright\") is missing from web.config.");
                page.Response.End();
            }
        }
    }
}
