/*
 * Renders a poll as an ASP.NET server control that either asks the question or shows the results.
 * During Init it loads the poll definition from an XML file, cached under the file path with a
 * file dependency. It then loads the vote counts through the GetVoteCount stored procedure, cached
 * under the poll name, and reads the "ASPNETPoll_" cookie for that poll. CreateChildControls uses
 * the cookie and AllowMultipleVote to build either the voting form or the results table. A vote
 * click calls IncrementPoll, bumps the shared cached counts under a lock, writes the cookie and
 * rebuilds the results. At design time VoteDesigner drives rendering through RenderAtDesignTime
 * instead, skipping cache, cookies and path mapping.
 */
using System;
using System.IO;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Web.Caching;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Configuration;

namespace Microsoft
{
	/// <summary>
	/// Defines the choice of design time possibilities
	/// </summary>
	public enum DesignMode
	{
		/// <summary>
		/// Question makes RenderAtDesignTime show the voting form; Results shows the results view
		/// with no recorded vote.
		/// </summary>
		Question = 0,
		Results = 1
	}

	/// <summary>
	/// Design-time rendering is handed to VoteDesigner, whose GetDesignTimeHtml calls
	/// RenderAtDesignTime before producing the HTML.
	/// </summary>
	[ToolboxData("<{0}:Vote runat=\"server\" />")]
	[
		Designer(typeof(VoteDesigner))
	]
	/// <summary>
	/// Defines a rendered voting ASP.NET server control that durable votes can be sent to.
	/// </summary>
	public class Vote : WebControl, INamingContainer
	{
		// Various styles for the different control elements.
		private Style questionStyle;
		private Style itemStyle;
		private Style buttonStyle;
		/// <summary>
		/// These colours are copied onto every ProgressBar in the results view, overriding the
		/// bar's own defaults.
		/// </summary>
		private System.Drawing.Color barBackColor = System.Drawing.Color.LightGray;
		private System.Drawing.Color barForeColor = System.Drawing.Color.Blue;
		
		// The radiobuttons for selecting the vote
		private RadioButtonList radioButtonList;
		/// <summary>
		/// When true, a cookie from an earlier vote no longer hides the voting form, so the same
		/// browser can vote again.
		/// </summary>
		private bool allowMultipleVotes = false;
		// The details of the poll 
		private PollDetails polldetails;
		// The result of the poll;
		private SortedList pollresults;
		// The cookie available on the client side.
		private HttpCookie cookie;
		// Text defined by the client, or default of "Vote"
		private string buttonText = "Vote";
		// The sql connection string
		private string dbConnectionString;
		// Path to the XML info.
		private string pathToXml = "I:\\Inetpub\\wwwroot\\poll\\poll.xml";
		// Flag that tells if you are at design time or not.
		private bool isDesignTime = true;
		// Allows the design-time to be set as asking the question or showing results.
		private DesignMode designMode = DesignMode.Question;


		/// <summary>
		/// The constructor
		/// </summary>
		public Vote()
		{
			// isDesignTime is decided once, here, and stays true only when no Context is available
			// at construction. Every cache, cookie and MapPath access below is guarded by it.
			if(this.Context != null)
			{
				this.isDesignTime = false;
			}
		}

		/// <summary>
		/// Initialize the control.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// Loading at Init makes polldetails, pollresults and cookie available before
			// CreateChildControls or the button handler run.
			this.InitializeControl();
		}

		/// <summary>
		/// Loads the poll details, the poll results and the cookie.
		/// </summary>
		private void InitializeControl()
		{
			// Order matters: GetPollResults and GetCookie both read polldetails.Name, so the
			// details must be loaded first.
			this.polldetails = GetPollDetails();
			this.pollresults = GetPollResults();
			this.cookie = GetCookie();
		}

