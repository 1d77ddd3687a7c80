/*
 * Draws a horizontal bar as a one-row HTML table of 20 cells. PercentageOfProgress clamps its
 * input to 0–100 and turns it into a count of filled cells. Render then colours that many leading
 * cells with ForeColor and the rest with BackColor. Vote's results view creates one bar per
 * choice, sets its percentage and colours, and adds it to a table cell.
 */
using System.Web;
using System.Drawing;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft
{
	/// <summary>
	/// A class that mimics a progress bar that can be shown on the web browser.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:ProgressBar runat=server></{0}:ProgressBar>")]
	public class ProgressBar : WebControl, INamingContainer
	{
		/// <summary>
		/// Holds the clamped percentage, always within 0–100 once the setter has run.
		/// </summary>
		private int progress = 0;
		/// <summary>
		/// Holds the number of filled cells, 0 to 20, derived from progress in the setter; only
		/// Render reads it.
		/// </summary>
		private int percentOfProgress = 0;

		// <summary>
		// The constructor sets the default colors.
		// </summary>
		public ProgressBar()
		{
			// The defaults are assigned here because the BackColor and ForeColor overrides only
			// pass values through to the base class.
			this.BackColor = System.Drawing.Color.LightGray;
			this.ForeColor = System.Drawing.Color.Blue;
		}

		/// <summary>
		/// Redefined to change the default to LightGray
		/// </summary>
		public override Color BackColor 
		{
			get 
			{
				return base.BackColor;
			}
			set 
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// Redefined to chang the default to Blue.
		/// </summary>
		public override Color ForeColor 
		{
			get 
			{
				return base.ForeColor;
			}
			set 
			{
				base.ForeColor = value;
			}
		}


		/// <summary>
		/// Returns/Sets the percentage of the progress bar. 
		/// </summary>
		public int PercentageOfProgress
		{
			get
			{
				return this.progress;
			}
			set
			{
				// For example, 130 is stored as 100 and -5 as 0, so the cell count below never
				// goes beyond 0–20.
				if(value > 100)
				{
					this.progress = 100;
				}
				else if (value < 0)
				{
					this.progress = 0;
				}
				else
				{
					this.progress = value;
				}
				// The progress bar is 100px wide. Each point = 5px wide.
				// So boil the 100% width down into 5% chunks.
				if(this.progress != 0) 
				{
					// Integer division truncates, so 47 gives 9 filled cells, 100 gives 20, and
					// anything under 5 gives none.
					this.percentOfProgress = this.progress / 5;
				}
				else
				{
					this.percentOfProgress = 0;
				}
			}
		}
	
		/// <summary>
		/// A fresh table is built on each render from the current colours and cell count, so
		/// property changes made before rendering are reflected.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			// Create the table that will be the container
			Table progressBarTable = new Table();
			// Create the single row that will hold the cells.
			TableRow progressRow = new TableRow();
			// Set the cell spacing of the table.
			progressBarTable.CellPadding = 0;
			progressBarTable.CellSpacing = 0;
			progressBarTable.BorderWidth = 0;
			progressBarTable.Width = 80;
			// Add the row to the table
			progressBarTable.Rows.Add(progressRow);
			// The loop always makes 20 cells; the first percentOfProgress of them take the fore
			// colour.
			for(int i = 0; i < 20; i++)
			{
				TableCell progressCell = new TableCell();
				// Set the width and height of the cell.
				progressCell.Width = 5;
				progressCell.Height = 16;
				// With percentOfProgress at 9, cells 0 through 8 are filled and cells 9 through 19
				// keep the background colour.
				if(i < this.percentOfProgress)
				{
					// Fill it with color
					progressCell.BackColor = this.ForeColor;
				}
				else
				{
					// otw, set the color with the background 
					progressCell.BackColor = this.BackColor;
				}
				// Add the cell to the table
				progressRow.Cells.Add(progressCell);
			}
			// Add the child control
			this.Controls.Add(progressBarTable);
			// Render the child control
			progressBarTable.RenderControl(output);
		}
	}
}
