namespace Common
{
    /// <summary>The page that admin pages derive from.</summary>
    public class AdmBase : System.Web.UI.Page
    {
    }
}
