using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Viewer
{
	/// <summary>
	/// The hidden print control: holds the text to print and draws it a page at a time.
	/// </summary>
	public class RTFPrint : System.Windows.Forms.RichTextBox
	{
		/// <summary>
		/// Draws the text from charFrom on, a text line to a printed line, as many lines as fit
		/// inside the margins; returns the index of the first character not printed.
		/// </summary>
		public int Print(int charFrom, int charTo, PrintPageEventArgs e)
		{
			string text=this.Text;
			Graphics g=e.Graphics;
			g.PageUnit=GraphicsUnit.Point;	//margins are in hundredths of an inch
			RectangleF area=new RectangleF(e.MarginBounds.Left*0.72f, e.MarginBounds.Top*0.72f, e.MarginBounds.Width*0.72f, e.MarginBounds.Height*0.72f);
			g.SetClip(area);
			Font font=new Font(this.Font.FontFamily, this.Font.SizeInPoints, this.Font.Style, GraphicsUnit.World);
			float height=font.GetHeight(g);
			float y=area.Top;
			int pos=charFrom;
			while (pos<charTo && (pos==charFrom || y+height<=area.Bottom))
			{
				int end=text.IndexOf("\r\n", pos, charTo-pos);
				if (end<0) end=charTo;
				g.DrawString(text.Substring(pos, end-pos), font, Brushes.Black, area.Left, y);
				y+=height;
				pos=Math.Min(end+2, charTo);
			}
			font.Dispose();
			return (pos);
		}
	}
}
