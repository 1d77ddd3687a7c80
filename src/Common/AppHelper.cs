using System.Web;

namespace Common
{
    public static class AppHelper
    {
        /// <summary>The application's virtual path, ending in '/'.</summary>
        public static string GetAppPath()
        {
            return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/";
        }
    }
}
