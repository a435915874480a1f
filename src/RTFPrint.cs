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
		/// Draws the text from charFrom on, a text line to one or more printed lines wrapped inside the
		/// margins, as many as fit; a line that begins with a form feed starts a new sheet.
		/// Returns the index of the first character not printed.
		/// </summary>
		public int Print(int charFrom, int charTo, PrintPageEventArgs e)
		{
			string text=this.Text;
			Graphics g=e.Graphics;
			g.PageUnit=GraphicsUnit.Point;	//margins are in hundredths of an inch
			RectangleF area=new RectangleF(e.MarginBounds.Left*0.72f, e.MarginBounds.Top*0.72f, e.MarginBounds.Width*0.72f, e.MarginBounds.Height*0.72f);
			g.SetClip(area);
			Font font=new Font(this.Font.FontFamily, this.Font.SizeInPoints, this.Font.Style, GraphicsUnit.World);
			float height=g.MeasureString("X", font).Height;	//a line as DrawString spaces the lines it wraps
			float y=area.Top;
			int pos=charFrom;
			while (pos<charTo)
			{
				int end=text.IndexOf("\r\n", pos, charTo-pos);
				if (end<0) end=charTo;
				string line=text.Substring(pos, end-pos);
				if (line.StartsWith("\f"))
				{
					if (pos>charFrom) break;	//the form feed's page goes on the next sheet
					line=line.Substring(1);
				}
				float lineheight=Math.Max(height, g.MeasureString(line, font, (int)area.Width).Height);
				if (pos>charFrom && y+lineheight>area.Bottom) break;
				g.DrawString(line, font, Brushes.Black, new RectangleF(area.Left, y, area.Width, area.Bottom-y));
				y+=lineheight;
				pos=Math.Min(end+2, charTo);
			}
			font.Dispose();
			return (pos);
		}
	}
}
