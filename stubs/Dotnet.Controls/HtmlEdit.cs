// Stand-in for the Dotnet.Controls HTML editor control, which can't be had here:
// a multi-line text box whose Text is the candidate's intro.
using System.Web.UI.WebControls;

namespace Dotnet.Controls
{
    public class HtmlEdit : TextBox
    {
        public HtmlEdit()
        {
            TextMode = TextBoxMode.MultiLine;
        }
    }
}
