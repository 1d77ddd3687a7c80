/*
 * Lets an admin edit the answer items of one vote title. The first request reads the title id from
 * the query string, builds one VoteInput control per stored item, and keeps the counts in
 * ViewState. Every postback rebuilds that many blank controls so their posted values can be
 * restored. Add and Delete grow or shrink the list; a database row is deleted only when a stored
 * item is removed. OK turns each control into an update or insert SQL statement, adds a title
 * update, and runs them all in one transaction.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

using domain;
using common;


namespace vote
{
	public class AdmEditItems : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.DropDownList ddlItems;
		protected System.Web.UI.WebControls.PlaceHolder ph;
		protected System.Web.UI.WebControls.Button btnDel;
		protected System.Web.UI.WebControls.Button btnAdd;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.IsPostBack)
			{				
				string id = Request.QueryString["id"];
				if(id==null)
				{
					Response.Write("参数错误！");
					Response.End();
					return;
				}

				int idInt = Convert.ToInt32(id);
				// The title id is kept across postbacks because the query string is only read on
				// the first request.
				this.ViewState["titleId"] = idInt;
				IEnumerator itor = Comm.getItemsId(idInt).GetEnumerator();
				int i=0;
				while(itor.MoveNext())
				{
					Voteitem item = Comm.getVoteitem(Convert.ToInt32(itor.Current));
					VoteInput voteUC = (VoteInput)Page.LoadControl("VoteInput.ascx");
					voteUC.seq = item.seq;
					voteUC.content = item.Content;
					voteUC.link = item.Link;
					voteUC.isRightAnswer = item.IsRightAnswer;
					ph.Controls.Add(voteUC);
					i++;
				}
				// DataFieldCount counts the controls on screen, and InitNums counts how many of
				// the leading controls already exist in the database; both start equal.
				this.ViewState["DataFieldCount"] = i;
				this.ViewState["InitNums"] = i;

				setDDLNumber(i);
				// Dropdown values run from 1 to i, so the stored vote count minus one is its
				// index; for example, a count of 3 selects item "3".
				ddlItems.SelectedIndex = Comm.getVoteNums(idInt) - 1;

			}else
			{
				// Controls get seq 1..count on every postback, before the click handlers run and
				// add or remove entries from this list.
				for(int i=1;i<=(int)this.ViewState["DataFieldCount"];i++)
				{
					VoteInput voteUC = (VoteInput)Page.LoadControl("VoteInput.ascx");
					voteUC.seq = i;
					ph.Controls.Add(voteUC);
				}
			}
		}
		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.btnAdd.Click += new EventHandler(btnAdd_Click);
			this.btnDel.Click += new EventHandler(btnDel_Click);
			this.btnOK.Click += new EventHandler(btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		/// <summary>
		/// Add button's responsibility
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnAdd_Click(object sender, EventArgs e)
		{
			//							new control initialize
			//----------------------------------------------------------------------------
			this.ViewState["DataFieldCount"] = (int)this.ViewState["DataFieldCount"] + 1;
			// The new control's seq is one above the previous count; with 3 controls, it gets seq
			// 4.
			int num = Convert.ToInt32(this.ViewState["DataFieldCount"]);
			VoteInput voteUC = (VoteInput)Page.LoadControl("VoteInput.ascx");
			voteUC.seq = num;
			ph.Controls.Add(voteUC);
			//							new control initialize
			//----------------------------------------------------------------------------

			setDDLNumber(num);
		}
		/// <summary>
		/// Del button's responsibility
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDel_Click(object sender, EventArgs e)
		{
			int n = Convert.ToInt32(this.ViewState["DataFieldCount"]);
			int nInit = Convert.ToInt32(this.ViewState["InitNums"]);

			if(n<=0)
				return;

			// A stored row is deleted only once no unsaved controls remain. With InitNums 3 and 5
			// controls, the first two deletes drop only controls, and the third deletes stored
			// item 3.
			if(n==nInit)
			{//				when User want to del some data has stored in database ,you must del in here
				Comm.deleteVoteItem((int)this.ViewState["titleId"],nInit);
				this.ViewState["InitNums"] = nInit -1;
			}
			//							del control
			//----------------------------------------------------------------------------
			n--;
			this.ViewState["DataFieldCount"] = n;
			// After the decrement, n is the index of the last control.
			ph.Controls.RemoveAt(n);
			//							del control
			//----------------------------------------------------------------------------

			setDDLNumber(n);
		}
		/// <summary>
		/// OK button's responsibility
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, EventArgs e)
		{
			int count = 0;
			int nInit = Convert.ToInt32(this.ViewState["InitNums"]);
			// One Voteitem is reused and its fields are overwritten before each SQL string is
			// generated.
			Voteitem voteitem = new Voteitem();

			ArrayList arl = new ArrayList();
			StringBuilder strbd = new StringBuilder();

			foreach(VoteInput viitem in ph.Controls)
			{
				voteitem.Content = viitem.content;
				voteitem.Link = viitem.link;
				voteitem.IsRightAnswer = viitem.isRightAnswer;
				voteitem.seq = viitem.seq;
				voteitem.TitleID = Convert.ToInt32(this.ViewState["titleId"]);
				//					for answer saving
				strbd.Append(viitem.isRightAnswer);
				// The first nInit controls map to stored rows and get updates; any later controls
				// get inserts.
				if(count++ < nInit)
				{// old voteitem's data update
					arl.Add(Comm.getUpdateSql(voteitem));
				}else
				{// new voteitem's data insertion
					arl.Add(SqlGenerator.getInsertSql(voteitem));
				}
			}

			arl.Add(updateVoteTitleSql(strbd.ToString()));

			if(DbOperation.exeTransaction(arl))
				Response.Redirect("AdmList.aspx");
			else
				Response.Write("服务器出现问题，请稍候再试！");
		}

		private void setDDLNumber(int count)
		{
			// The previous selection is kept only if it is still within the new 1..count range.
			string selected = ddlItems.SelectedValue;
			ddlItems.Items.Clear();
			for(int i = 1;i <= count;i++)
			{
				ddlItems.Items.Add(new ListItem(i.ToString(),i.ToString()));
			}
			if(ddlItems.Items.FindByValue(selected) != null)
				ddlItems.SelectedValue = selected;
		}

		private string updateVoteTitleSql(string answer)
		{
			Votetitle votetitle = new Votetitle();
			// If nothing is selected, the null-conditional gives null, which Convert.ToInt32 turns
			// into 0.
			votetitle.VoteItems = Convert.ToInt32(ddlItems.SelectedItem?.Value);
			votetitle.Id = Convert.ToInt32(this.ViewState["titleId"]);
			votetitle.answer = answer;

			return SqlGenerator.getUpdateSql(votetitle);
		}
	}
}
