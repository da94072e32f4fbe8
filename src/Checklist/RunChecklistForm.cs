/*
 * Shows one checklist as tick boxes and turns the ticks into a single answers string. OnLoad
 * chooses the start or end list by IsEndRunChecklist, so that flag and ColorScheme must be set
 * before the form is shown. The OK click writes the static Answers field that rqRunChecklist later
 * sends.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GenLib.UI;
using RMSLib.AppData;

namespace RMSLib.AppUI.Checklist
{
	/// The start-run or end-run checklist, a tick box an item; OK keeps the answers for rqRunChecklist.
	public class RunChecklistForm : Form
	{
		/// <summary>
		/// Static, so it is shared by every instance; Cancel leaves the previous answers in place.
		/// </summary>
		public static string Answers = string.Empty;
		public bool IsEndRunChecklist;
		public ColorScheme ColorScheme;
		readonly CheckedListBox _items = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
		readonly Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 44 };
		readonly Button _cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom, Height = 44 };

		public RunChecklistForm()
		{
			Controls.Add(_items);
			Controls.Add(_cancel);
			// The control added last docks first, so OK sits at the very bottom, Cancel above it,
			// and the list fills the rest.
			Controls.Add(_ok);
			_ok.Click += (s, e) =>
			{
				List<string> answers = new List<string>();
				// For the items "Tyres" (ticked) and "Lights" (not ticked) this gives "Tyres=yes;
				// Lights=no".
				for (int i = 0; i < _items.Items.Count; i++) answers.Add(_items.Items[i] + "=" + (_items.GetItemChecked(i) ? "yes" : "no"));
				Answers = string.Join("; ", answers);
			};
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = IsEndRunChecklist ? "End of run checklist" : "Start of run checklist";
			// The items are taken when the form loads, so later changes to the static lists do not
			// reach an open form.
			_items.Items.AddRange((IsEndRunChecklist ? dStaticList.Checklists.EndRunChecklist : dStaticList.Checklists.StartRunChecklist).ToArray());
			if (ColorScheme != null) _ok.BackColor = _cancel.BackColor = ColorScheme.Button;
		}
	}
}
