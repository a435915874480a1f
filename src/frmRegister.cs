/*
 * A registration dialog. OrderNo and Key expose its two text boxes so the caller can prefill them
 * and read them back. Register hands both texts to Main.SaveReg. Order defers to Main.Order, and
 * Cancel closes the dialog through its DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Viewer
{
	public class frmRegister : System.Windows.Forms.Form
	{
		public frmMain Main;
		private System.Windows.Forms.Label lblOrderNo;
		private System.Windows.Forms.TextBox txtOrderNo;
		private System.Windows.Forms.Label lblKey;
		private System.Windows.Forms.TextBox txtKey;
		private System.Windows.Forms.Button btnRegister;
		private System.Windows.Forms.Button btnOrder;
		private System.Windows.Forms.Button btnCancel;

		public frmRegister()
		{
			InitializeComponent();
		}

		public string OrderNo
		{
			get { return (txtOrderNo.Text); }
			set { txtOrderNo.Text = value; }
		}

		public string Key
		{
			get { return (txtKey.Text); }
			set { txtKey.Text = value; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblOrderNo = new System.Windows.Forms.Label();
			this.txtOrderNo = new System.Windows.Forms.TextBox();
			this.lblKey = new System.Windows.Forms.Label();
			this.txtKey = new System.Windows.Forms.TextBox();
			this.btnRegister = new System.Windows.Forms.Button();
			this.btnOrder = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblOrderNo
			// 
			this.lblOrderNo.Location = new System.Drawing.Point(8, 12);
			this.lblOrderNo.Name = "lblOrderNo";
			this.lblOrderNo.Size = new System.Drawing.Size(80, 16);
			this.lblOrderNo.Text = "&Order number:";
			// 
			// txtOrderNo
			// 
			this.txtOrderNo.Location = new System.Drawing.Point(96, 10);
			this.txtOrderNo.Name = "txtOrderNo";
			this.txtOrderNo.Size = new System.Drawing.Size(160, 20);
			this.txtOrderNo.TabIndex = 0;
			// 
			// lblKey
			// 
			this.lblKey.Location = new System.Drawing.Point(8, 40);
			this.lblKey.Name = "lblKey";
			this.lblKey.Size = new System.Drawing.Size(80, 16);
			this.lblKey.Text = "&Key:";
			// 
			// txtKey
			// 
			this.txtKey.Location = new System.Drawing.Point(96, 38);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(160, 20);
			this.txtKey.TabIndex = 1;
			// 
			// btnRegister
			// 
			this.btnRegister.Location = new System.Drawing.Point(264, 8);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(72, 23);
			this.btnRegister.TabIndex = 2;
			this.btnRegister.Text = "&Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// btnOrder
			// 
			this.btnOrder.Location = new System.Drawing.Point(264, 36);
			this.btnOrder.Name = "btnOrder";
			this.btnOrder.Size = new System.Drawing.Size(72, 23);
			this.btnOrder.TabIndex = 3;
			this.btnOrder.Text = "O&rder";
			this.btnOrder.Click += new System.EventHandler(this.btnOrder_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(264, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// frmRegister
			// 
			this.AcceptButton = this.btnRegister;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(344, 96);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOrder);
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.txtKey);
			this.Controls.Add(this.lblKey);
			this.Controls.Add(this.txtOrderNo);
			this.Controls.Add(this.lblOrderNo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRegister";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Register";
			this.ResumeLayout(false);
		}
		#endregion

		void btnRegister_Click(object sender, System.EventArgs e)
		{
			Main.SaveReg(txtOrderNo.Text, txtKey.Text);
			// The dialog closes with OK only once the key is accepted; after a refused key it
			// stays open for another try.
			if (Main.IsReg == true)
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		void btnOrder_Click(object sender, System.EventArgs e)
		{
			Main.Order();
		}
	}
}
