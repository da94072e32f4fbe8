/*
 * Fills the two checklists from the static lists XML: the text of each item element under startrun
 * or endrun becomes one entry, in document order. Load clears both lists first, so a second call
 * replaces the entries rather than appending to them.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace RMSLib.AppData
{
	/// The items of the start-run and end-run checklists.
	public class dChecklists
	{
		public readonly List<string> StartRunChecklist = new List<string>();
		public readonly List<string> EndRunChecklist = new List<string>();

		public void Load()
		{
			XElement lists = dStaticList.Read();
			StartRunChecklist.Clear();
			EndRunChecklist.Clear();
			foreach (XElement item in lists.Elements("startrun").Elements("item")) StartRunChecklist.Add(item.Value);
			foreach (XElement item in lists.Elements("endrun").Elements("item")) EndRunChecklist.Add(item.Value);
		}
	}
}