		/// <summary>
		/// Either set the Name or get the value of the boolean AllowMultipleVote field.
		// This value determines if multiple votes can be taken from the same user or not.
		/// </summary>
		[Category("Behavior"),PersistenceMode(PersistenceMode.Attribute),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public bool AllowMultipleVote
		{
			get
			{ 
				return this.allowMultipleVotes;
			}
			set
			{
				this.allowMultipleVotes = value;
			}				
		}

		/// <summary>
		/// Either sets the connection string or gets the value of the dbConnectionString field.
		/// The connection string is used for persistance.
		/// </summary>
		[Category("Data"),PersistenceMode(PersistenceMode.Attribute),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string ConnectionString
		{
			get
			{ 
				return this.dbConnectionString;
			}
			set
			{
				// When non-null, this string takes precedence over the app setting named in the
				// XML, both for reading counts and for recording a vote.
				this.dbConnectionString = value;
			}				
		}

		/// <summary>
		/// Either sets the height or gets the value of the height field.
		/// </summary>
		[Category("Layout"),PersistenceMode(PersistenceMode.Attribute),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public override Unit Height 
		{
			get 
			{
				return base.Height;
			}
			set 
			{
				base.Height = value;
			}
		}

		/// <summary>
		/// Either sets the height or gets the value of the width field.
		/// </summary>
		[Category("Layout"),PersistenceMode(PersistenceMode.Attribute),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public override Unit Width 
		{
			get 
			{
				return base.Width;
			}
			set 
			{
				base.Width = value;
			}
		}

		/// <summary>
		/// Either sets the button text or gets the value of the buttonText field.
		/// </summary>
		[PersistenceMode(PersistenceMode.Attribute),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string ButtonText
		{
			get
			{
				return this.buttonText;
			}
			set
			{
				this.buttonText = value;
			}
		}

		/// <summary>
		/// Returns or sets the value of the question style to show for the question section.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty),Category("Style"),DefaultValue((string)null),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style QuestionStyle 
		{
			get 
			{
				if(this.questionStyle == null) 
				{
					// The style is created on first read, so it exists only if markup or code has
					// asked for it.
					this.questionStyle = new Style();
				}
				return this.questionStyle;
			}
		}

		/// <summary>
		/// Returns or sets the style for the voting part.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty),Category("Style"),DefaultValue((string)null),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style ItemStyle 
		{
			get 
			{
				if(this.itemStyle == null) 
				{
					this.itemStyle = new Style();
				}
				return this.itemStyle;
			}
		}

		/// <summary>
		/// Returns or sets the style for the funtions in the control.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty),Category("Style"),DefaultValue((string)null),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Style ButtonStyle 
		{
			get 
			{
				if(this.buttonStyle == null) 
				{
					this.buttonStyle = new Style();
				}
				return this.buttonStyle;
			}
		}

		/// <summary>
		/// Sets the design mode: whether the control shows the question or the results at design-time.
		/// </summary>
		[Category("Designer"),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DesignMode DesignMode
		{
			get
			{
				return this.designMode;
			}
			set
			{
				this.designMode = value;
			}
		}

		/// <summary>
		/// Returns or sets the Path value, which specifies the location of the XML document.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty),Category("Data"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string Path
		{
			get
			{
				return this.pathToXml;
			}
			set
			{
				// At design time the assignment is ignored and the default path is kept. At
				// runtime the given path is mapped to a physical file path, which serves both as
				// the load source and as the details cache key. It only takes effect if assigned
				// before OnInit reads it.
				if(!this.isDesignTime)
				{
					this.pathToXml = this.Context.Server.MapPath(value);
				}
			}
		}

		/// <summary>
		/// Returns the collection of child controls. This is overridden to ensure 
		/// creation of the child controls.
		/// </summary>
		public override ControlCollection Controls 
		{
			get 
			{
				// Any read of Controls, including Clear in RenderAtDesignTime and VoteButtonClick,
				// first makes sure CreateChildControls has run; at design time that method builds
				// nothing.
				EnsureChildControls();
				return base.Controls;
			}
		}

		/// <summary>
		/// Sets or gets the BackColor for the vote bar.
		/// </summary>
		[Category("Style"),PersistenceMode(PersistenceMode.Attribute)]
		public Color BarBackColor
		{
			get
			{
				return this.barBackColor;
			}
			set
			{
				this.barBackColor = value;
			}
		}
		
		/// <summary>
		/// Sets or gets the ForeColor for the vote bar.
		/// </summary>
		[Category("Style"),PersistenceMode(PersistenceMode.Attribute)]
		public Color BarForeColor
		{
			get
			{
				return this.barForeColor;
			}
			set
			{
				this.barForeColor = value;
			}
		}
		

		/// <summary>
		/// Called from the designer to render the control at design time and to set how it should be rendered
		/// </summary>
		public void RenderAtDesignTime()
		{
			// Not design-time, so return.
			if(!this.isDesignTime)
			{
				return;
			}

			// If we are in design time, then initialize the control.
			if(this.isDesignTime)
			{
				// Each design-time call reloads the XML and results with no caching, so edits to
				// the definition show up on the next redraw.
				InitializeControl();
			}

			// Clear any old controls
			this.Controls.Clear();
			// Without a connection string at design time, both branches see empty results, so the
			// Results view shows every choice at 0%.
			if(this.designMode == DesignMode.Question)
			{
				HasNotVoted();
			}
			else // = DesignMode.Results
			{
				HasVoted(null);
			}
		}

		/// <summary>
		/// Get the cookie.
		/// </summary>
		/// <returns>The cookie, or null</returns>
		private HttpCookie GetCookie()
		{
			// Can't get cookie at design time
			if(this.isDesignTime)
			{
				// At runtime the cookie is named "ASPNETPoll_" plus the poll name, the same name
				// VoteButtonClick writes. Polls with different names therefore keep separate vote
				// markers.
				return null;
			}
			else
			{
				// return the cookie
				return this.Context.Request.Cookies["ASPNETPoll_" + this.polldetails.Name];
			}
		}

		/// <summary>
		/// Get the poll details.
		/// </summary>
		/// <returns>The poll details.</returns>
		private PollDetails GetPollDetails()
		{
			// If you are not in design mode, and the cache contains the path to the file, return it.
			if(!this.isDesignTime && this.Context.Cache[this.pathToXml] != null)
			{
				// The cached details are dropped when the XML file changes, because of the
				// CacheDependency inserted below, so the next request re-parses the file.
				return (PollDetails)this.Context.Cache[this.pathToXml];
			}
			// Create a new instance of a PollDetail object.
			PollDetails pollDetails;
			// Create a new XML document
			XmlDocument pollDetailsDom = new XmlDocument();
			// Load the XML file from the given path
			pollDetailsDom.Load(this.pathToXml);
			// Create a new PollDetails instance from the XML Document
			pollDetails = new PollDetails(pollDetailsDom);

			// If we are not at design time, cache the information.
			if(!this.isDesignTime)
			{
				// Create a dependancy on the path
				CacheDependency dependency = new CacheDependency(this.pathToXml);
				// Cache the document along with it and insert it into the Cache.
				this.Context.Cache.Insert(this.pathToXml, pollDetails, dependency);
			}
			// At design time a new instance is returned on every call and nothing is cached.
			return pollDetails;
		}

		/// <summary>
		/// Get the poll results
		/// </summary>
		/// <returns>A SortedList of the poll results.</returns>
		private SortedList GetPollResults()
		{
			// Create a new SortedList of poll results.
			SortedList pollResults = new SortedList();
			SqlDataReader reader;
			SqlParameter parameter;
			// Create a SqlConnection.
			SqlConnection connection = null;

			// We are not at design time, and the cache contains the name of the poll, then return it
			// using the cached value. -- Cache is like an in memory application variable.
			if(!this.isDesignTime && this.Context.Cache[this.polldetails.Name] != null)
			{
				// Counts are cached under the poll name with no dependency or expiry. The returned
				// list is the same object every request and VoteButtonClick share, which is why
				// readers and the writer lock its SyncRoot.
				return (SortedList)this.Context.Cache[this.polldetails.Name];
			}

			// Get the connection string from the local copy of it if it exists.
			if(this.dbConnectionString != null)
			{
				// The ConnectionString property wins. The app setting named by the XML is used
				// only at runtime and only when the property is null.
				connection = new SqlConnection(this.dbConnectionString);
			}
			else if (!this.isDesignTime) 
			{
				// Otherwise, get the connection string from the application settings
				// using the key given in the XML file.
				connection = new SqlConnection(ConfigurationSettings.AppSettings[this.polldetails.ConnectionAppSettingKey]);
			}
			// No connection string at design time: render with no votes.
			if(connection == null)
			{
				// This branch is reached only at design time with no ConnectionString, giving an
				// empty list so every choice reads as zero votes.
				return pollResults;
			}

			// Initialize the command object.
			SqlCommand command = new SqlCommand("GetVoteCount", connection);

			// Set the type of the command to be a stored procedure.
			command.CommandType = CommandType.StoredProcedure;

			// Create a new SqlParameter
			parameter = command.Parameters.Add(new SqlParameter("@PollName", SqlDbType.NVarChar, 128));
			// The procedure is expected to return one row per voted choice, with a string Vote
			// column and an int VoteCount column.
			parameter.Value = this.polldetails.Name;

			// Open the connection.
			connection.Open();
			try
			{
				// Execute the reader.
				reader = command.ExecuteReader(CommandBehavior.CloseConnection);

				// Vote values are the choice keys stored by IncrementPoll. A repeated Vote value
				// makes SortedList.Add throw, and the finally block still closes the connection.
				while (reader.Read())
				{
					// Add the vote count from the SQL table to the SortedList.
					pollResults.Add((string)reader["Vote"], (int)reader["VoteCount"]);
				}

				// Close the reader, which also closes the connection.
				reader.Close();
			}
			finally
			{
				// Also closed when reading fails.
				connection.Close();
			}

			// Not at design time, so insert the poll results into the Cache 
			if (!this.isDesignTime)
			{
				// The list is cached only at runtime; later requests reuse it and see votes added
				// in memory by VoteButtonClick.
				this.Context.Cache.Insert(this.polldetails.Name, pollResults);
			}
			
			return pollResults;
		}

		/// <summary>
		/// Creates the child controls depending on whether the user has voted before.
		/// </summary>
		protected override void CreateChildControls()
		{
			if(this.isDesignTime)
			{
				// At design time the children are built by RenderAtDesignTime instead, so this
				// leaves the collection empty.
				return;
			}
			// With no cookie, or with multiple votes allowed, the form is shown. Only a cookie
			// combined with AllowMultipleVote false leads to the results view.
			if(cookie == null)
			{
				// The user has not voted before.
				HasNotVoted();
				return;
			}
			else if(this.allowMultipleVotes)
			{
				// The user wants to display the voting screen
				HasNotVoted();
				return;
			}
			else
			{
				// The cookie isnt null and multiple votes were not permitted.
				HasVoted(this.cookie.Value);
				// The cookie value is the choice key written by VoteButtonClick, used by HasVoted
				// to show which choice this browser picked.
				return;
			}
		}

		/// <summary>
		/// Display the voting buttonText and radiobutton list
		/// </summary>
		protected void HasNotVoted()
		{
			// Define the local variables and child-controls.
			Table voteTable = new Table();
			TableRow questionRow = new TableRow();
			TableRow choiceRow = new TableRow();
			TableRow buttonRow = new TableRow();

			TableCell questionCell = new TableCell();
			TableCell choiceCell = new TableCell();
			TableCell buttonCell = new TableCell();

			Button voteButton = new Button();

			// Kept in a field so VoteButtonClick can read the selection after the postback.
			radioButtonList = new RadioButtonList();

			// Add the event handler for the voting buttonRow. 
			voteButton.Click += new EventHandler(this.VoteButtonClick);
			
			// Show the question
			questionCell.Text = this.polldetails.Question;
			// Apply the style to it.
			questionRow.ControlStyle.CopyFrom(this.questionStyle);
			// Add what we have till now.
			questionRow.Cells.Add(questionCell);
			voteTable.Rows.Add(questionRow);
			
			// Attach the style to the radio button list.
			radioButtonList.ControlStyle.CopyFrom(this.itemStyle);
			// Add the choices iterartively to the radio button list.
			foreach(string key in this.polldetails.Choices.Keys)
			{
				// Each item shows the choice's display text but carries the element-name key as
				// its value. That key is sent to IncrementPoll and stored in the cookie.
				radioButtonList.Items.Add(new ListItem((string)this.polldetails.Choices[key], key));
			}
			
			// Add the radio button list to a cell
			choiceCell.Controls.Add(radioButtonList);
			// add the cell to a row
			choiceRow.Cells.Add(choiceCell);
			// Add the row to the table
			voteTable.Rows.Add(choiceRow);

			// Show the buttonText's text
			voteButton.Text = this.buttonText;
			// Attach the style to the buttonText
			voteButton.ControlStyle.CopyFrom(this.buttonStyle);
			// Add the buttonText to the cell
			buttonCell.Controls.Add(voteButton);
			// Add the cell to the row
			buttonRow.Cells.Add(buttonCell);
			// Add the row to the table.
			voteTable.Rows.Add(buttonRow);

			// Add the table to the control
			this.Controls.Add(voteTable);
		}


		/// <summary>
		/// Display the results of the poll
		/// </summary>
		/// <param name="votedFor"></param>
		protected void HasVoted(string votedFor)
		{
			// number of total votes
			int totalVotes = 0;

			// Define the local variables and child controls
			Table resultsTable = new Table();
			TableRow questionRow = new TableRow();
			TableRow detailsRow = new TableRow();
			TableRow totalsRow = new TableRow();

			TableCell questionCell = new TableCell();
			TableCell detailsCell = new TableCell();
			TableCell totalsCell = new TableCell();

			// Set the border
			resultsTable.BorderWidth = 0;

			// Set the text in question cell.
			questionCell.Text = this.polldetails.Question;
			// Merge the 3 cells by setting colspan
			questionCell.ColumnSpan = 3;
			// Apply the style to it
			questionCell.ControlStyle.CopyFrom(this.questionStyle);

			// Add the question cell to the row
			questionRow.Cells.Add(questionCell);
			// Add the question row to the table.
			resultsTable.Rows.Add(questionRow);

			// Generate the total number of votes.
			lock(this.pollresults.SyncRoot)
			foreach(string key in this.pollresults.Keys)
			{
				// The lock is needed because the cached list is shared with other requests that
				// may be incrementing it in VoteButtonClick.
				totalVotes += (int)this.pollresults[key];
			}

			// Calculate the vote details; go through the poll, and every poll consists of a choice row,
			// and goes into three cells -- the choice text, the bar, and the percentage.
			foreach(string choice in this.polldetails.Choices.Keys)
			{
				double percentage = 0;
				int numberVotes = 0;

				TableRow voteRow = new TableRow();

				TableCell percentageCell = new TableCell();
				TableCell barCell = new TableCell();
				TableCell choiceCell = new TableCell();
				
				ProgressBar progressBar = new ProgressBar();
				
				// get the number of votes
				lock(this.pollresults.SyncRoot)
				if(this.pollresults[choice] != null)
				{
					// A choice with no row in the results counts as 0. For example, 3 of 8 total
					// votes gives a percentage of 37.5; with a total of 0 the division yields NaN.
					numberVotes = (int)this.pollresults[choice];
				}

				// Calculate the percentage
				percentage = ((double)numberVotes/(double)totalVotes)*100;

				// Set the text for the choice cell.
				choiceCell.Text = ((string)this.polldetails.Choices[choice]) +": ";
				// Set the alignment in the choice cell. The vertical alignment is top.
				choiceCell.VerticalAlign = VerticalAlign.Top;
				// apPLY THE STYLE.
				choiceCell.ControlStyle.CopyFrom(this.itemStyle);
				// Add the wrapping property to it.
				choiceCell.Wrap = false;

				// Set the progress bar percentage
				progressBar.PercentageOfProgress = Double.IsNaN(percentage) ? 0 : (int)percentage;
				// Set the progress bar color
				progressBar.BackColor = this.BarBackColor;
				// The bar receives the truncated percentage, so 37.5 becomes 37 and fills 7 of its
				// 20 cells; NaN is passed as 0.
				progressBar.ForeColor = this.BarForeColor;

				// Add the progress bar to the bar cell.
				barCell.Controls.Add(progressBar);
				// Set the alignment of the cell
				barCell.HorizontalAlign = HorizontalAlign.Right;
				barCell.VerticalAlign = VerticalAlign.Top;
				// The bar table is given a fixed width of 100 here, independent of the control's
				// own Width.
				barCell.Width = 100;

				// set the percent cell.
				if(Double.IsNaN(percentage) || 0 == percentage)
				{
					// Both the NaN from a zero total and an actual zero show as (0%). Otherwise,
					// 37.5 is formatted with one decimal as (37.5%).
					percentageCell.Text = "(0%)";
				}
				else
				{
					// Format the percentage to one decimal place
					percentageCell.Text = "(" + percentage.ToString("##.#") + "%)";
				}

				// Set the alignment in the vote cell.
				percentageCell.HorizontalAlign = HorizontalAlign.Left;
				percentageCell.VerticalAlign = VerticalAlign.Top;
				// Apply the style to it.
				percentageCell.ControlStyle.CopyFrom(this.itemStyle);

				// Add all the cells to the row
				voteRow.Cells.Add(choiceCell);
				voteRow.Cells.Add(barCell);
				voteRow.Cells.Add(percentageCell);

				// Add the vote row to the table
				resultsTable.Rows.Add(voteRow);
			}


			// Provide space between the poll results and statistics
			detailsCell.ColumnSpan = 3;
			// Set the horizontal alignment.
			detailsCell.HorizontalAlign = HorizontalAlign.Right;
			// set the style.
			detailsCell.ControlStyle.CopyFrom(this.itemStyle);
			// Add the details cell to the row.
			if(this.isDesignTime)
			{
				// At design time votedFor is null, so no choice is looked up and the label stays
				// bare.
				detailsCell.Text = "Your vote:";
			}
			else
			{
				// votedFor is a choice key from the cookie or the selection. A key not in Choices
				// returns null, which concatenates as an empty string.
				detailsCell.Text = "Your vote: <b>" + this.polldetails.Choices[votedFor] +"</b>";
			}
			// The rows end up ordered as question, one row per choice, your vote, then total
			// votes.
			detailsRow.Cells.Add(detailsCell);
			// Add the details row.
			resultsTable.Rows.Add(detailsRow);


			// Set the totals caption text.
			totalsCell.Text = "Total votes: <b>"+ totalVotes+"</b>";
			// Build the style for the totals cell.
			totalsCell.ControlStyle.CopyFrom(this.itemStyle);
			// Set the totals cell to spanc. 3 columns.
			totalsCell.ColumnSpan = 3;
			// Align the text to the right
			totalsCell.HorizontalAlign = HorizontalAlign.Right;
			// Add the total row.
			totalsRow.Cells.Add(totalsCell);
			// Add the totals row to the table -- which in turn adds it to the control.
			resultsTable.Rows.Add(totalsRow);


			// Add the table of results to the control
			this.Controls.Add(resultsTable);
		}

		/// <summary>
		/// The event handler for the handling the click of the buttonRow
		/// </summary>
		private void VoteButtonClick(object sender, EventArgs e)
		{
			// Nothing was chosen, so there is no vote to record.
			if(this.radioButtonList.SelectedItem == null)
			{
				// With no selection nothing is written and the form stays as built.
				return;
			}
			// Create a connection.
			SqlConnection connection = new SqlConnection(this.dbConnectionString ?? ConfigurationSettings.AppSettings[this.polldetails.ConnectionAppSettingKey]);
			// Create a command object that will call the stored procedure.
			SqlCommand command = new SqlCommand("IncrementPoll", connection);
			// The type of the command is a stored proc.
			command.CommandType = CommandType.StoredProcedure;
			// Add in the poll name
			SqlParameter parameter = command.Parameters.Add(new SqlParameter("@PollName", SqlDbType.NVarChar, 128));
			// The connection string follows the same precedence as GetPollResults: the
			// ConnectionString property first, then the app setting named in the XML.
			parameter.Value = this.polldetails.Name;
			// Add in the vote value.
			parameter = command.Parameters.Add(new SqlParameter("@Vote", System.Data.SqlDbType.Char));
			// The value sent is the selected choice's key, which GetVoteCount later returns in its
			// Vote column.
			parameter.Value = this.radioButtonList.SelectedItem.Value;
			// Open the connection
			connection.Open();
			try
			{
				// Execture the command
				command.ExecuteNonQuery();
			}
			finally
			{
				// Close the connection
				connection.Close();
			}
			// Change the local copy of the database as well: so that the difference is noticable.
			// The cached list is shared by all requests, so one vote changes it at a time.
			lock(this.pollresults.SyncRoot)
			if(this.pollresults[this.radioButtonList.SelectedItem.Value] == null)
			{
				// A choice missing from the cached counts starts at 1; otherwise its count goes up
				// by one. This keeps the redisplayed totals in line with the database without
				// reloading them.
				this.pollresults[this.radioButtonList.SelectedItem.Value] = 1;
			}
			else
			{
				// This write changes the cached list every request reads. The new count, the
				// cookie set below and the rebuilt results all use the same selected key.
				this.pollresults[this.radioButtonList.SelectedItem.Value] = (int)this.pollresults[this.radioButtonList.SelectedItem.Value] + 1;
			}
			// Create a cookie name
			string cookieName = "ASPNETPoll_" +  this.polldetails.Name;
			// Clear the response
			this.Context.Response.Clear();
			// Add the cookie with an expiry date of 2 months from now
			this.Context.Response.Cookies[cookieName].Expires = DateTime.Now.AddMonths(2);
			// Set the cookie value to the vote selected.
			this.Context.Response.Cookies[cookieName].Value = this.radioButtonList.SelectedItem.Value;
			// Clear the controls from the response
			this.Controls.Clear();
			// Call HasVoted(Value had cookie) to redisplay everything.
			HasVoted(this.radioButtonList.SelectedItem.Value);
		}
	}
}
