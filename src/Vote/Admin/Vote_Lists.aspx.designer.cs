namespace Vote.Admin
{
    public partial class Vote_Lists
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;

        protected global::System.Web.UI.WebControls.TextBox txt_key;

        protected global::System.Web.UI.WebControls.Button btn_search;

        protected global::System.Web.UI.WebControls.GridView gv1;

        protected global::System.Web.UI.WebControls.SqlDataSource sds;
    }
}
