namespace Vote.Admin
{
    public partial class Vote_Candidate_Lists
    {
        protected global::System.Web.UI.WebControls.DropDownList ddl_subject;

        protected global::System.Web.UI.WebControls.Repeater rpt_lists;
    }
}
