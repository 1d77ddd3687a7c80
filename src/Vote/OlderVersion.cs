// Classes of the older version that AdmEditItems and showResult use: the votetitle/voteitem tables.
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using domain;

namespace domain
{
    /// <summary>
    /// One voteitem row as Comm and SqlGenerator read and write it; TitleID together with seq is
    /// the key their updates and deletes match on, not the table's id column.
    /// </summary>
    public class Voteitem
    {
        public int TitleID;
        public int seq;
        public string Content;
        public string Link;
        /// <summary>
        /// 1 means a right answer; VoteInput.isRightAnswer gives 1 or 0 and checks its box only for
        /// 1.
        /// </summary>
        public int IsRightAnswer;
    }

    public class Votetitle
    {
        public int Id;
        public int VoteItems;
        public string answer;
    }
}

namespace vote
{
    public static class DB
    {
        public static SqlConnection createConnection()
        {
            return new SqlConnection(Helper.GetCon());
        }
    }

    /// <summary>One item's row on AdmEditItems: its values live in the control's own boxes.</summary>
    public class VoteInput : System.Web.UI.UserControl
    {
        protected Label lblSeq;
        protected TextBox txtContent;
        protected TextBox txtLink;
        protected CheckBox cbRight;

        /// <summary>
        /// int.Parse throws FormatException if the label does not hold a number, such as before seq
        /// was ever set.
        /// </summary>
        public int seq
        {
            get { return int.Parse(lblSeq.Text); }
            set { lblSeq.Text = value.ToString(); }
        }

        public string content
        {
            get { return txtContent.Text; }
            set { txtContent.Text = value; }
        }

        public string link
        {
            get { return txtLink.Text; }
            set { txtLink.Text = value; }
        }

        public int isRightAnswer
        {
            get { return cbRight.Checked ? 1 : 0; }
            set { cbRight.Checked = value == 1; }
        }
    }
}

namespace common
{
    public static class Comm
    {
        /// <summary>
        /// The command has no connection, so it can run only once one is attached, as
        /// exeTransaction does for every command in its list.
        /// </summary>
        internal static SqlCommand Command(string sql, params SqlParameter[] parameters)
        {
            var cmd = new SqlCommand(sql);
            cmd.Parameters.AddRange(parameters);
            return cmd;
        }

        static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            return DBHelper.Instance.ExeDataSet(sql, parameters).Tables[0];
        }

        /// <summary>The ids of a title's items, by seq.</summary>
        public static ArrayList getItemsId(int titleId)
        {
            var ids = new ArrayList();
            // Each entry is the boxed id value, in seq order; a title with no items gives an empty
            // list.
            foreach (DataRow row in Query("select id from voteitem where titleid=@titleid order by seq", new SqlParameter("@titleid", titleId)).Rows)
                ids.Add(row[0]);
            return ids;
        }

        public static Voteitem getVoteitem(int id)
        {
            // Rows[0] throws when no row has this id. The (int) casts throw InvalidCastException
            // on NULL, while content and link become an empty string because DBNull.ToString
            // returns one.
            DataRow row = Query("select * from voteitem where id=@id", new SqlParameter("@id", id)).Rows[0];
            return new Voteitem
            {
                TitleID = (int)row["titleid"],
                seq = (int)row["seq"],
                Content = row["content"].ToString(),
                Link = row["link"].ToString(),
                IsRightAnswer = (int)row["isrightanswer"]
            };
        }

        public static int getVoteNums(int titleId)
        {
            return (int)Query("select voteitems from votetitle where id=@id", new SqlParameter("@id", titleId)).Rows[0][0];
        }

        /// <summary>
        /// Matches by title and position, so it removes every row with that seq and leaves the
        /// other items' seq numbers unchanged.
        /// </summary>
        public static void deleteVoteItem(int titleId, int seq)
        {
            DBHelper.Instance.ExeNonquery("delete from voteitem where titleid=@titleid and seq=@seq",
                new SqlParameter("@titleid", titleId), new SqlParameter("@seq", seq));
        }

        /// <summary>
        /// The update keys on titleid and seq, so it changes the item at that position and cannot
        /// move an item to another title or seq.
        /// </summary>
        public static SqlCommand getUpdateSql(Voteitem item)
        {
            return Command("update voteitem set content=@content, link=@link, isrightanswer=@isrightanswer where titleid=@titleid and seq=@seq", ItemParameters(item));
        }

        /// <summary>
        /// A SqlParameter with a null Value is not sent at all, which makes the statement fail, so
        /// a null Content or Link becomes an empty string.
        /// </summary>
        internal static SqlParameter[] ItemParameters(Voteitem item)
        {
            return new[] { new SqlParameter("@titleid", item.TitleID), new SqlParameter("@seq", item.seq),
                new SqlParameter("@content", item.Content ?? ""), new SqlParameter("@link", item.Link ?? ""),
                new SqlParameter("@isrightanswer", item.IsRightAnswer) };
        }
    }

    public static class SqlGenerator
    {
        public static SqlCommand getInsertSql(Voteitem item)
        {
            return Comm.Command("insert into voteitem(titleid, seq, content, link, isrightanswer) values(@titleid, @seq, @content, @link, @isrightanswer)", Comm.ItemParameters(item));
        }

        /// <summary>The title's statement holds only numbers: its id, item count and the answer's 0/1 digits.</summary>
        public static string getUpdateSql(Votetitle title)
        {
            return "update votetitle set voteitems=" + title.VoteItems + ", answer='" + title.answer + "' where id=" + title.Id;
        }
    }

    public static class DbOperation
    {
        /// <summary>Runs SQL strings and commands in one transaction: true on commit, false after a rollback.</summary>
        public static bool exeTransaction(ArrayList list)
        {
            using (var conn = vote.DB.createConnection())
            {
                conn.Open();
                var tran = conn.BeginTransaction();
                try
                {
                    foreach (object item in list)
                    {
                        // Strings and commands run in list order on one connection; an entry of
                        // any other type throws InvalidCastException from the cast.
                        var cmd = item as SqlCommand ?? new SqlCommand((string)item);
                        // SqlCommand will not run on a connection with a pending transaction
                        // unless its Transaction is set to that transaction, so every entry gets
                        // both.
                        cmd.Connection = conn;
                        cmd.Transaction = tran;
                        cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                    return true;
                }
                catch (SqlException)
                {
                    // Only SqlException rolls back and returns false; any other exception
                    // propagates, and disposing the connection still closes it.
                    tran.Rollback();
                    return false;
                }
            }
        }
    }
}
