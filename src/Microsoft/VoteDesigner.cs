using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.Design;
using System.Drawing.Design;

namespace Microsoft
{
	/// <summary>
	/// Inheriting from the ControlDesigner base class.
	/// </summary>
	public class VoteDesigner : ControlDesigner
	{
		/// <summary>
		/// Over-ridden to return the proper html to be rendered at design time.
		/// </summary>
		/// <returns>The html as a complete string</returns>
		public override string GetDesignTimeHtml()
		{
			// Cast the component to a Vote
			Vote vote = (Vote)this.Component;
			// Call the rendering at design time
			vote.RenderAtDesignTime();
			// Retrieve the child controls.
			ControlCollection c = vote.Controls;
			// return the GetdDesignTime html
			return base.GetDesignTimeHtml();
		}
	}
}
