/*
 * Fixed-size window that shows the program name and the assembly version, which is read by
 * reflection while the form is built.
 */
using System;
using System.Windows.Forms;

namespace Velsavex.Snmp
{
	/// <summary>
	/// Help > About: the program's name and version.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Button buttonOK;

		public About()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(16, 16);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(232, 24);
			this.labelName.Text = "SNMP Test Tool";
			// 
			// labelVersion
			// 
			this.labelVersion.Location = new System.Drawing.Point(16, 40);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(232, 24);
			this.labelVersion.Text = "Version " + typeof(About).Assembly.GetName().Version;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(88, 72);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// About
			// 
			this.AcceptButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(264, 112);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.Text = "About";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The button has no DialogResult, so this handler is what closes the form.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
