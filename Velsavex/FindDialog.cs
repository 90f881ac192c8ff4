using System;
using System.Windows.Forms;

namespace Velsavex
{
	/// <summary>
	/// Modeless find box of the Detail list. Find hands the text to the delegate of the main
	/// window; closing only hides the box, since the main window shows the same one again.
	/// </summary>
	public class FindDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBoxFind;
		private System.Windows.Forms.Button buttonFind;
		private SNMPApplication.FindItemDeleg findItem;

		public FindDialog(SNMPApplication owner, SNMPApplication.FindItemDeleg findItem)
		{
			InitializeComponent();
			this.Owner = owner;
			this.findItem = findItem;
		}

		private void InitializeComponent()
		{
			this.textBoxFind = new System.Windows.Forms.TextBox();
			this.buttonFind = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxFind
			// 
			this.textBoxFind.Location = new System.Drawing.Point(16, 16);
			this.textBoxFind.Name = "textBoxFind";
			this.textBoxFind.Size = new System.Drawing.Size(232, 19);
			this.textBoxFind.TabIndex = 0;
			// 
			// buttonFind
			// 
			this.buttonFind.Location = new System.Drawing.Point(264, 14);
			this.buttonFind.Name = "buttonFind";
			this.buttonFind.TabIndex = 1;
			this.buttonFind.Text = "Find";
			this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
			// 
			// FindDialog
			// 
			this.AcceptButton = this.buttonFind;
			this.ClientSize = new System.Drawing.Size(352, 56);
			this.Controls.Add(this.textBoxFind);
			this.Controls.Add(this.buttonFind);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FindDialog";
			this.Text = "Find";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FindDialog_Closing);
			this.ResumeLayout(false);
		}

		private void buttonFind_Click(object sender, System.EventArgs e)
		{
			findItem(textBoxFind.Text);
		}

		private void FindDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}
	}
}
