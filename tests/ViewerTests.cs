/*
 * Drives the viewer end to end. Each test builds frmMain on a file path, shows it, and reaches its
 * private fields and handlers by reflection through Get, Call and Click. SetUp gives every test a
 * fresh temporary directory and a cleared Software\Viewer registry key, and TearDown disposes
 * every form the test collected in forms. Loading runs in the background, so Wait pumps messages
 * until both of the main form's timers stop. Modal dialogs are answered by Answer, and a
 * background timer closes message boxes and records their texts for assertions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace Viewer.Tests
{
	/// <summary>
	/// Runs the viewer's jobs through frmMain as the program joins it, unregistered, under an X display.
	/// </summary>
	[TestFixture, RequiresSTA]
	public class ViewerTests
	{
		/// <summary>
		/// A temporary directory unique to each test, named by a GUID and deleted with its contents
		/// in TearDown.
		/// </summary>
		string dir;
		List<Form> forms = new List<Form>();
		List<string> boxes = new List<string>();	//texts of the message boxes the program opened
		/// <summary>
		/// Fires on a pool thread every 100 ms and runs CloseBoxes, so a message box never blocks a
		/// test.
		/// </summary>
		System.Threading.Timer closer;

		[SetUp]
		public void SetUp()
		{
			dir = Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Passing false means a missing key raises no error, so every test starts with default
			// settings and unregistered.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Viewer", false);
			boxes.Clear();
			closer = new System.Threading.Timer(CloseBoxes, null, 100, 100);
		}

		[TearDown]
		public void TearDown()
		{
			closer.Dispose();
			// Disposing removes the forms from Application.OpenForms, so the next test's lookups
			// with Single() see no leftover dialogs.
			foreach (Form f in forms) f.Dispose();
			forms.Clear();
			Directory.Delete(dir, true);
		}

		//closes each message box the program shows, on whatever thread it runs, keeping its text
		void CloseBoxes(object state)
		{
			Form[] open;
			// The UI thread may change OpenForms during the copy; that tick is then skipped, and
			// the next one 100 ms later retries.
			try { open = Application.OpenForms.Cast<Form>().ToArray(); }
			catch (InvalidOperationException) { return; }
			// The message box form class is not public, so it is matched by its type name. Only a
			// form that has a handle can take BeginInvoke.
			foreach (Form box in open.Where(o => o.GetType().Name == "MessageBoxForm" && o.IsHandleCreated))
			{
				lock (boxes)
				{
					// A box stays open until its queued Close runs, so a later tick could see it
					// again. Tag marks a box as already recorded, and the lock keeps overlapping
					// ticks from recording it twice.
					if (box.Tag != null) continue;
					box.Tag = "closed";
					boxes.Add((string)Get(box, "msgbox_text"));
				}
				// Close is queued to the thread that owns the box's handle rather than called from
				// the pool thread.
				box.BeginInvoke(new MethodInvoker(box.Close));
			}
		}

		static object Get(object o, string name)
		{
			// GetField does not return private fields declared on a base class, so the loop walks
			// up the base types until one declares the name.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (fi != null) return fi.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		static object Call(object o, string name, params object[] args)
		{
			// Methods are looked up by name alone, so a handler called this way must not be
			// overloaded.
			return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		static void Click(object o, string handler)
		{
			// Handlers get a null sender and EventArgs.Empty, which fits every EventHandler shown
			// here.
			Call(o, handler, null, EventArgs.Empty);
		}

		static void Pump(Func<bool> done)
		{
			Stopwatch sw = Stopwatch.StartNew();
			// done is checked only after at least one round of messages. The test fails once 15
			// seconds pass, and a last DoEvents handles whatever the final round queued.
			do
			{
				Application.DoEvents();
				Thread.Sleep(10);
				Assert.Less(sw.ElapsedMilliseconds, 15000, "timed out");
			} while (!done());
			Application.DoEvents();
		}

		//runs act from inside the next modal loop of this thread
		static void Answer(Action act)
		{
			// A WinForms timer ticks only while this thread pumps messages. When the code under
			// test then blocks in ShowDialog, the tick runs inside that dialog's loop about 200 ms
			// later. Stopping first makes the timer fire once, and act must close the dialog or
			// the blocked call never returns.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 200;
			t.Tick += delegate { t.Stop(); act(); };
			t.Start();
		}

		string MakeFile(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		string MakePicture()
		{
			string path = Path.Combine(dir, "picture.png");
			// A 20 by 10 PNG; its width of 20 is checked after it is opened.
			using (Bitmap b = new Bitmap(20, 10)) b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			return path;
		}

		string Numbered(int count)
		{
			// Line i reads "Line i of the numbered file" and ends in CRLF, so any line's text can
			// be predicted; Numbered(3) gives three such lines.
			return MakeFile("numbered.txt", String.Concat(Enumerable.Range(1, count).Select(i => "Line " + i + " of the numbered file\r\n")));
		}

		frmMain Open(string path, Action before = null)
		{
			frmMain f = new frmMain(new string[] { path });
			forms.Add(f);
			// before runs after construction but before Show, so it can change an option that the
			// load then uses.
			if (before != null) before();
			f.Show();
			Wait(f);
			return f;
		}

		static void Wait(frmMain f)
		{
			// Loading counts as finished once both the "tmr" and "threadmon" timers are off.
			Pump(() => !((System.Windows.Forms.Timer)Get(f, "tmr")).Enabled && !((System.Windows.Forms.Timer)Get(f, "threadmon")).Enabled);
		}

		static List<string> Items(frmMain f)
		{
			return f.List.Items.Cast<string>().ToList();
		}

		[Test]
		public void TextFileShowsItsLinesAndCaption()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha\nbeta\ngamma"));
			CollectionAssert.AreEqual(new[] { "alpha", "beta", "gamma" }, Items(f));
			Assert.AreEqual("small.txt: 1-3 of 3 (Unregistered)", f.Text);
		}

		[Test]
		public void LineNumbersAndLineEndings()
		{
			string path = MakeFile("ends.txt", "a\n\nb");
			frmMain f = Open(path);
			CollectionAssert.AreEqual(new[] { "a", "b" }, Items(f), "CR and LF takes a pair as one ending");
			Click(f, "mnuViewNumbers_Click");
			CollectionAssert.AreEqual(new[] { "1\ta", "2\tb" }, Items(f));
			Click(f, "mnuViewNumbers_Click");
			CollectionAssert.AreEqual(new[] { "a", "b" }, Items(f));
			// Open adds the new form to forms before calling before, so forms.Last() is that new
			// form, and its CR-or-LF option is set before the file loads.
			f = Open(path, () => Click(forms.Last(), "mnuViewCrorLF_Click"));
			CollectionAssert.AreEqual(new[] { "a", "", "b" }, Items(f), "CR or LF ends a line at each one");
		}

		[Test]
		public void FormFeedShowsPageBreak()
		{
			frmMain f = Open(MakeFile("pages.txt", "one\r\ntwo\r\n\fthree\r\n"));
			List<string> items = Items(f);
			Assert.AreEqual("two", items[1]);
			// A form feed at the start of a line shows as a separate marker row, which pushes
			// "three" to index 3.
			StringAssert.Contains("Page beak", items[2]);
			Assert.AreEqual("three", items[3]);
		}

		//opens a file long enough to be still scanned once its first lines show, and hands back that scan
		Thread Scanning(out frmMain f)
		{
			// A million lines keep the scan thread busy after tmr stops. Only tmr is waited for,
			// so the running scan can be taken from the "exec" field while it is still alive.
			frmMain opened = f = new frmMain(new string[] { Numbered(1000000) });
			forms.Add(f);
			f.Show();
			Pump(() => !((System.Windows.Forms.Timer)Get(opened, "tmr")).Enabled);
			Thread scan = (Thread)Get(f, "exec");
			Assert.IsTrue(scan.IsAlive);
			return scan;
		}

		//nunit-console keeps a thread's unhandled exception from ending the run, as it ends the program: the scan was stopped, not ended by its closed stream
		static void AssertStopped(Thread scan)
		{
			// The AND keeps only the two abort flags, and a nonzero result means an abort was
			// requested or has happened.
			Assert.AreNotEqual((System.Threading.ThreadState)0, scan.ThreadState & (System.Threading.ThreadState.AbortRequested | System.Threading.ThreadState.Aborted));
		}

		[Test]
		public void HexViewReadsHalfARowUnregistered()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha\nbeta\ngamma"));
			Click(f, "mnuFileReopen_Click");
			Wait(f);
			List<string> items = Items(f);
			// The eight bytes of "alpha\nbe" are shown, and the rest of the 16-byte row is zeros.
			// The line feed is shown as "." in the character column.
			Assert.AreEqual("00000000   61 6c 70 68 61 0a 62 65  00 00 00 00 00 00 00 00    alpha.be ........", items[0]);
			Assert.AreEqual(2, items.Count);
			// "alpha\nbeta\ngamma" is 5+1+4+1+5 = 16 bytes, which is 10 in hex.
			Assert.AreEqual("small.txt: 00000000-00000010 of 00000010 (Unregistered)", f.Text);
			StringAssert.Contains("hex display is degraded", boxes.Single());
			// Switching to hex view while a long file is still being scanned must stop that scan.
			Thread scan = Scanning(out f);
			Click(f, "mnuFileReopen_Click");
			Wait(f);
			AssertStopped(scan);
			StringAssert.StartsWith("numbered.txt: 00000000-000000af of ", f.Text);
		}

		[Test]
		public void ImageShowsWithUnsupportedLicense()
		{
			// A picture needs only one DoEvents to appear, so this test uses no Wait.
			frmMain f = new frmMain(new string[] { MakePicture() });
			forms.Add(f);
			f.Show();
			Application.DoEvents();
			PictureBox pict = (PictureBox)Get(f, "pict");
			Assert.IsTrue(pict.Visible);
			Assert.AreEqual(20, pict.Image.Width);
			Assert.IsFalse(f.List.Visible);
			Assert.IsTrue(((Label)Get(f, "lblUnsup")).Visible);
			Assert.AreEqual("picture.png", f.Text);
			string upper = Path.Combine(dir, "PICTURE.PNG");
			File.Copy(MakePicture(), upper);
			Assert.IsTrue(((PictureBox)Get(Open(upper), "pict")).Visible, "the extension is matched in any case");
			f = Open(MakeFile("notes.p", "alpha"));
			// "notes.p" matches only part of a picture extension, so it opens as text.
			Assert.IsFalse(((PictureBox)Get(f, "pict")).Visible, "part of an extension in the list is no picture");
			CollectionAssert.AreEqual(new[] { "alpha" }, Items(f));
		}

		[Test]
		public void SettingsSurviveASecondStart()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Viewer\Settings");
			string[] values = { "X", "40", "Y", "30", "W", "700", "H", "500", "FontName", "DejaVu Sans Mono", "FontSize", "-16", "FontBold", "700",
				"FontItalic", "1", "FontUnderline", "0", "PrnFontName", "DejaVu Serif", "PrnFontSize", "-10", "ColourA", "255", "ColourR", "0", "ColourG", "0", "ColourB", "200" };
			// values holds name and value pairs, so the step is 2; every value is stored as a
			// string.
			for (int i = 0; i < values.Length; i += 2) key.SetValue(values[i], values[i + 1]);
			frmMain f = Open(MakeFile("small.txt", "alpha"));
			Assert.AreEqual(new Point(40, 30), f.Location);
			Assert.AreEqual(new Size(700, 500), f.Size);
			// The list height is a whole number of items, so it is checked to within one
			// ItemHeight of the client height minus 42.
			Assert.AreEqual(f.ClientSize.Height - 42, f.List.Height, f.List.ItemHeight, "the list keeps its designed gap to the bottom, in whole items");
			Assert.AreEqual(Color.FromArgb(255, 0, 0, 200), f.List.ForeColor);
			Font font = f.List.Font;
			Assert.AreEqual("DejaVu Sans Mono", font.Name);
			Assert.AreEqual(FontStyle.Bold | FontStyle.Italic, font.Style);
			LOGFONT lf = new LOGFONT();
			font.ToLogFont(lf);
			// The font height comes back from ToLogFont unchanged at -16.
			Assert.AreEqual(-16, lf.lfHeight, "stored again as it was read");
			Assert.AreEqual("DejaVu Serif", ((Control)Get(f, "rtf")).Font.Name);
			Drop(f, "lst", MakePicture());
			Assert.AreEqual(f.ClientSize, ((PictureBox)Get(f, "pict")).Size, "a picture opened later fills the window");
		}

		[Test]
		public void LinesPastTheThousandthDegradeUnregistered()
		{
			frmMain f = Open(Numbered(1200));
			((ScrollBar)Get(f, "vs")).Value = 998;
			List<string> items = Items(f);
			Assert.AreEqual("Line 1000 of the numbered file", items[1], "index 999 is not degraded");
			Assert.AreEqual("Line 1002 of the numbered file", items[3], "index 1001 is not every third");
			Assert.AreEqual("Line 1003 of th ... ", items[4], "index 1002 is halved");
			StringAssert.Contains("1,000th line", boxes.Single());
		}

		frmFind Find(frmMain f, string text, bool fromEnd, bool matchCase)
		{
			// The search window is created on the first call and reused afterwards.
			if (Get(f, "SearchDlg") == null) Click(f, "mnuViewFind_Click");
			frmFind find = (frmFind)Get(f, "SearchDlg");
			forms.Add(find);
			((TextBox)Get(find, "txtFind")).Text = text;
			((RadioButton)Get(find, fromEnd ? "optEnd" : "optStart")).Checked = true;
			((CheckBox)Get(find, "chkCase")).Checked = matchCase;
			((Button)Get(find, "btnFind")).PerformClick();
			return find;
		}

		static string[] Hits(frmFind find)
		{
			return ((ListBox)Get(find, "lstResults")).Items.Cast<string>().ToArray();
		}

		[Test]
		public void FindFromStartAndFromEnd()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha\nbeta\ngamma"));
			frmFind find = Find(f, "ALPHA|gam+a", false, false);
			// The Find menu item stays disabled while the search window is open and is enabled
			// again after Close.
			Assert.IsFalse(((MenuItem)Get(f, "mnuViewFind")).Enabled);
			CollectionAssert.AreEqual(new[] { "1\talpha", "3\tgamma" }, Hits(find));
			// After a search over three lines, the progress bar stands at the line count, 3.
			Assert.AreEqual(3, ((ProgressBar)Get(find, "prg")).Value);
			Find(f, "ALPHA|gam+a", true, false);
			CollectionAssert.AreEqual(new[] { "3\tgamma", "1\talpha" }, Hits(find));
			Find(f, "ALPHA|gam+a", false, true);
			// With match case on, "ALPHA" no longer matches "alpha".
			CollectionAssert.AreEqual(new[] { "3\tgamma" }, Hits(find), "match case");
			Find(f, "", false, false);
			CollectionAssert.AreEqual(new[] { "3\tgamma" }, Hits(find), "an empty text is not searched");
			find.Close();
			Assert.IsTrue(((MenuItem)Get(f, "mnuViewFind")).Enabled);
		}

		[Test]
		public void DoubleClickedHitIsCentredAndMarked()
		{
			frmMain f = Open(Numbered(200));
			frmFind find = Find(f, "Line 123 ", false, true);
			ListBox hits = (ListBox)Get(find, "lstResults");
			hits.SelectedIndex = 0;
			Call(find, "lstResults_DoubleClick", hits, EventArgs.Empty);
			CollectionAssert.Contains(Items(f), ">>Line 123 of the numbered file");
			StringAssert.DoesNotStartWith("numbered.txt: 1-", f.Text);
		}

		//answers the next save (or the named) file dialog of f with path
		static void SaveAs(frmMain f, string path, string dialog = "dlgSave")
		{
			Answer(() =>
			{
				// The file dialog's private name box and open/save button are used to type the
				// path and confirm it.
				object dlg = Get(f, dialog);
				((ComboBox)Get(dlg, "fileNameComboBox")).Text = path;
				((Button)Get(dlg, "openSaveButton")).PerformClick();
			});
		}

		[Test]
		public void SaveSearchResults()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha\nbeta\ngamma"));
			string path = Path.Combine(dir, "hits.txt");
			Click(f, "mnuFileSaveSearch_Click");
			// With no search window open, the handler returns without showing a dialog.
			Assert.IsFalse(File.Exists(path), "no search dialog yet: nothing is asked or saved");
			Find(f, "a$", false, false);
			SaveAs(f, path);
			Click(f, "mnuFileSaveSearch_Click");
			// All three lines end in "a", and the saved text has no trailing CRLF, the same as
			// GetResults.
			Assert.AreEqual("1\talpha\r\n2\tbeta\r\n3\tgamma", File.ReadAllText(path));
		}

		//types each value into its box of the region dialog and presses OK
		static void Type(frmRegion region, params string[] values)
		{
			((NumericUpDown)Get(region, "numFirst")).Text = values[0];
			// Goto dialogs take a single value, so the second box is filled only when a second
			// value is given.
			if (values.Length > 1) ((NumericUpDown)Get(region, "numLast")).Text = values[1];
			((Button)Get(region, "btnOK")).PerformClick();
		}

		//answers the next modal region dialog so
		static void Region(params string[] values)
		{
			// Exactly one region dialog must be open when the timer fires.
			Answer(() => Type(Application.OpenForms.OfType<frmRegion>().Single(), values));
		}

		[Test]
		public void SaveSegmentWritesTheChosenLines()
		{
			frmMain f = Open(Numbered(20));
			Click(f, "mnuViewNumbers_Click");
			string path = Path.Combine(dir, "segment.txt");
			// The segment dialog opens first. Its answer queues the save-dialog answer before
			// pressing OK, so that second timer fires inside the file dialog that opens next.
			Answer(() =>
			{
				SaveAs(f, path);
				Type(Application.OpenForms.OfType<frmRegion>().Single(), "3", "5");
			});
			Click(f, "mnuSave_Click");
			// Line numbering is on, so the saved lines keep their number and tab.
			CollectionAssert.AreEqual(new[] { "3\tLine 3 of the numbered file", "4\tLine 4 of the numbered file", "5\tLine 5 of the numbered file" }, File.ReadAllLines(path));
		}

		[Test]
		public void GotoLineAndAddress()
		{
			frmMain f = Open(Numbered(900));
			// The answer is queued before the click because ShowDialog blocks the click until the
			// dialog closes.
			Region("500");
			Click(f, "mnuViewGoto_Click");
			StringAssert.StartsWith("numbered.txt: 500-", f.Text);
			Assert.AreEqual("Line 500 of the numbered file", Items(f)[0]);
			Click(f, "mnuFileReopen_Click");
			Wait(f);
			// In hex view the goto value is a byte address; 1F0 is 496, which is the start of row
			// 31.
			Region("1F0");
			Click(f, "mnuViewGoto_Click");
			StringAssert.StartsWith("000001f0   ", Items(f)[0]);
		}

		[Test]
		public void RegionKeepsValuesInRange()
		{
			frmMain f = Open(Numbered(10));
			frmRegion save = new frmRegion(5, 50, 10);
			frmRegion hex = new frmRegion(3, 10, true);
			foreach (frmRegion region in new[] { save, hex })
			{
				forms.Add(region);
				region.Main = f;
				region.Show();
			}
			Assert.AreEqual(10, ((NumericUpDown)Get(save, "numLast")).Value, "to-line filled past the end");
			Assert.AreEqual("20", ((NumericUpDown)Get(hex, "numFirst")).Text, "address of the current line");
			// "0" and "99" are clamped to the range 1..10 before UseFirstLast receives them.
			Type(save, "0", "99");
			Assert.AreEqual(new[] { 1, 10 }, new[] { f.First, f.Last });
			Type(hex, "FFFF");
			// 10 rows of 16 bytes end at address 10*16-1 = 159.
			Assert.AreEqual(159, f.First, "the last address of 10 rows");
		}

		[Test]
		public void RegisterDialogRefusesAWrongKeyAndHandsBackWhatWasTyped()
		{
			// The stored order number must appear in the register dialog when it opens.
			Registry.CurrentUser.CreateSubKey(@"Software\Viewer\Settings").SetValue("OrderNo", "555");
			frmMain f = Open(MakeFile("small.txt", "alpha"));
			string shown = null;
			bool open = false;
			Answer(() =>
			{
				frmRegister register = Application.OpenForms.OfType<frmRegister>().Single();
				shown = register.OrderNo;
				((TextBox)Get(register, "txtOrderNo")).Text = "12345678901234";
				((TextBox)Get(register, "txtKey")).Text = "wrong key";
				((Button)Get(register, "btnRegister")).PerformClick();
				open = register.Visible;
				((Button)Get(register, "btnCancel")).PerformClick();
			});
			Click(f, "mnuHelpRegister_Click");
			Assert.AreEqual("555", shown);
			Assert.AreEqual("The registration key entered is not valid", boxes.Single());
			Assert.IsTrue(open, "a refused key leaves the dialog open");
			Assert.IsFalse(f.IsReg);
			StringAssert.EndsWith("(Unregistered)", f.Text);
			// The typed texts are kept by the main form even though the key was refused.
			Assert.AreEqual(new[] { "12345678901234", "wrong key" }, new[] { Get(f, "OrderNo"), Get(f, "Key") });
		}

		[Test]
		public void WebAndOrderLinksReachTheBrowser()
		{
			string log = Path.Combine(dir, "browser.log");
			// BROWSER is pointed at a script that appends each argument it receives to the log.
			string script = MakeFile("browser.sh", "#!/bin/sh\necho \"$1\" >> " + log + "\n");
			Process.Start("chmod", "+x " + script).WaitForExit();
			Environment.SetEnvironmentVariable("BROWSER", script);
			frmMain f = Open(MakeFile("small.txt", "alpha"));
			Click(f, "mnuHelpAlpha_Click");
			f.Order();
			// The two links may reach the script in either order, so AreEquivalent is used and
			// order is ignored.
			Pump(() => File.Exists(log) && File.ReadAllLines(log).Length == 2);
			CollectionAssert.AreEquivalent(new[] { "http://www.fabrikam.example", "http://www.fabrikam.example/order.asp" }, File.ReadAllLines(log));
		}

		[Test]
		public void PrintFillsTheControlWithAllOrSomePages()
		{
			frmMain f = Open(MakeFile("pages.txt", "p1 a\r\np1 b\r\n\fp2 a\r\np2 b\r\n\fp3 a\r\np3 b"));
			RichTextBox rtf = (RichTextBox)Get(f, "rtf");
			Call(f, "LoadAllToRtf");
			// Each form feed is preceded by an extra CRLF, so "p1 b" is followed by "\r\n\r\n\fp2
			// a", and the text ends with a CRLF.
			Assert.AreEqual("p1 a\r\np1 b\r\n\r\n\fp2 a\r\np2 b\r\n\r\n\fp3 a\r\np3 b\r\n", rtf.Text);
			foreach (int page in new[] { 2, 3 })
			{
				rtf.Text = "";
				Call(f, "LoadSomeToRtf", page, page);
				// Loading a single page leaves out its form feed; only page 2, which is not the
				// last, ends with the extra blank line.
				Assert.AreEqual("p" + page + " a\r\np" + page + " b\r\n" + (page == 2 ? "\r\n" : ""), rtf.Text);
			}
		}

		//prints the whole file through the print control, every sheet drawn on one letter-sized page at a printer's 72 dpi;
		//returns where each sheet ended
		static List<int> PrintAll(frmMain f, Bitmap page)
		{
			Call(f, "LoadAllToRtf");
			Call(f, "pdoc_BeginPrint", null, null);
			List<int> ends = new List<int>();
			// At 72 dpi one point is one pixel. A left margin of 100 hundredths of an inch is 72
			// points, so ink starts at x = 72. The 612 by 792 bitmap is the 850 by 1100 page.
			page.SetResolution(72, 72);
			using (Graphics g = Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				PrintPageEventArgs e = new PrintPageEventArgs(g, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
				do
				{
					Call(f, "pdoc_PrintPage", null, e);
					// After each sheet, CheckPrint holds the index where that sheet ended.
					ends.Add((int)Get(f, "CheckPrint"));
					// This guards against a print loop whose pages never advance.
					Assert.Less(ends.Count, 20, "pages advance");
				} while (e.HasMorePages);
			}
			return ends;
		}

		[Test]
		public void PrintPagesRunThroughTheWholeText()
		{
			frmMain f = Open(Numbered(300));
			List<int> ends;
			using (Bitmap page = new Bitmap(612, 792)) ends = PrintAll(f, page);
			// The last sheet must end at the end of the text.
			Assert.AreEqual(((RTFPrint)Get(f, "rtf")).TextLength, ends.Last());
			int line = "Line 100 of the numbered file\r\n".Length;
			ends.Insert(0, 0);
			// The inserted 0 lets each difference give one sheet's character count. Every sheet
			// but the last must hold more than ten lines.
			for (int i = 1; i < ends.Count - 1; i++) Assert.Greater(ends[i] - ends[i - 1], 10 * line, "page " + i);
		}

		[Test]
		public void PrintStartsASheetAtEachFormFeedAndWrapsALongLine()
		{
			frmMain f = Open(MakeFile("pages.txt", String.Join(" ", Enumerable.Repeat("wrapped", 100)) + "\r\n\fp2 a\r\n\fp3 a"));
			RTFPrint rtf = (RTFPrint)Get(f, "rtf");
			using (Bitmap page = new Bitmap(612, 792))
			{
				List<int> ends = PrintAll(f, page);
				// The first sheet ends at the first form feed and the second at the last one.
				CollectionAssert.AreEqual(new[] { rtf.Text.IndexOf('\f'), rtf.Text.LastIndexOf('\f'), rtf.TextLength }, ends, "a sheet ends before each form feed");
				//below the first printed line of each sheet, only the long line's end is printed
				int[] inked = Enumerable.Range(0, 792).Where(y => Enumerable.Range(72, 60).Any(x => page.GetPixel(x, y).R < 128)).ToArray();
				// The ink spans more than three font heights, which only wrapping of the first
				// line can produce.
				Assert.Greater(inked.Last() - inked.First(), 3 * rtf.Font.Height, "the long line wraps");
			}
		}

		static void Key(frmMain f, Keys key)
		{
			// The key reaches lst_KeyDown directly, with a null sender.
			Call(f, "lst_KeyDown", null, new KeyEventArgs(key));
		}

		[Test]
		public void EndOnAFileShorterThanTheWindow()
		{
			frmMain f = Open(MakeFile("five.txt", "1\r\n2\r\n3\r\n4\r\n5"));
			Key(f, Keys.End);
			// End on a file that fits the window keeps the range 1-5.
			Assert.AreEqual("five.txt: 1-5 of 5 (Unregistered)", f.Text);
			Click(f, "mnuFileReopen_Click");
			Wait(f);
			Key(f, Keys.End);
			// In hex view, End on a short file still leaves the view at address 0.
			StringAssert.StartsWith("00000000", Items(f)[0]);
		}

		[Test]
		public void ReopenAsTextFromTheLastLine()
		{
			// A final line of 410 characters with no line ending, so the file has 51 lines.
			string last = new string('L', 410);
			frmMain f = Open(MakeFile("tail.txt", String.Concat(Enumerable.Range(1, 50).Select(i => i + "\r\n")) + last));
			Click(f, "mnuFileReopen_Click");
			Wait(f);
			Key(f, Keys.End);
			Click(f, "mnuFileReopen_Click");
			Wait(f);
			Assert.AreEqual(last, Items(f).Last());
			StringAssert.EndsWith("-51 of 51 (Unregistered)", f.Text);
		}

		[Test]
		public void FileOpenedAfterScrollingStartsAtItsFirstLine()
		{
			frmMain f = Open(Numbered(200));
			ScrollBar vs = (ScrollBar)Get(f, "vs");
			vs.Value = 150;
			string second = MakeFile("second.txt", String.Concat(Enumerable.Repeat("second\r\n", 30)) + "end");
			// "dlg" makes the helper answer the open dialog instead of the save dialog.
			SaveAs(f, second, "dlg");
			Click(f, "mnuFileOpen_Click");
			Wait(f);
			StringAssert.StartsWith("second.txt: 1-", f.Text);
			// Opening another file resets the scroll position to the top.
			Assert.AreEqual(0, vs.Value);
			Thread scan = Scanning(out f);
			Drop(f, "lst", second);
			Wait(f);
			AssertStopped(scan);
			// Thirty "second" lines plus the unterminated "end" make 31 lines.
			StringAssert.EndsWith(" of 31 (Unregistered)", f.Text);
			Assert.AreEqual("second", Items(f)[0]);
		}

		[Test]
		public void SendToLinkIsAddedAndRemoved()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha"));
			string working = Environment.CurrentDirectory;
			// The link is created in the current directory, so that directory points at dir until
			// the finally block restores it.
			Environment.CurrentDirectory = dir;
			try
			{
				Click(f, "mnuViewShellAdd_Click");
				StringAssert.Contains("Exec=\"" + Application.ExecutablePath + "\"", File.ReadAllText(Path.Combine(dir, "Viewer.lnk")));
				Click(f, "mnuViewShellAdd_Click");
				Click(f, "mnuViewShellRemove_Click");
				Assert.IsFalse(File.Exists(Path.Combine(dir, "Viewer.lnk")));
				Click(f, "mnuViewShellRemove_Click");
			}
			finally
			{
				Environment.CurrentDirectory = working;
			}
			// Each of the four clicks leaves one message, in click order.
			CollectionAssert.AreEqual(new[] { "SendTo link created", "SendTo link already exists", "SendTo link deleted", "SendTo link cannot be deleted" }, boxes);
		}

		static void Drop(frmMain f, string control, string path)
		{
			// A file drop carries an array of paths, here with one entry.
			DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
			Call(f, control + "_DragEnter", null, e);
			// DragEnter must accept the drop by setting Effect, or the drop would not be offered.
			Assert.AreEqual(DragDropEffects.All, e.Effect);
			Call(f, control + "_DragDrop", null, e);
		}

		[Test]
		public void DroppedFilesAreOpened()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha"));
			Drop(f, "lst", MakePicture());
			Assert.IsTrue(((PictureBox)Get(f, "pict")).Visible);
			// A drop on the picture box is handled the same way and opens a text file as lines.
			Drop(f, "pict", MakeFile("dropped.txt", "one\ntwo"));
			Wait(f);
			CollectionAssert.AreEqual(new[] { "one", "two" }, Items(f));
			Assert.AreEqual("dropped.txt: 1-2 of 2 (Unregistered)", f.Text);
		}

		[Test]
		public void CopySegmentPutsTheLinesInViewOnTheClipboard()
		{
			frmMain f = Open(MakeFile("small.txt", "alpha\nbeta\ngamma"));
			Click(f, "mnuCopyClipboard_Click");
			// Each line in view is copied with a CRLF, the last one included.
			Assert.AreEqual("alpha\r\nbeta\r\ngamma\r\n", Clipboard.GetText());
		}
	}
}
