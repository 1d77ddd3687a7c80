namespace Vote.Admin
{
    public partial class Vote_Candidate_New
    {
        protected global::System.Web.UI.WebControls.DropDownList ddl_subject;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator f1;

        protected global::System.Web.UI.WebControls.TextBox username;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredEnName;

        protected global::System.Web.UI.WebControls.TextBox dept;

        protected global::System.Web.UI.WebControls.Literal lt_dept;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator Requiredfieldvalidator1;

        protected global::System.Web.UI.WebControls.TextBox staffcode;

        protected global::System.Web.UI.WebControls.HiddenField fm;

        protected global::System.Web.UI.WebControls.HiddenField fm2;

        protected global::Dotnet.Controls.HtmlEdit intro;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_add;

        protected global::System.Web.UI.WebControls.Button btn_add;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_update;

        protected global::System.Web.UI.WebControls.Button btn_update;

        protected global::System.Web.UI.WebControls.Button deleteButton;
    }
}
