namespace Vote.Admin
{
    public partial class Vote_New
    {
        protected global::System.Web.UI.WebControls.TextBox txt_votename;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;

        protected global::System.Web.UI.WebControls.TextBox txt_start;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;

        protected global::System.Web.UI.WebControls.TextBox txt_end;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;

        protected global::System.Web.UI.WebControls.TextBox txt_counts;

        protected global::System.Web.UI.WebControls.TextBox txt_maxperperson;

        protected global::System.Web.UI.WebControls.TextBox txt_banner;

        protected global::System.Web.UI.WebControls.TextBox txt_law;

        protected global::System.Web.UI.WebControls.PlaceHolder ph_add;

        protected global::System.Web.UI.WebControls.PlaceHolder ph_edit1;

        protected global::System.Web.UI.WebControls.PlaceHolder ph_edit2;
    }
}
