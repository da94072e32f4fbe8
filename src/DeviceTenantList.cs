/*
 * Dialog that lists Device.DeviceItems as they stand at construction; OK and Cancel close it
 * through their DialogResult, and SelectedDeviceId reads or sets the list's selection.
 */
using System.Drawing;
using System.Windows.Forms;
using GenLib;

namespace RMSLib.AppUI
{
	/// The device ids (tenants) to choose from.
	public class DeviceTenantList : Form
	{
		readonly ListBox _ids = new ListBox { Dock = DockStyle.Fill };

		public DeviceTenantList()
		{
			Text = "Tenants";
			Size = new Size(320, 300);
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 40 };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom, Height = 40 };
			_ids.Items.AddRange(Device.DeviceItems.ToArray());
			Controls.Add(_ids);
			Controls.Add(cancel);
			Controls.Add(ok);
		}

		public string SelectedDeviceId
		{
			// With nothing selected SelectedItem is null, and so is the result.
			get { return (string)_ids.SelectedItem; }
			set { _ids.SelectedItem = value; }
		}
	}
}
