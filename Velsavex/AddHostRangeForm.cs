/*
 * Modal dialog that collects the two ends of an address range: OK or Enter closes it with
 * DialogResult.OK, Cancel or Escape with Cancel.
 */
using System;
using System.Windows.Forms;

namespace Velsavex
{
	/// <summary>
	/// Asks for the first and the last address of a range of hosts to sweep.
	/// </summary>
	public class AddHostRangeForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelStart;
		private System.Windows.Forms.Label labelEnd;
		private System.Windows.Forms.TextBox textBoxIpStart;
		private System.Windows.Forms.TextBox textBoxIpEnd;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public AddHostRangeForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The start and end texts come back as typed. Nothing here checks that they are addresses
		/// or that the start comes before the end.
		/// </summary>
		public string IpStart
		{
			get { return textBoxIpStart.Text; }
		}

		public string IpEnd
		{
			get { return textBoxIpEnd.Text; }
		}

		private void InitializeComponent()
		{
			this.labelStart = new System.Windows.Forms.Label();
			this.labelEnd = new System.Windows.Forms.Label();
			this.textBoxIpStart = new System.Windows.Forms.TextBox();
			this.textBoxIpEnd = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelStart
			// 
			this.labelStart.Location = new System.Drawing.Point(16, 16);
			this.labelStart.Name = "labelStart";
			this.labelStart.Size = new System.Drawing.Size(64, 24);
			this.labelStart.Text = "Start";
			// 
			// labelEnd
			// 
			this.labelEnd.Location = new System.Drawing.Point(16, 48);
			this.labelEnd.Name = "labelEnd";
			this.labelEnd.Size = new System.Drawing.Size(64, 24);
			this.labelEnd.Text = "End";
			// 
			// textBoxIpStart
			// 
			this.textBoxIpStart.Location = new System.Drawing.Point(88, 16);
			this.textBoxIpStart.Name = "textBoxIpStart";
			this.textBoxIpStart.Size = new System.Drawing.Size(184, 19);
			this.textBoxIpStart.TabIndex = 0;
			// 
			// textBoxIpEnd
			// 
			this.textBoxIpEnd.Location = new System.Drawing.Point(88, 48);
			this.textBoxIpEnd.Name = "textBoxIpEnd";
			this.textBoxIpEnd.Size = new System.Drawing.Size(184, 19);
			this.textBoxIpEnd.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(112, 88);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(197, 88);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// AddHostRangeForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(288, 128);
			this.Controls.Add(this.labelStart);
			this.Controls.Add(this.labelEnd);
			this.Controls.Add(this.textBoxIpStart);
			this.Controls.Add(this.textBoxIpEnd);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddHostRangeForm";
			this.Text = "Add Host Range";
			this.ResumeLayout(false);
		}
	}
}
