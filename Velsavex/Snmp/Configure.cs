/*
 * Dialog that is filled from the constructor arguments. The caller reads the public controls back
 * after OK or Cancel.
 */
using System;
using System.Windows.Forms;

namespace Velsavex.Snmp
{
	/// <summary>
	/// Setup > Network: the communities, the encoding and the timeout. The main window reads the
	/// public controls after the dialog closes.
	/// </summary>
	public class Configure : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelGetCommunity;
		private System.Windows.Forms.Label labelSetCommunity;
		private System.Windows.Forms.Label labelEncoding;
		private System.Windows.Forms.Label labelTimeout;
		/// <summary>
		/// Public, so the caller can read the edited values straight from the controls.
		/// </summary>
		public System.Windows.Forms.TextBox tbGetCommunityString;
		public System.Windows.Forms.TextBox tbSetCommunityString;
		public System.Windows.Forms.ComboBox comboBoxEncoding;
		public System.Windows.Forms.NumericUpDown numericUpDownTimeout;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public Configure(string getCommunity, string setCommunity, string encoding, int timeout)
		{
			InitializeComponent();
			tbGetCommunityString.Text = getCommunity;
			tbSetCommunityString.Text = setCommunity;
			// The combo box is an editable drop-down, so any text is kept here, not only the two
			// listed encodings.
			comboBoxEncoding.Text = encoding;
			// The value must lie between 0 and the 60000 maximum, or NumericUpDown throws
			// ArgumentOutOfRangeException.
			numericUpDownTimeout.Value = timeout;
		}

		private void InitializeComponent()
		{
			this.labelGetCommunity = new System.Windows.Forms.Label();
			this.labelSetCommunity = new System.Windows.Forms.Label();
			this.labelEncoding = new System.Windows.Forms.Label();
			this.labelTimeout = new System.Windows.Forms.Label();
			this.tbGetCommunityString = new System.Windows.Forms.TextBox();
			this.tbSetCommunityString = new System.Windows.Forms.TextBox();
			this.comboBoxEncoding = new System.Windows.Forms.ComboBox();
			this.numericUpDownTimeout = new System.Windows.Forms.NumericUpDown();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).BeginInit();
			this.SuspendLayout();
			// 
			// labelGetCommunity
			// 
			this.labelGetCommunity.Location = new System.Drawing.Point(16, 16);
			this.labelGetCommunity.Name = "labelGetCommunity";
			this.labelGetCommunity.Size = new System.Drawing.Size(104, 24);
			this.labelGetCommunity.Text = "Get Community";
			// 
			// labelSetCommunity
			// 
			this.labelSetCommunity.Location = new System.Drawing.Point(16, 48);
			this.labelSetCommunity.Name = "labelSetCommunity";
			this.labelSetCommunity.Size = new System.Drawing.Size(104, 24);
			this.labelSetCommunity.Text = "Set Community";
			// 
			// labelEncoding
			// 
			this.labelEncoding.Location = new System.Drawing.Point(16, 80);
			this.labelEncoding.Name = "labelEncoding";
			this.labelEncoding.Size = new System.Drawing.Size(104, 24);
			this.labelEncoding.Text = "Encoding";
			// 
			// labelTimeout
			// 
			this.labelTimeout.Location = new System.Drawing.Point(16, 112);
			this.labelTimeout.Name = "labelTimeout";
			this.labelTimeout.Size = new System.Drawing.Size(104, 24);
			this.labelTimeout.Text = "Timeout (ms)";
			// 
			// tbGetCommunityString
			// 
			this.tbGetCommunityString.Location = new System.Drawing.Point(128, 16);
			this.tbGetCommunityString.Name = "tbGetCommunityString";
			this.tbGetCommunityString.Size = new System.Drawing.Size(144, 19);
			this.tbGetCommunityString.TabIndex = 0;
			// 
			// tbSetCommunityString
			// 
			this.tbSetCommunityString.Location = new System.Drawing.Point(128, 48);
			this.tbSetCommunityString.Name = "tbSetCommunityString";
			this.tbSetCommunityString.Size = new System.Drawing.Size(144, 19);
			this.tbSetCommunityString.TabIndex = 1;
			// 
			// comboBoxEncoding
			// 
			this.comboBoxEncoding.Items.AddRange(new object[] {
																  "Shift-JIS",
																  "UTF-8"});
			this.comboBoxEncoding.Location = new System.Drawing.Point(128, 80);
			this.comboBoxEncoding.Name = "comboBoxEncoding";
			this.comboBoxEncoding.Size = new System.Drawing.Size(144, 20);
			this.comboBoxEncoding.TabIndex = 2;
			// 
			// numericUpDownTimeout
			// 
			this.numericUpDownTimeout.Location = new System.Drawing.Point(128, 112);
			this.numericUpDownTimeout.Maximum = new System.Decimal(60000);
			this.numericUpDownTimeout.Name = "numericUpDownTimeout";
			this.numericUpDownTimeout.Size = new System.Drawing.Size(144, 19);
			this.numericUpDownTimeout.TabIndex = 3;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(112, 152);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(197, 152);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// Configure
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(288, 192);
			this.Controls.Add(this.labelGetCommunity);
			this.Controls.Add(this.labelSetCommunity);
			this.Controls.Add(this.labelEncoding);
			this.Controls.Add(this.labelTimeout);
			this.Controls.Add(this.tbGetCommunityString);
			this.Controls.Add(this.tbSetCommunityString);
			this.Controls.Add(this.comboBoxEncoding);
			this.Controls.Add(this.numericUpDownTimeout);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Configure";
			this.Text = "Network";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
