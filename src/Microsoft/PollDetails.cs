/*
 * Reads a poll definition from an XML document and exposes it as read-only values. The root "Poll"
 * element supplies the name and connectionAppSettingKey attributes, its "Question" child gives the
 * question text, and each child element of "Choices" becomes one choice. A choice is keyed by its
 * element name and displayed with its inner text. Vote builds one instance per definition file and
 * caches it. A missing node or attribute raises a NullReferenceException in the constructor, and
 * two choice elements with the same name make SortedList.Add throw.
 */
using System.Xml;
using System.Collections;

namespace Microsoft
{
	/// <summary>
	/// PollDetails is a helper class that is a wrapper over a bunch of data.
	/// </summary>
	internal class PollDetails
	{
		/// <summary>
		/// Stores the name of the Poll
		/// </summary>
		private string name;
		/// <summary>
		/// Stores the connection key which is used to retrieve the connection string.
		/// </summary>
		private string connectionAppSettingKey;
		/// <summary>
		/// Stores the question that is asked.
		/// </summary>
		private string question;
		/// <summary>
		/// Stores the choices in a sorted list.
		/// </summary>
		private SortedList choices = new SortedList();

		/// <summary>
		/// Returns the name of the poll.
		/// </summary>
		public string Name
		{
			get
			{
				// Vote uses the name as the cookie suffix, the results cache key and the @PollName
				// value sent to both stored procedures.
				return this.name;
			}
		}

		/// <summary>
		/// Returns the connection key which is to retrieve the connection string.
		/// </summary>
		public string ConnectionAppSettingKey
		{
			get
			{
				// This is an app-settings key, not a connection string; Vote looks it up only when
				// its own ConnectionString is null.
				return this.connectionAppSettingKey;
			}
		}

		/// <summary>
		/// Returns the question that is asked by this poll.
		/// </summary>
		public string Question
		{
			get
			{
				return this.question;
			}
		}

		/// <summary>
		/// Returns the list of choices that can be answered.
		/// </summary>
		public SortedList Choices
		{
			// Keys are choice element names and values are display texts. SortedList orders the
			// keys, so choices appear sorted by element name, not in document order.
			get
			{
				// The same list instance is returned every time, so a caller that changes it
				// changes the cached copy that every request shares.
				return this.choices;
			}
		}

		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="dom">The xml dom or the document that represents the poll definition.</param>
		public PollDetails(XmlDocument dom)
		{
			// Select the main node in the XML.
			XmlNode pollNode = dom.SelectSingleNode("Poll");
			// Retrieve the Name attribute value.
			this.name = pollNode.Attributes["name"].Value;
			// Get the ConnectionAppSettingKey attribut value.
			this.connectionAppSettingKey = pollNode.Attributes["connectionAppSettingKey"].Value;
			// Get the question
			this.question = pollNode.SelectSingleNode("Question").InnerText;
			// Retrieve the available choices.
			XmlNodeList choiceNodes = pollNode.SelectSingleNode("Choices").ChildNodes;
			// Add each one of these choices to ourselves.
			foreach(XmlNode choice in choiceNodes)
			{
				// Add the choice and the text for that choice.
				this.choices.Add(choice.Name, choice.InnerText);
			}
		}
	}
}
