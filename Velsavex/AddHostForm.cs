/*
 * Modal dialog that collects one host: OK or Enter closes it with DialogResult.OK, Cancel or
 * Escape with Cancel, and the caller then reads Hostname.
 */
using System;
using System.Windows.Forms;

namespace Velsavex
{
	/// <summary>
	/// Asks for one host (a name or an address) to add to the host table.
	/// </summary>
	public class AddHostForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelHost;
		private System.Windows.Forms.TextBox textBoxHost;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public AddHostForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The text exactly as typed, neither trimmed nor checked.
		/// </summary>
		public string Hostname
		{
			get { return textBoxHost.Text; }
		}

		private void InitializeComponent()
		{
			this.labelHost = new System.Windows.Forms.Label();
			this.textBoxHost = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelHost
			// 
			this.labelHost.Location = new System.Drawing.Point(16, 16);
			this.labelHost.Name = "labelHost";
			this.labelHost.Size = new System.Drawing.Size(64, 24);
			this.labelHost.Text = "Host";
			// 
			// textBoxHost
			// 
			this.textBoxHost.Location = new System.Drawing.Point(88, 16);
			this.textBoxHost.Name = "textBoxHost";
			this.textBoxHost.Size = new System.Drawing.Size(184, 19);
			this.textBoxHost.TabIndex = 0;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(112, 56);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(197, 56);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// AddHostForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(288, 96);
			this.Controls.Add(this.labelHost);
			this.Controls.Add(this.textBoxHost);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddHostForm";
			this.Text = "Add Host";
			this.ResumeLayout(false);
		}
	}
}
