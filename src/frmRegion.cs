/*
 * A small dialog with two uses. The first constructor asks for a from-line and a to-line to save a
 * segment; the second asks for a single goto value, which is a line number or, in hex, a byte
 * address. Both constructors clamp their starting values through Fill. OK passes both boxes to
 * Main.UseFirstLast, so Main must be set before OK is pressed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Viewer
{
	public class frmRegion : System.Windows.Forms.Form
	{
		public frmMain Main;
		private System.Windows.Forms.Label lblFirst;
		private System.Windows.Forms.NumericUpDown numFirst;
		private System.Windows.Forms.Label lblLast;
		private System.Windows.Forms.NumericUpDown numLast;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		//Save segment: from-line and to-line, each from 1 to the line count
		public frmRegion(int first, int last, int max)
		{
			InitializeComponent();
			this.Text = "Save segment";
			Fill(numFirst, 1, max, first);
			Fill(numLast, 1, max, last);
		}

		//Goto: a line number, or in hex view a byte address within the file's max rows of 16
		public frmRegion(int current, int max, bool hex)
		{
			InitializeComponent();
			lblLast.Visible = false;
			numLast.Visible = false;
			if (hex == true)
			{
				this.Text = "Goto address";
				lblFirst.Text = "&Address (hex):";
				numFirst.Hexadecimal = true;
				// For example, a current line of 3 gives (3-1)*16 = 32, shown as 20. With 10 rows
				// the range is 0..159, so a typed FFFF ends up as 159.
				Fill(numFirst, 0, max * 16 - 1, (current - 1) * 16);
			}
			else
			{
				this.Text = "Goto line";
				lblFirst.Text = "&Line:";
				Fill(numFirst, 1, max, current);
			}
		}

		void Fill(NumericUpDown num, int min, int max, int value)
		{
			num.Minimum = min;
			// Bounds are set before Value, and Maximum is kept at least Minimum, so setting Value
			// cannot throw. For example, frmRegion(5, 50, 10) puts 10 in the to-line box.
			num.Maximum = Math.Max(min, max);
			num.Value = Math.Max(num.Minimum, Math.Min(value, num.Maximum));
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblFirst = new System.Windows.Forms.Label();
			this.numFirst = new System.Windows.Forms.NumericUpDown();
			this.lblLast = new System.Windows.Forms.Label();
			this.numLast = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numFirst)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numLast)).BeginInit();
			this.SuspendLayout();
			// 
			// lblFirst
			// 
			this.lblFirst.Location = new System.Drawing.Point(8, 12);
			this.lblFirst.Name = "lblFirst";
			this.lblFirst.Size = new System.Drawing.Size(96, 16);
			this.lblFirst.Text = "&From line:";
			// 
			// numFirst
			// 
			this.numFirst.Location = new System.Drawing.Point(104, 10);
			this.numFirst.Name = "numFirst";
			this.numFirst.Size = new System.Drawing.Size(112, 20);
			this.numFirst.TabIndex = 0;
			// 
			// lblLast
			// 
			this.lblLast.Location = new System.Drawing.Point(8, 40);
			this.lblLast.Name = "lblLast";
			this.lblLast.Size = new System.Drawing.Size(96, 16);
			this.lblLast.Text = "&To line:";
			// 
			// numLast
			// 
			this.numLast.Location = new System.Drawing.Point(104, 38);
			this.numLast.Name = "numLast";
			this.numLast.Size = new System.Drawing.Size(112, 20);
			this.numLast.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(224, 8);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(224, 36);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// frmRegion
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(304, 68);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.numLast);
			this.Controls.Add(this.lblLast);
			this.Controls.Add(this.numFirst);
			this.Controls.Add(this.lblFirst);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRegion";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.numFirst)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numLast)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		void btnOK_Click(object sender, System.EventArgs e)
		{
			// In goto mode numLast is hidden, but its value is still passed as the second
			// argument.
			Main.UseFirstLast((int)numFirst.Value, (int)numLast.Value);
			this.DialogResult = DialogResult.OK;
		}
	}
}
