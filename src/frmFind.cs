/*
 * A search window that takes a pattern, a case option and a direction, and hands the search to the
 * main form through Main. The main form feeds hits back through AddLine and progress through
 * SetProgress, whose range btnFind_Click sets from Main.NoLines before each search.
 * Double-clicking a hit parses its leading line number and asks Main to centre that line. Closing
 * the window tells Main through FindClosing. Main must be set before the form loads, because Load
 * reads Main.Filename.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;

namespace Viewer
{
	public class frmFind : System.Windows.Forms.Form
	{
		public frmMain Main;
		private System.Windows.Forms.Label lblFind;
		private System.Windows.Forms.TextBox txtFind;
		private System.Windows.Forms.CheckBox chkCase;
		private System.Windows.Forms.RadioButton optStart;
		private System.Windows.Forms.RadioButton optEnd;
		private System.Windows.Forms.Button btnFind;
		private System.Windows.Forms.ListBox lstResults;
		private System.Windows.Forms.ProgressBar prg;

		public frmFind()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblFind = new System.Windows.Forms.Label();
			this.txtFind = new System.Windows.Forms.TextBox();
			this.chkCase = new System.Windows.Forms.CheckBox();
			this.optStart = new System.Windows.Forms.RadioButton();
			this.optEnd = new System.Windows.Forms.RadioButton();
			this.btnFind = new System.Windows.Forms.Button();
			this.lstResults = new System.Windows.Forms.ListBox();
			this.prg = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblFind
			// 
			this.lblFind.Location = new System.Drawing.Point(8, 11);
			this.lblFind.Name = "lblFind";
			this.lblFind.Size = new System.Drawing.Size(80, 16);
			this.lblFind.Text = "Find (regex):";
			// 
			// txtFind
			// 
			this.txtFind.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFind.Location = new System.Drawing.Point(88, 8);
			this.txtFind.Name = "txtFind";
			this.txtFind.Size = new System.Drawing.Size(304, 20);
			this.txtFind.TabIndex = 0;
			// 
			// chkCase
			// 
			this.chkCase.Location = new System.Drawing.Point(88, 34);
			this.chkCase.Name = "chkCase";
			this.chkCase.Size = new System.Drawing.Size(96, 20);
			this.chkCase.TabIndex = 1;
			this.chkCase.Text = "Match &case";
			// 
			// optStart
			// 
			this.optStart.Checked = true;
			this.optStart.Location = new System.Drawing.Point(192, 34);
			this.optStart.Name = "optStart";
			this.optStart.Size = new System.Drawing.Size(88, 20);
			this.optStart.TabIndex = 2;
			this.optStart.Text = "From &start";
			// 
			// optEnd
			// 
			this.optEnd.Location = new System.Drawing.Point(288, 34);
			this.optEnd.Name = "optEnd";
			this.optEnd.Size = new System.Drawing.Size(88, 20);
			this.optEnd.TabIndex = 3;
			this.optEnd.Text = "From &end";
			// 
			// btnFind
			// 
			this.btnFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnFind.Location = new System.Drawing.Point(400, 7);
			this.btnFind.Name = "btnFind";
			this.btnFind.Size = new System.Drawing.Size(72, 23);
			this.btnFind.TabIndex = 4;
			this.btnFind.Text = "&Find";
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			// 
			// lstResults
			// 
			this.lstResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lstResults.HorizontalScrollbar = true;
			this.lstResults.Location = new System.Drawing.Point(8, 60);
			this.lstResults.Name = "lstResults";
			this.lstResults.Size = new System.Drawing.Size(464, 212);
			this.lstResults.TabIndex = 5;
			this.lstResults.DoubleClick += new System.EventHandler(this.lstResults_DoubleClick);
			// 
			// prg
			// 
			this.prg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.prg.Location = new System.Drawing.Point(8, 280);
			this.prg.Name = "prg";
			this.prg.Size = new System.Drawing.Size(464, 16);
			// 
			// frmFind
			// 
			this.AcceptButton = this.btnFind;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 304);
			this.Controls.Add(this.prg);
			this.Controls.Add(this.lstResults);
			this.Controls.Add(this.btnFind);
			this.Controls.Add(this.optEnd);
			this.Controls.Add(this.optStart);
			this.Controls.Add(this.chkCase);
			this.Controls.Add(this.txtFind);
			this.Controls.Add(this.lblFind);
			this.Name = "frmFind";
			this.ShowInTaskbar = false;
			this.Text = "Find";
			this.Load += new System.EventHandler(this.frmFind_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmFind_Closing);
			this.ResumeLayout(false);
		}
		#endregion

		void frmFind_Load(object sender, System.EventArgs e)
		{
			this.Text = "Find in " + Main.Filename;
		}

		void btnFind_Click(object sender, System.EventArgs e)
		{
			// An empty search text does nothing and leaves the previous hits in the list.
			if (txtFind.Text != "")
			{
				lstResults.Items.Clear();
				// ProgressBar rejects a Value outside Minimum..Maximum, so every value Main passes
				// to SetProgress must lie between 0 and the line count.
				prg.Maximum = Main.NoLines();
				if (optStart.Checked == true)
				{
					Main.FindFromStart(txtFind.Text, chkCase.Checked);
				}
				else
				{
					Main.FindFromEnd(txtFind.Text, chkCase.Checked);
				}
			}
		}

		public void AddLine(string line)
		{
			lstResults.Items.Add(line);
		}

		public void SetProgress(int value)
		{
			prg.Value = value;
		}

		public string GetResults()
		{
			string[] hits = new string[lstResults.Items.Count];
			lstResults.Items.CopyTo(hits, 0);
			// Hits are joined with CRLF and get no trailing one; an empty list gives an empty
			// string.
			return (String.Join("\r\n", hits));
		}

		void lstResults_DoubleClick(object sender, System.EventArgs e)
		{
			string hit = (string)lstResults.SelectedItem;
			if (hit != null)
			{	//the line number is before the tab, written with "n0"
				// For example, "1,234\tfoo" gives "1,234", which AllowThousands parses as 1234.
				string no = hit.Substring(0, hit.IndexOf('\t'));
				Main.Centre(Int32.Parse(no, NumberStyles.AllowThousands));
			}
		}

		void frmFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Main.FindClosing();
		}
	}
}
