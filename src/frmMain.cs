/*
 * A file viewer window that pages through text files, shows any file as 16-byte hex rows, or shows
 * common image formats scaled to fit. For text and hex, ShowFile starts a background scan that
 * records the byte offset of every line start in lines and of every form-feed page in pages. Two
 * timers on the UI thread poll that scan: tmr draws the first screen once enough lines are known,
 * and threadmon applies the scroll maximum and caption that the scan leaves in shadow fields.
 * Screens, searches, saves and print jobs read only the bytes they need through fsread, seeking by
 * those offsets, and the scroll bar value decides the top row, so key, wheel and goto actions work
 * by setting it. Position, fonts, colour and registration live under a per-user registry key;
 * unregistered copies get every third line past index 1000 cut to half and hex rows filled only
 * halfway.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Drawing.Printing;
using System.Threading;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Drawing.Text;
using System.Diagnostics;

namespace Viewer
{
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Byte offset, as a boxed long, at which each line starts; ScanFile seeds it with 0 and
		/// adds the position just past each line-ending byte, so a line's length is the gap to the
		/// next entry and the last line runs to the end of the file.
		/// </summary>
		ArrayList lines;
		/// <summary>
		/// Page starts as boxed ints: 0 for the first page, then for each form feed the 1-based
		/// number of the line that begins with it, which LoadSomeToRtf turns back into line
		/// indexes.
		/// </summary>
		ArrayList pages;
		/// <summary>
		/// When set, LoadSettings copies it into OrderNo and Key and counts the copy as registered,
		/// and the About box shows it.
		/// </summary>
		string oem="";
		/// <summary>
		/// Index of the top row shown: a line index in text mode or a 16-byte row in hex mode;
		/// vs_ValueChanged keeps it equal to the scroll bar value.
		/// </summary>
		int lineno;
		/// <summary>
		/// Top position carried across a reopen, measured in 16-byte rows so tmr_Tick can map it
		/// into either mode.
		/// </summary>
		int templineno;
		/// <summary>
		/// Set by mnuFileReopen so tmr_Tick restores the position in templineno instead of starting
		/// at the top.
		/// </summary>
		bool isreload=false;
		public string filename="";
		/// <summary>
		/// Read by the scan thread; fsread is a second stream on the same file for the UI thread,
		/// so seeks on one do not move the other.
		/// </summary>
		FileStream fsscan;
		FileStream fsread;
		/// <summary>
		/// Becomes true after the first screen is drawn; lst_Resize redraws only from then on,
		/// because fsread is opened just before that first draw.
		/// </summary>
		bool loaded=false;
		/// <summary>
		/// Set by ScanFile once the whole file is indexed; the timers and redraw checks use it to
		/// know that lines is complete.
		/// </summary>
		bool finished=false;
		/// <summary>
		/// Background scan thread; aborted and joined before the streams are closed on open or
		/// reopen.
		/// </summary>
		Thread exec;
		FileInfo filedetail;
		private System.Windows.Forms.MainMenu mnu;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuFileOpen;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem mnuFileExit;
		private System.Windows.Forms.MenuItem mnuHelpAbout;
		private System.Windows.Forms.ListBox lst;
		private System.Windows.Forms.OpenFileDialog dlg;
		private System.Windows.Forms.VScrollBar vs;
		private System.Windows.Forms.Timer tmr;
		private System.Windows.Forms.MenuItem mnuFileStop;
		private System.Windows.Forms.MenuItem mnuView;
		private System.Windows.Forms.MenuItem mnuViewNumbers;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mnuViewCRandLF;
		private System.Windows.Forms.MenuItem mnuViewCrorLF;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.SaveFileDialog dlgSave;
		private System.Windows.Forms.MenuItem mnuViewGoto;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem mnuViewFind;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem mnuViewHex;
		private System.Windows.Forms.MenuItem mnuFileReopen;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem mnuFileProps;
		private System.Windows.Forms.MenuItem mnuViewFont;
		private System.Windows.Forms.FontDialog fnt;
		private System.Windows.Forms.MenuItem mnuViewColour;
		private System.Windows.Forms.ColorDialog clr;
		private System.Windows.Forms.MenuItem mnuViewOptions;
		private System.Windows.Forms.MenuItem mnuViewViewOptions;
		private System.Windows.Forms.MenuItem mnuHelpAlpha;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem mnuHelpRegister;
        private System.Windows.Forms.MenuItem mnuFileSaveSearch;
		private System.Windows.Forms.Timer threadmon;
        private System.Windows.Forms.MenuItem mnuViewPrintOptions;
        private System.Windows.Forms.MenuItem mnuPrintFont;
        /// <summary>
        /// Hidden text control that collects the text to print; pdoc_PrintPage hands it one page at
        /// a time.
        /// </summary>
        private RTFPrint rtf;
        private System.Windows.Forms.PrintDialog pdlg;
        private System.Drawing.Printing.PrintDocument pdoc;
		/// <summary>
		/// Modeless search window; it receives Test's matches and supplies the results that
		/// mnuFileSaveSearch_Click writes.
		/// </summary>
		frmFind SearchDlg;
        /// <summary>
        /// Line range set through UseFirstLast and used by Save, SaveThis and Goto: 1-based lines,
        /// or in hex Goto a byte address in First.
        /// </summary>
        public int First, Last;
        private MenuItem menuItem8;
        private MenuItem mnuFilePrint;
        private MenuItem mnuFilePageSetup;
        private PageSetupDialog psud;
        private PictureBox pict;
        private Label lblUnsup;
        private MenuItem mnuCopy;
        private MenuItem mnuCopyClipboard;
        private MenuItem mnuViewShellOptions;
        private MenuItem mnuViewShellAdd;
        private MenuItem mnuViewShellRemove;
        private MenuItem mnuCopyPrint;
        /// <summary>
        /// Window position from the /x= and /y= arguments; frmMain_Load uses it only when both are
        /// nonzero.
        /// </summary>
        int initialx=0;
        int initialy=0;
        string OrderNo="";
        string Key="";
        /// <summary>
        /// Caption text built by UpdateCap, which may run on the scan thread; threadmon_Tick copies
        /// it to the real caption on the UI thread.
        /// </summary>
        string thistextshadow="";
        public bool IsReg=false;
        bool Warned=false;
        /// <summary>
        /// Scroll bar maximum worked out by the scan thread, as a line count or a 16-byte row
        /// count, and applied by threadmon_Tick.
        /// </summary>
        int vsmax=0;
        /// <summary>
        /// Last row count from WindowSize, kept so ScanFile can build the caption without measuring
        /// the list box from its thread.
        /// </summary>
        int windowsizeshadow=0;
        /// <summary>
        /// Character index in rtf's text where the next printed page starts; reset by
        /// pdoc_BeginPrint.
        /// </summary>
        int CheckPrint=0;
        /// <summary>
        /// Number of form-feed pages: 1, plus one for each form feed that ScanFile records.
        /// </summary>
        int NoPages = 1;
        private IContainer components;
        /// <summary>
        /// Longest text, in characters, that one list row receives; longer lines are cut at this
        /// length.
        /// </summary>
        public int MaxLine = 4650;

		public frmMain(string[] args)
		{	//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // The first argument is the file to show; later arguments are /x= or /y= window
            // coordinates or further files.
            if (args.Length > 0)
            {
                // Called before the window handle exists, so a saved position is applied but not
                // the saved size; frmMain_Load calls it again.
                LoadSettings();
                filename = args[0];
                if (args.Length > 1)
                {  //there are some other parameters
                    for (int i=1; i<args.Length; i++)
                    {
                        if (args[i].StartsWith("/x=")) //coords specified
                        {
                            string temp = args[i];
                            // The text after /x= is parsed as an integer, and anything non-numeric
                            // makes Convert.ToInt32 throw.
                            initialx = Convert.ToInt32(temp.Substring(3, temp.Length - 3));
                        }
                        else if (args[i].StartsWith("/y=")) //coords specified
                        {
                            string temp = args[i];
                            initialy = Convert.ToInt32(temp.Substring(3, temp.Length - 3));
                        }
                        else
                        {
                            // Any other argument is opened by a new copy of the program, with i as
                            // its cascade step, so the third argument lands two steps away from
                            // this window.
                            RunFile(args[i], i);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.mnu = new System.Windows.Forms.MainMenu(this.components);
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuFileOpen = new System.Windows.Forms.MenuItem();
            this.mnuFileReopen = new System.Windows.Forms.MenuItem();
            this.mnuFileStop = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuFileSaveSearch = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.mnuFilePageSetup = new System.Windows.Forms.MenuItem();
            this.mnuFilePrint = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.mnuFileProps = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.mnuFileExit = new System.Windows.Forms.MenuItem();
            this.mnuCopy = new System.Windows.Forms.MenuItem();
            this.mnuCopyClipboard = new System.Windows.Forms.MenuItem();
            this.mnuView = new System.Windows.Forms.MenuItem();
            this.mnuViewNumbers = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.mnuViewFind = new System.Windows.Forms.MenuItem();
            this.mnuViewGoto = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.mnuViewOptions = new System.Windows.Forms.MenuItem();
            this.mnuViewHex = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuViewCRandLF = new System.Windows.Forms.MenuItem();
            this.mnuViewCrorLF = new System.Windows.Forms.MenuItem();
            this.mnuViewViewOptions = new System.Windows.Forms.MenuItem();
            this.mnuViewFont = new System.Windows.Forms.MenuItem();
            this.mnuViewColour = new System.Windows.Forms.MenuItem();
            this.mnuViewPrintOptions = new System.Windows.Forms.MenuItem();
            this.mnuPrintFont = new System.Windows.Forms.MenuItem();
            this.mnuViewShellOptions = new System.Windows.Forms.MenuItem();
            this.mnuViewShellAdd = new System.Windows.Forms.MenuItem();
            this.mnuViewShellRemove = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuHelpAlpha = new System.Windows.Forms.MenuItem();
            this.mnuHelpRegister = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
            this.lst = new System.Windows.Forms.ListBox();
            this.dlg = new System.Windows.Forms.OpenFileDialog();
            this.vs = new System.Windows.Forms.VScrollBar();
            this.tmr = new System.Windows.Forms.Timer(this.components);
            this.dlgSave = new System.Windows.Forms.SaveFileDialog();
            this.fnt = new System.Windows.Forms.FontDialog();
            this.clr = new System.Windows.Forms.ColorDialog();
            this.threadmon = new System.Windows.Forms.Timer(this.components);
            this.pdlg = new System.Windows.Forms.PrintDialog();
            this.pdoc = new System.Drawing.Printing.PrintDocument();
            this.psud = new System.Windows.Forms.PageSetupDialog();
            this.pict = new System.Windows.Forms.PictureBox();
            this.lblUnsup = new System.Windows.Forms.Label();
            this.rtf = new RTFPrint();
            this.mnuCopyPrint = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.pict)).BeginInit();
            this.SuspendLayout();
            // 
            // mnu
            // 
            this.mnu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuCopy,
            this.mnuView,
            this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFileOpen,
            this.mnuFileReopen,
            this.mnuFileStop,
            this.menuItem2,
            this.mnuSave,
            this.mnuFileSaveSearch,
            this.menuItem8,
            this.mnuFilePageSetup,
            this.mnuFilePrint,
            this.menuItem4,
            this.mnuFileProps,
            this.menuItem3,
            this.mnuFileExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuFileOpen
            // 
            this.mnuFileOpen.Index = 0;
            this.mnuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.mnuFileOpen.Text = "&Open";
            this.mnuFileOpen.Click += new System.EventHandler(this.mnuFileOpen_Click);
            // 
            // mnuFileReopen
            // 
            this.mnuFileReopen.Index = 1;
            this.mnuFileReopen.Text = "Reopen as hex";
            this.mnuFileReopen.Click += new System.EventHandler(this.mnuFileReopen_Click);
            // 
            // mnuFileStop
            // 
            this.mnuFileStop.Index = 2;
            this.mnuFileStop.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
            this.mnuFileStop.Text = "S&top";
            this.mnuFileStop.Click += new System.EventHandler(this.mnuFileStop_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.Text = "-";
            // 
            // mnuSave
            // 
            this.mnuSave.Index = 4;
            this.mnuSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.mnuSave.Text = "&Save";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // mnuFileSaveSearch
            // 
            this.mnuFileSaveSearch.Index = 5;
            this.mnuFileSaveSearch.Text = "Save search &results";
            this.mnuFileSaveSearch.Click += new System.EventHandler(this.mnuFileSaveSearch_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 6;
            this.menuItem8.Text = "-";
            // 
            // mnuFilePageSetup
            // 
            this.mnuFilePageSetup.Index = 7;
            this.mnuFilePageSetup.Text = "P&age setup";
            this.mnuFilePageSetup.Click += new System.EventHandler(this.mnuFilePageSetup_Click);
            // 
            // mnuFilePrint
            // 
            this.mnuFilePrint.Index = 8;
            this.mnuFilePrint.Text = "&Print";
            this.mnuFilePrint.Click += new System.EventHandler(this.mnuFilePrint_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 9;
            this.menuItem4.Text = "-";
            // 
            // mnuFileProps
            // 
            this.mnuFileProps.Index = 10;
            this.mnuFileProps.Text = "Propert&ies";
            this.mnuFileProps.Click += new System.EventHandler(this.mnuFileProps_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 11;
            this.menuItem3.Text = "-";
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Index = 12;
            this.mnuFileExit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuCopy
            // 
            this.mnuCopy.Index = 1;
            this.mnuCopy.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuCopyClipboard,
            this.mnuCopyPrint});
            this.mnuCopy.Text = "&Segment";
            // 
            // mnuCopyClipboard
            // 
            this.mnuCopyClipboard.Index = 0;
            this.mnuCopyClipboard.Text = "&Copy segment to clipboard";
            this.mnuCopyClipboard.Click += new System.EventHandler(this.mnuCopyClipboard_Click);
            // 
            // mnuView
            // 
            this.mnuView.Index = 2;
            this.mnuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuViewNumbers,
            this.menuItem5,
            this.mnuViewFind,
            this.mnuViewGoto,
            this.menuItem7,
            this.mnuViewOptions,
            this.mnuViewViewOptions,
            this.mnuViewPrintOptions,
            this.mnuViewShellOptions});
            this.mnuView.Text = "&View";
            // 
            // mnuViewNumbers
            // 
            this.mnuViewNumbers.Index = 0;
            this.mnuViewNumbers.Shortcut = System.Windows.Forms.Shortcut.CtrlL;
            this.mnuViewNumbers.Text = "&Line numbers";
            this.mnuViewNumbers.Click += new System.EventHandler(this.mnuViewNumbers_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 1;
            this.menuItem5.Text = "-";
            // 
            // mnuViewFind
            // 
            this.mnuViewFind.Enabled = false;
            this.mnuViewFind.Index = 2;
            this.mnuViewFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.mnuViewFind.Text = "&Find";
            this.mnuViewFind.Click += new System.EventHandler(this.mnuViewFind_Click);
            // 
            // mnuViewGoto
            // 
            this.mnuViewGoto.Index = 3;
            this.mnuViewGoto.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
            this.mnuViewGoto.Text = "&Goto line";
            this.mnuViewGoto.Click += new System.EventHandler(this.mnuViewGoto_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 4;
            this.menuItem7.Text = "-";
            // 
            // mnuViewOptions
            // 
            this.mnuViewOptions.Index = 5;
            this.mnuViewOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuViewHex,
            this.menuItem1,
            this.mnuViewCRandLF,
            this.mnuViewCrorLF});
            this.mnuViewOptions.Text = "File o&ptions";
            // 
            // mnuViewHex
            // 
            this.mnuViewHex.Index = 0;
            this.mnuViewHex.Text = "&Hex";
            this.mnuViewHex.Click += new System.EventHandler(this.mnuViewHex_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // mnuViewCRandLF
            // 
            this.mnuViewCRandLF.Checked = true;
            this.mnuViewCRandLF.Index = 2;
            this.mnuViewCRandLF.Text = "&CR and LF";
            this.mnuViewCRandLF.Click += new System.EventHandler(this.mnuViewCRandLF_Click);
            // 
            // mnuViewCrorLF
            // 
            this.mnuViewCrorLF.Index = 3;
            this.mnuViewCrorLF.Text = "CR or &LF";
            this.mnuViewCrorLF.Click += new System.EventHandler(this.mnuViewCrorLF_Click);
            // 
            // mnuViewViewOptions
            // 
            this.mnuViewViewOptions.Index = 6;
            this.mnuViewViewOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuViewFont,
            this.mnuViewColour});
            this.mnuViewViewOptions.Text = "&View options";
            // 
            // mnuViewFont
            // 
            this.mnuViewFont.Index = 0;
            this.mnuViewFont.Text = "F&ont";
            this.mnuViewFont.Click += new System.EventHandler(this.mnuViewFont_Click);
            // 
            // mnuViewColour
            // 
            this.mnuViewColour.Index = 1;
            this.mnuViewColour.Text = "Colo&ur";
            this.mnuViewColour.Click += new System.EventHandler(this.mnuViewColour_Click);
            // 
            // mnuViewPrintOptions
            // 
            this.mnuViewPrintOptions.Index = 7;
            this.mnuViewPrintOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuPrintFont});
            this.mnuViewPrintOptions.Text = "P&rint options";
            // 
            // mnuPrintFont
            // 
            this.mnuPrintFont.Index = 0;
            this.mnuPrintFont.Text = "&Font";
            this.mnuPrintFont.Click += new System.EventHandler(this.mnuPrintFont_Click);
            // 
            // mnuViewShellOptions
            // 
            this.mnuViewShellOptions.Index = 8;
            this.mnuViewShellOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuViewShellAdd,
            this.mnuViewShellRemove});
            this.mnuViewShellOptions.Text = "&Shell options";
            // 
            // mnuViewShellAdd
            // 
            this.mnuViewShellAdd.Index = 0;
            this.mnuViewShellAdd.Text = "&Add SendTo link";
            this.mnuViewShellAdd.Click += new System.EventHandler(this.mnuViewShellAdd_Click);
            // 
            // mnuViewShellRemove
            // 
            this.mnuViewShellRemove.Index = 1;
            this.mnuViewShellRemove.Text = "&Remove SendTo link";
            this.mnuViewShellRemove.Click += new System.EventHandler(this.mnuViewShellRemove_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 3;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuHelpAlpha,
            this.mnuHelpRegister,
            this.menuItem6,
            this.mnuHelpAbout});
            this.mnuHelp.Text = "&Help";
            // 
            // mnuHelpAlpha
            // 
            this.mnuHelpAlpha.Index = 0;
            this.mnuHelpAlpha.Text = "Fabrikam on the &web ";
            this.mnuHelpAlpha.Click += new System.EventHandler(this.mnuHelpAlpha_Click);
            // 
            // mnuHelpRegister
            // 
            this.mnuHelpRegister.Index = 1;
            this.mnuHelpRegister.Text = "&Register";
            this.mnuHelpRegister.Click += new System.EventHandler(this.mnuHelpRegister_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.Text = "-";
            // 
            // mnuHelpAbout
            // 
            this.mnuHelpAbout.Index = 3;
            this.mnuHelpAbout.Text = "&About";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            // 
            // lst
            // 
            this.lst.AllowDrop = true;
            this.lst.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.lst.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lst.HorizontalScrollbar = true;
            this.lst.ItemHeight = 15;
            this.lst.Location = new System.Drawing.Point(0, 0);
            this.lst.Name = "lst";
            this.lst.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.lst.Size = new System.Drawing.Size(819, 199);
            this.lst.TabIndex = 0;
            this.lst.Resize += new System.EventHandler(this.lst_Resize);
            this.lst.DragDrop += new System.Windows.Forms.DragEventHandler(this.lst_DragDrop);
            this.lst.DragEnter += new System.Windows.Forms.DragEventHandler(this.lst_DragEnter);
            this.lst.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lst_KeyDown);
            //
            // vs
            //
            this.vs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vs.LargeChange = 1;
            this.vs.Location = new System.Drawing.Point(819, 0);
            this.vs.Maximum = 0;
            this.vs.Name = "vs";
            this.vs.Size = new System.Drawing.Size(16, 424);
            this.vs.TabIndex = 1;
            this.vs.ValueChanged += new System.EventHandler(this.vs_ValueChanged);
            // 
            // tmr
            // 
            this.tmr.Tick += new System.EventHandler(this.tmr_Tick);
            // 
            // threadmon
            // 
            this.threadmon.Interval = 500;
            this.threadmon.Tick += new System.EventHandler(this.threadmon_Tick);
            // 
            // pdlg
            // 
            this.pdlg.AllowSomePages = true;
            this.pdlg.Document = this.pdoc;
            this.pdlg.UseEXDialog = true;
            // 
            // pdoc
            // 
            this.pdoc.DocumentName = "Viewer document";
            this.pdoc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pdoc_PrintPage);
            this.pdoc.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.pdoc_BeginPrint);
            // 
            // psud
            // 
            this.psud.Document = this.pdoc;
            // 
            // pict
            // 
            this.pict.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pict.Location = new System.Drawing.Point(0, 0);
            this.pict.Name = "pict";
            this.pict.Size = new System.Drawing.Size(835, 238);
            this.pict.TabIndex = 3;
            this.pict.TabStop = false;
            this.pict.Visible = false;
            this.pict.DragDrop += new System.Windows.Forms.DragEventHandler(this.pict_DragDrop);
            this.pict.DragEnter += new System.Windows.Forms.DragEventHandler(this.pict_DragEnter);
            // 
            // lblUnsup
            // 
            this.lblUnsup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUnsup.BackColor = System.Drawing.Color.Transparent;
            this.lblUnsup.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUnsup.ForeColor = System.Drawing.Color.Red;
            this.lblUnsup.Location = new System.Drawing.Point(0, 104);
            this.lblUnsup.Name = "lblUnsup";
            this.lblUnsup.Size = new System.Drawing.Size(835, 55);
            this.lblUnsup.TabIndex = 4;
            this.lblUnsup.Text = " Unsupported license";
            this.lblUnsup.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblUnsup.Visible = false;
            // 
            // rtf
            // 
            this.rtf.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtf.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtf.Location = new System.Drawing.Point(12, 133);
            this.rtf.Name = "rtf";
            this.rtf.Size = new System.Drawing.Size(789, 96);
            this.rtf.TabIndex = 2;
            this.rtf.Text = "";
            this.rtf.Visible = false;
            this.rtf.WordWrap = false;
            // 
            // mnuCopyPrint
            // 
            this.mnuCopyPrint.Index = 1;
            this.mnuCopyPrint.Text = "&Print segment";
            this.mnuCopyPrint.Click += new System.EventHandler(this.mnuCopyPrint_Click);
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(835, 241);
            this.Controls.Add(this.lblUnsup);
            this.Controls.Add(this.pict);
            this.Controls.Add(this.rtf);
            this.Controls.Add(this.vs);
            this.Controls.Add(this.lst);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mnu;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "File viewer";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Resize += new System.EventHandler(this.frmMain_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pict)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			// The command-line arguments go straight to the constructor, which reads the file name
			// and window options.
			Application.Run (new frmMain (args));
		}

		void OpenFileText()
		{
			// If the value was not already 0, this raises vs_ValueChanged and redraws from the
			// previous file's streams before they are closed below.
			vs.Value=0;
			if (exec!=null)
			{	//the scan still running stops before its streams close
				exec.Abort();
				exec.Join();
			}
			if (fsscan!=null) 
			{
				fsscan.Close();
				fsread.Close();
			}
			ShowFile ();
			mnuViewFind.Enabled=true;
		}

        bool IsImageFile()
        {
            // Decides by extension whether the file is shown as a picture and switches controls
            // and menus to match: the picture box with the text, print and segment menus hidden,
            // or the list box and scroll bar with them shown.
            bool image=false;
            // Extensions are compared with their dot and in lower case, so photo.JPG matches .jpg,
            // while a name without an extension is handled as text.
            string formats = ".png,.jpg,.gif,.bmp,.tif,.tiff,.jpeg";
            FileInfo fi = new FileInfo(filename);
            if (fi.Extension=="")
            {
                pict.Visible=false;
                lst.Visible=true;
                vs.Visible=true;
                mnuView.Visible=true;
                mnuFilePageSetup.Visible=true;
                mnuFilePrint.Visible=true;
                mnuFileProps.Visible = true;
                mnuFileReopen.Visible = true;
                mnuFileStop.Visible=true;
                mnuFileSaveSearch.Visible=true;
                mnuSave.Visible = true;
                menuItem3.Visible = true;
                menuItem4.Visible = true;
                menuItem2.Visible = true;
                mnuCopy.Visible = true;
                mnuCopyClipboard.Visible = true;
                lblUnsup.Visible = false;
                lblUnsup.SendToBack();
            }
            else if (Array.IndexOf(formats.Split(','), fi.Extension.ToLowerInvariant()) > -1)
            {
                image=true;
                pict.Visible=true;
                lst.Visible=false;
                vs.Visible=false;
                mnuView.Visible=false;
                mnuFilePageSetup.Visible=false;
                mnuFilePrint.Visible=false;
                mnuFileProps.Visible = false;
                mnuFileReopen.Visible = false;
                mnuFileStop.Visible=false;
                mnuFileSaveSearch.Visible=false;
                mnuSave.Visible = false;
                menuItem3.Visible = false;
                menuItem4.Visible = false;
                menuItem2.Visible = false;
                mnuCopy.Visible = false;
                mnuCopyClipboard.Visible = false;
                // Unregistered copies cover the picture with the red notice; since frmMain_Load
                // made pict its parent, BringToFront lifts it above the image.
                if (IsReg==false)
                {   lblUnsup.Visible=true;
                    lblUnsup.BringToFront();
                }
            }
            else
            {
                pict.Visible=false;
                lst.Visible=true;
                vs.Visible=true;
                mnuView.Visible=true;
                mnuFilePageSetup.Visible=true;
                mnuFilePrint.Visible=true;
                mnuFileProps.Visible = true;
                mnuFileReopen.Visible = true;
                mnuFileStop.Visible=true;
                mnuFileSaveSearch.Visible=true;
                mnuSave.Visible = true;
                menuItem3.Visible = true;
                menuItem4.Visible = true;
                menuItem2.Visible = true;
                mnuCopy.Visible = true;
                mnuCopyClipboard.Visible = true;
                lblUnsup.Visible = false;
                lblUnsup.SendToBack();
            }
            return (image);
        }

        void ShowCapImage()
        {
            // Image captions show only the file name, with no line range and no registration
            // suffix.
            filedetail = new FileInfo(filename);
            this.Text=filedetail.Name;
        }

        void OpenFileImage()
        {
            // Zoom scales the image to fit the box while keeping its proportions.
            pict.SizeMode=PictureBoxSizeMode.Zoom;
            pict.Size=ClientSize;	//Mono leaves a hidden control out of the layout when the window is resized
            // The old image is disposed only after the new one is in place, so the picture box is
            // not left holding a disposed image; Image.FromFile keeps the new file open until its
            // image is disposed.
            Image shown=pict.Image;
            pict.Image=Image.FromFile(filename);
            if (shown!=null) shown.Dispose();
            ShowCapImage();
        }

        void ShowTextOrImage()
        {
            // IsImageFile also sets which controls are visible before either loader runs.
            if (IsImageFile()==false)
            {
                OpenFileText();
            }
            else
            {
                OpenFileImage();
            }
        }

        void mnuFileOpen_Click(object sender, System.EventArgs e)
		{
			dlg.Filter="All files (*.*)|*.*";
			dlg.FilterIndex=1;
            // Each use points the dialog at the program's folder.
            dlg.InitialDirectory=System.Windows.Forms.Application.StartupPath;
			dlg.Title="Open file ...";
			DialogResult dr=dlg.ShowDialog();
			if (dr==DialogResult.OK)
			{
				filename=dlg.FileName;
                ShowTextOrImage();
			}
		}

		void ScanFile()
		{
            // Runs on the background thread that ShowFile starts and builds the index that every
            // reader of lines and pages relies on; its output to the screen goes through
            // BeginInvoke and the shadow fields that threadmon_Tick applies.
            NoPages = 1;
			finished=false;
			lines.Add(0L);
            pages.Add(0);
			fsscan=new FileStream(filename,FileMode.Open, FileAccess.Read, FileShare.Read);
            if (mnuViewHex.Checked==false)
            {
                int b = fsscan.ReadByte();
                while (b != -1)
                {
                    // Each CR or LF ends a line, and the offset after it starts the next. With CR
                    // and LF checked, the following byte is consumed unseen, so a\r\nb gives
                    // offsets 0 and 2; the LF at offset 2 begins the second line and StripCRLF
                    // removes it later. With CR or LF checked, the same bytes give 0, 2 and 3, an
                    // empty line between.
                    if (b == '\r' || b == '\n')
                    {
                        lines.Add(fsscan.Position);
                        if (mnuViewCRandLF.Checked == true)
                        {
                            b = fsscan.ReadByte();
                        }
                        // Every 100 lines the caption text and scroll maximum are refreshed, so
                        // threadmon_Tick can show progress while the scan continues.
                        if (lines.Count % 100 == 0)
                        {
                            UpdateCap(windowsizeshadow);
                            vsmax = lines.Count;
                        }
                    }
                    if (b == '\f' && fsscan.Position > 1)
                    {
                        lines.Add(fsscan.Position - 1);
                        pages.Add(lines.Count);
                        NoPages++;
                    }
                    b = fsscan.ReadByte();
                }
                // The final count becomes the scroll maximum, and WarnText may raise the notice.
                vsmax=lines.Count;
                WarnText(lines.Count);
                UpdateCap(windowsizeshadow);
            }
            else
            {   //do bytes instead
                // Hex mode needs no index: the row count is the file length divided by 16, rounded
                // up, so a 33-byte file has 3 rows.
                long temp = fsscan.Length/16;
                if (fsscan.Length % 16 > 0)
                {
                    temp++;
                }
                vsmax = (int)(temp);
                // Hex view is degraded for unregistered copies at any size, so the notice is
                // offered at once.
                Message();
            }
			// finished is set after vsmax and the caption text, so the timer tick that sees it
			// applies the final values.
			finished=true;
            // The menu item belongs to the UI thread, so the change is queued onto it with
            // BeginInvoke.
            BeginInvoke(new MethodInvoker(delegate { mnuViewFind.Enabled = true; }));
		}
		
		void Message()
		{
			// Shows the unregistered notice at most once per run, and only for unregistered
			// copies.
			if (Warned==false && IsReg==false)
			{
                string message = "Please note that the unregistered version degrades display of text after the 1,000th line.\r\nNote also that hex display is degraded.\r\nThese degradations can be removed by registering the product.";
				DialogResult dr=MessageBox.Show(message, "Unregistered version ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
				Warned=true;
			}
		}

		void WarnText(int size)
		{	
			// Only files of more than 1,000 lines raise the notice, which is where MakeText starts
			// shortening.
			if (size>1000)
			{
				Message();
			}
		}

        //immediate, used once
		void ShowReg()
		{
			// Adds the unregistered suffix to the live caption, or cuts the caption at that suffix
			// once registered; frmMain_Load calls it when no file is given and SaveReg calls it
			// after a successful registration.
			if (IsReg==false)
			{
				this.Text+=" (Unregistered)";
			}
			else
			{
				int loc=this.Text.IndexOf(" (Unregistered)");
				if (loc > -1) 
				{
                    this.Text = this.Text.Substring(0, loc);
				}
			}
		}

        //to shadow string
        void ShowRegShadow()
        {
            // Same rule for thistextshadow, whose callers may be on the scan thread; the suffix
            // goes onto the text UpdateCap has just built.
            if (IsReg == false)
            {
                thistextshadow += " (Unregistered)";
            }
            else
            {
                int loc = this.Text.IndexOf(" (Unregistered)");
                if (loc > -1)
                {
                    thistextshadow = this.Text.Substring(0, loc);
                }
            }
        }

		void UpdateCap(int size)
		{	
			// Nothing is built until a file is set and the window holds at least one row.
			if (size>0 && filename!="")
			{
				if (mnuViewHex.Checked==false)
				{
                    // The text range is 1-based and its end is clipped to the lines found so far:
                    // lineno 0, a 20-row window and 12 lines give name: 1-12 of 12.
                    int startline = lineno + 1;
                    int endline = size + lineno;
					
					int total = lines.Count;
					if (endline > total) endline = total;
                    thistextshadow = filedetail.Name + ": "  + startline.ToString ("n0") + "-" + endline.ToString ("n0") + " of " + total.ToString ("n0");
                    ShowRegShadow();
                    // During a scan finished is false, so the caption is only prepared and
                    // threadmon_Tick shows it; after the scan it is set directly.
                    if (finished==true)
                    {
                        this.Text=thistextshadow;
                    }
				}
				else
				{   long startline=lineno*16;
                    long endline = (size + lineno) * 16 - 1;
                    long total = fsread.Length;
					endline=Math.Min(endline, total);
                    this.Text=filedetail.Name + ": " + startline.ToString("x8") + "-" + endline.ToString("x8") + " of " + total.ToString("x8");
                    ShowReg();
                    thistextshadow = this.Text;
				}
			}
		}

		/// <summary>
		/// Removes every CR and LF anywhere in the text, not only trailing ones.
		/// </summary>
		string StripCRLF(string line)
		{
			string res=line;
			res=res.Replace("\r", "");
			res=res.Replace("\n", "");
			return res;
		}

		
		string GetLine(int i)
		{
			// Reads line i from its start offset: for all but the last line, the bytes up to the
			// next offset minus one, which drops the line-ending byte; the last line runs to the
			// end of the file. ASCIIEncoding turns bytes above 127 into question marks. SaveThis
			// uses it, and the other readers repeat these steps inline.
			string res="";
			ASCIIEncoding ae=new ASCIIEncoding();
			if (i<lines.Count-1)
			{
				fsread.Seek((long) lines[i], System.IO.SeekOrigin.Begin);
				long count=((long)lines[i+1])-((long)lines[i]);
				byte[] bytes=new byte[count-1];
				fsread.Read(bytes, 0, ((int)count)-1);
				res=ae.GetString (bytes);
			}
			else
			{	//last line
				res="";
				fsread.Seek((long)lines[i], System.IO.SeekOrigin.Begin);
				long count=fsread.Length-((long)lines[i]);
				if (count>0) 
				{
					byte[] bytes=new byte[count];
					fsread.Read(bytes, 0, (Int32) count);
					res=ae.GetString (bytes);
				}
				else
				{
					res="";
				}
			}
			return res;
		}

        string MakeText(int line, string text)
        {
            string res = "";
            // For unregistered copies, rows whose index is divisible by 3 and above 1000 keep only
            // their first half plus " ... ": index 1002 with abcdefgh gives abcd ... , while index
            // 1001 is unchanged. The index is 0-based and counts 16-byte rows in hex mode.
            if (line % 3 == 0)
            {
                if (IsReg == false && line > 1000)
                {
                    int half = text.Length / 2;
                    res = text.Substring(0, half);
                    res += " ... ";
                }
                else
                {
                    res = text;
                }
            }
            else
            {
                res = text;
            }
            return res;
        }

        void ShowLinesText(bool showlines)
        {
            char ff = Convert.ToChar(12);
            ASCIIEncoding ae=new ASCIIEncoding();
			// A LargeChange of one window makes a click on the scroll track move by one screen.
			vs.LargeChange=WindowSize();
            int window = WindowSize();
			lst.BeginUpdate();
			lst.Items.Clear();
			UpdateCap(window);
            string temp="";
			// One window of rows from lineno; indexes past the end add no row, so a short file
			// leaves the list partly empty.
			for(int i=lineno;i<window+lineno;i++)
			{	 
				if (i<lines.Count-1)
				{
					fsread.Seek((long) lines[i], System.IO.SeekOrigin.Begin);
					long count=((long)lines[i+1])-((long)lines[i]);
					byte[] bytes;
					// A line longer than one byte loses its last byte, the line ending; a one-byte
					// line, such as the lone LF of an empty line, is read whole and cleared by
					// StripCRLF.
					if (count>1) 
					{
						bytes=new byte[count-1];
						fsread.Read(bytes, 0, ((int)count)-1);
					}	
					else
					{
						bytes=new byte[count];
						fsread.Read(bytes, 0, ((int)count));
					}
					if (count>Int32.MaxValue-1)
					{
						MessageBox.Show(count.ToString());
					}
					temp=ae.GetString (bytes);
					// The 1-based number and a tab are added before trimming and shortening, so
					// the half that MakeText keeps includes the number.
					if (showlines==true)
					{
						temp=(i+1).ToString ("n0") + "\t" + temp;
                    }
                    string tocheck = MakeText(i, StripCRLF(temp.TrimEnd()));
                    // A line starting with a form feed marks a page start: once the list holds two
                    // rows, the row above is replaced by a divider, and the form feed itself is
                    // dropped.
                    if (tocheck.StartsWith(ff.ToString()))
                    {
                        if (lst.Items.Count > 1)
                        {
                            lst.Items.RemoveAt(lst.Items.Count - 1);
                            lst.Items.Add("├────────────────────────────────────────────────────────────┤Page beak├────────────────────────────────────────────────────────────┤");
                        }
                        tocheck = tocheck.Substring(1, tocheck.Length - 1);
                    }
                    // Rows are cut to MaxLine characters.
                    lst.Items.Add(tocheck.Substring(0, Math.Min(MaxLine, tocheck.Length)));
				}
				else
				{
					// The last line has no next offset, so it is read to the end of the file.
					if (i==lines.Count-1)
					{
                        temp="";
                        fsread.Seek((long)lines[i], System.IO.SeekOrigin.Begin);
						long count=fsread.Length-((long)lines[i]);
						byte[] bytes;
						if (count>0) 
						{
							bytes=new byte[count];
							fsread.Read(bytes, 0, (int)count);
							temp=ae.GetString (bytes);
						}	
						else
						{
							temp="";
						}
						if (showlines==true)
						{
							temp=(i+1).ToString ("n0") + "\t" + temp;
						}
                        string tocheck = MakeText(i, StripCRLF(temp.TrimEnd()));
                        if (tocheck.StartsWith(ff.ToString()))
                        {
                            if (lst.Items.Count > 1)
                            {
                                lst.Items.RemoveAt(lst.Items.Count - 1);
                                lst.Items.Add("├────────────────────────────────────────────────────────────┤Page beak├────────────────────────────────────────────────────────────┤");
                            }
                            tocheck = tocheck.Substring(1, tocheck.Length - 1);
                        }
                        lst.Items.Add(tocheck.Substring(0, Math.Min(MaxLine, tocheck.Length)));
					}
				}
			}
			lst.EndUpdate();
			// From here on, lst_Resize redraws.
			loaded=true;
        }

        void ShowLinesHex()
        {
            // Rebuilds one window of 16-byte rows straight from fsread; no index is needed because
            // row i always starts at byte i*16.
            lst.BeginUpdate();
            lst.Items.Clear();
            int window = WindowSize();
            UpdateCap(window);
            for (int i = lineno; i < window + lineno; i++)
            {
                byte[] bytes = new byte[16];
                // A seek beyond the end leaves Position past Length, and that row is skipped.
                fsread.Seek((long)i * 16, System.IO.SeekOrigin.Begin);
                if (fsread.Position <= fsread.Length)
                {
                    // Unregistered copies read only 8 bytes, so the second half of each row stays
                    // zero and shows as 00 and dots; a last row that runs past the end of the file
                    // is zero-filled the same way.
                    if (IsReg)
                    {
                        fsread.Read(bytes, 0, 16);
                    }
                    else
                    {
                        fsread.Read(bytes, 0, 8);
                    }
                    // Row layout: an eight-digit hex address, three spaces, 16 two-digit bytes
                    // with an extra space after the eighth, three spaces, then the same bytes as
                    // characters; a row at 0x10 starting with bytes 41 42 reads 00000010   41 42
                    // ... with AB in the character column.
                    long address = (Convert.ToInt64(i) * 16);
                    string line = address.ToString("x8") + "   ";
                    for (int j = 0; j < 16; j++)
                    {
                        line += bytes[j].ToString("x2") + " ";
                        if (j == 7) line += " ";
                    }
                    line += "   ";
                    for (int j = 0; j < 16; j++)
                    {
                        // Bytes 32 to 127 print as themselves and all others as dots.
                        if (bytes[j] < 32 || bytes[j] > 127) //non-standard ASCII chars
                        {
                            line += ".";
                        }
                        else
                        {
                            char mine = Convert.ToChar(bytes[j]);
                            line += mine.ToString();
                        }
                        if (j == 7) line += " ";
                    }
                    // MakeText may also halve the row for unregistered copies.
                    lst.Items.Add(MakeText(i, line));
                }
            }
            lst.EndUpdate();
            loaded = true;
        }

        void ShowLines(bool showlines)
        {
            if (mnuViewHex.Checked == false)
            {
                ShowLinesText(showlines);
            }
            else
            {
                ShowLinesHex();
            }
        }

		void ShowFile()
		{
			// Starts indexing the current file: the state the scan thread reads and writes is
			// reset before Start, the window size is cached so the thread need not measure the
			// list box, and the two timers then poll the thread.
			filedetail=new FileInfo(filename);
			exec=new Thread (new ThreadStart (ScanFile));
			exec.IsBackground=true;
			lineno=0;
			lines=new ArrayList();
            pages=new ArrayList();
			threadmon.Enabled=true;
			windowsizeshadow=WindowSize();
			exec.Start();
			tmr.Enabled=true;
		}

		void frmMain_Resize(object sender, System.EventArgs e)
		{
			// Keeps the scroll bar as tall as the list beside it.
			vs.Height=lst.Height;
		}

		void lst_Resize(object sender, System.EventArgs e)
		{	
			if (loaded==true) ShowLines(mnuViewNumbers.Checked);
		}

		void vs_ValueChanged(object sender, System.EventArgs e)
		{
			// The scroll value decides the top row; the scrolling helpers only set vs.Value and
			// let this handler redraw.
			lineno=vs.Value;
			ShowLines(mnuViewNumbers.Checked);
			// In text mode the value is pulled back so the last screen is full: with 100 lines and
			// a 20-row window, 95 becomes 80, which raises this handler again and redraws once
			// more.
			if (mnuViewHex.Checked==false && vs.Value>lines.Count-WindowSize())
			{
				vs.Value=Math.Max(lines.Count - WindowSize(),0);
			}
		}

		void tmr_Tick(object sender, System.EventArgs e)
		{	
			// Polls the scan until the first screen can be drawn: once lines holds more than a
			// window or the scan is finished, fsread is opened, the rows are drawn and the timer
			// stops.
			if (isreload==true)
			{
				if (mnuViewHex.Checked==false)
				{	 
                    if (finished==true)
                    {   //scanned: the last line, unless a line below starts after the position
                        lineno = lines.Count - 1;
                        isreload = false;
                    }
                    for (int i = 0; i < lines.Count; i++)
                    {
                        long temp = (long)lines[i];
                        if ((int)temp > templineno * 16)
                        {
                            lineno = i;
                            isreload = false;
                            break;
                        }
                    }
                }
                else
				{
					lineno=templineno;
					isreload=false;
				}
				// The saved place is shown once lines reaches a window beyond templineno or the
				// scan has finished.
				if (isreload==false &&(lines.Count >templineno + WindowSize() ||finished==true))
				{
					// Until threadmon_Tick has raised vs.Maximum past the target, isreload stays
					// set and the next tick tries again.
					if (lineno < vs.Maximum)
					{
						fsread=new FileStream(filename,FileMode.Open, FileAccess.Read, FileShare.Read);
						ShowLines(mnuViewNumbers.Checked);
						tmr.Enabled=false;
						// Setting the value raises vs_ValueChanged, which moves the view to
						// lineno.
						vs.Value=lineno;
					}
					else
					{
						isreload=true;
                    }
                }
			}
			else
			{
				if (lines.Count > WindowSize() ||finished==true)
				{
					fsread=new FileStream(filename,FileMode.Open, FileAccess.Read, FileShare.Read);
					ShowLines(mnuViewNumbers.Checked);
					tmr.Enabled=false;
				}
			}
		}

		void mnuFileStop_Click(object sender, System.EventArgs e)
		{
			// Aborting ends ScanFile where it is: lines keeps what was found so far and finished
			// stays false.
			if (exec!=null) exec.Abort();
		}

		void mnuViewNumbers_Click(object sender, System.EventArgs e)
		{
			mnuViewNumbers.Checked=!mnuViewNumbers.Checked;
			// The new setting is drawn only once the first screen could be drawn, by the same test
			// that tmr_Tick uses.
			if (lines.Count > WindowSize() ||finished==true)
				{
					ShowLines(mnuViewNumbers.Checked);
				}
		}

		void frmMain_Load(object sender, System.EventArgs e)
		{
            pict.AllowDrop = true;
			// Called again now that the handle exists, so the saved size is applied as well.
			LoadSettings();
            // With pict as its parent, the notice label sits over the picture.
            lblUnsup.Parent=pict;
            // Coordinates from /x= and /y= override the saved position only when both are nonzero.
            if (initialx!=0 && initialy!=0)
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Top = initialy;
                this.Left = initialx;
            }
			// An empty index lets handlers such as mnuViewNumbers_Click run before any file is
			// opened.
			lines=new ArrayList();
			// The wheel is hooked up in code here; lst_MouseWheel turns each event into a page or
			// line step.
			lst.MouseWheel +=new MouseEventHandler(lst_MouseWheel);
			if (filename!="") 
			{
                ShowTextOrImage();
			}
			else
			{
				// Even without a file, the caption gets the registration suffix.
				ShowReg();
			}
		}

		void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			// SaveSettings may first show the registration dialog.
			SaveSettings();
			this.Closing -= new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);	//saved: closing asks no second time
			Application.Exit();
		}

		void mnuViewCRandLF_Click(object sender, System.EventArgs e)
		{
			// The two line-ending modes exclude each other: a click on either item swaps both
			// checks, even on the item already checked. The next scan reads the choice; the file
			// on screen is not rescanned.
			if (mnuViewCRandLF.Checked==true) 
			{
				mnuViewCRandLF.Checked=false;
				mnuViewCrorLF.Checked=true;
			}
			else
			{
				mnuViewCRandLF.Checked=true;
				mnuViewCrorLF.Checked=false;
			}
		}

		void mnuViewCrorLF_Click(object sender, System.EventArgs e)
		{
			if (mnuViewCRandLF.Checked==true) 
			{
				mnuViewCRandLF.Checked=false;
				mnuViewCrorLF.Checked=true;
			}
			else
			{
				mnuViewCRandLF.Checked=true;
				mnuViewCrorLF.Checked=false;
			}
		}

		int WindowSize()
		{
			// Rows that fit fully: the list height less a horizontal scroll bar, divided by the
			// row height, minus one, and at least 1. A 199-pixel list with a 17-pixel bar and
			// 15-pixel rows gives 182/15 = 12, then 11.
			int temp=((lst.Height - System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight)/(lst.ItemHeight));
			temp--;
			temp=Math.Max(temp, 1);
			// Cached for the scan thread.
			windowsizeshadow=temp;
			return (temp);
		}
		


		void mnuSave_Click(object sender, System.EventArgs e)
		{
			// The dialog opens with the visible range and the scroll maximum; after OK, Save uses
			// First and Last as they stand.
			frmRegion myform=new frmRegion(lineno+1, lineno+WindowSize(), vs.Maximum);
			myform.Main=this;
			DialogResult dr=myform.ShowDialog();
			if (dr==DialogResult.OK)
			{
				Save();
			}
		}
		
		public void UseFirstLast(int firstline, int lastline)
		{
			First=firstline;
			Last=lastline;
		}

		void Save()
		{
			dlgSave.Filter="All files (*.*)|*.*";
			dlgSave.FilterIndex=1;
            dlgSave.InitialDirectory=System.Windows.Forms.Application.StartupPath;
            dlgSave.Title="Save segment as ...";
            FileInfo fi = new FileInfo (this.filename);
            string dir = fi.DirectoryName + @"\";
            string main = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
            string range = " lines " + First.ToString() + "-" + Last.ToString();
            string suggestion = dir + main + range + ".txt";
            dlgSave.FileName = suggestion;
            DialogResult dr = dlgSave.ShowDialog();
			if (dr==DialogResult.OK)
			{
				SaveThis(dlgSave.FileName);
			}
		}

		void SaveThis(string name)
		{
			string temp="";
			StreamWriter sw;
			sw=new StreamWriter (name);
			// First and Last are 1-based and inclusive; each line is read with GetLine and written
			// with the same numbering and shortening as the screen.
			for (int i=First-1;i<=Last-1;i++)
			{
				temp=StripCRLF(GetLine(i));
				if (mnuViewNumbers.Checked==true)
				{
					temp=(i+1).ToString ("n0") + "\t" + temp;
				}
				sw.WriteLine(MakeText(i, temp));
            }
			sw.Close();
		}

		void mnuViewGoto_Click(object sender, System.EventArgs e)
		{
			// Goto uses the dialog's other form, which is told whether the view is hex.
			frmRegion myform=new frmRegion(lineno+1, vs.Maximum, mnuViewHex.Checked);
			myform.Main=this;
			DialogResult dr=myform.ShowDialog();
			if (dr==DialogResult.OK)
			{
				Goto();
			}
		}

		void Goto()
		{
			// In text mode First is a 1-based line; in hex mode it is a byte address and the view
			// moves to its 16-byte row, so 100 lands on row 6. Setting vs.Value redraws through
			// vs_ValueChanged.
			if (mnuViewHex.Checked==false)
			{
				lineno=First - 1;
				vs.Value=First -1;
			}
			else
			{
				lineno=First/16;
				vs.Value=First/16;
			}
		}

		void ForwardOne()
		{
			if (mnuViewHex.Checked==false)
			{
				// Text mode stops at the last indexed line, hex mode one below the scroll maximum.
				if (vs.Value < lines.Count - 1)
				{
					vs.Value=vs.Value+1;
				}
			}
			else
			{
				if (vs.Value<vs.Maximum-1)
				{
					vs.Value=vs.Value+1;
				}
			}
		}

        void ForwardN(int delta)
        {
            if (mnuViewHex.Checked==false)
            {
                // Moves only when the whole step fits: at value 95 with 100 lines, a step of 6
                // does nothing.
                if (vs.Value<lines.Count-delta)
                {
                    vs.Value=vs.Value + delta;
                }
            }
            else
            {
                if (vs.Value<vs.Maximum-delta)
                {
                    vs.Value=vs.Value+delta;
                }
            }
        }

        void BackOne()
		{
			if (vs.Value>0) 
			{
				vs.Value=vs.Value-1;
			}
		}

        void BackN(int delta)
        {
            // Moves back only when the whole step fits, so at value 2 a step of 3 does nothing.
            if (vs.Value>delta-1)
            {
                vs.Value=vs.Value - delta;
            }
        }

        void ForwardPage()
		{	
			// One page is one window of rows, measured now.
			int temp=WindowSize();
			if (mnuViewHex.Checked==false)
			{
				if (vs.Value < lines.Count - temp)
				{
					vs.Value=vs.Value + temp;
				}
			}
			else
			{
				if (vs.Value<vs.Maximum-temp)
				{
					vs.Value=vs.Value+temp;
				}
			}
		}

		void BackPage()
		{
			int temp=WindowSize();
			// Unlike BackN, a short jump back ends at the top.
			if (vs.Value>temp-1) 
			{
				vs.Value=vs.Value-temp;
			}
			else
			{
				vs.Value=0;
			}
		}

		void ForwardEnd()
		{
			if (mnuViewHex.Checked==false)
			{
				// In text mode the end is the smaller of the line count and the scroll maximum,
				// because the maximum catches up with the scan only on threadmon ticks: with a
				// maximum of 500 and 800 lines found, the view moves to 500 less one window.
				if (lines.Count > vs.Maximum)
				{
					vs.Value=Math.Max(vs.Maximum - WindowSize(), 0);
				}
				else
				{
					vs.Value=Math.Max(lines.Count - WindowSize(), 0);
				}
			}
			else
			{
				vs.Value=Math.Max(vs.Maximum - WindowSize(), 0);
			}
		}

		void lst_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Keys are matched by name; Next and Prior share their Keys values with PageDown and
			// PageUp.
			switch (e.KeyCode.ToString ())
			{
				case "Up":
					BackOne();
					break;
				case "Down":
					ForwardOne();
					break;
				case "Next":
					ForwardPage();
					break;
				case "Prior":
					BackPage();
					break;
				case "PageUp":
					BackPage();
					break;
				case "Home":
					vs.Value=0;
					break;
				case "End":
					ForwardEnd();
					break;
				default:
					break;
			}

		}

		void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			FileVersionInfo fi=FileVersionInfo.GetVersionInfo (Application.ExecutablePath);
			// The major part prints without padding, minor and build with two digits, so 5 shows
			// as 05.
			string major=fi.ProductMajorPart.ToString ("##");
			string minor=fi.ProductMinorPart.ToString ("00");
			string build=fi.ProductBuildPart.ToString ("00");
			string versionstring=major + "." + minor + "." + build;
            string msg = "File viewer v" + versionstring + "\r\n";
            if (oem!="")
            {
                msg = msg + oem + "\r\n";
            }
            msg = msg + "(c) Fabrikam Tools Ltd., 2006-9";
			MessageBox.Show (msg, "About ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		void lst_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            // A setting of -1 means the system scrolls a full screen per notch; otherwise the view
            // moves that many lines. Each event moves once whatever the size of Delta, and a
            // positive Delta scrolls up.
            if (SystemInformation.MouseWheelScrollLines==-1)
            {
                //full page scroll
				if (e.Delta>0)
				{
					BackPage();
				}
				else
				{
					ForwardPage();
				}
            }
            else
            {
                //scroll x lines
                if (e.Delta>0)
				{
					BackN(SystemInformation.MouseWheelScrollLines);
				}
				else
				{
					ForwardN(SystemInformation.MouseWheelScrollLines);
				}
            }
		}

        void mnuViewFind_Click(object sender, System.EventArgs e)
		{
            if (filename != "")
            {
                // One search window at a time: the menu item stays disabled until FindClosing
                // enables it again.
                SearchDlg = new frmFind();
                SearchDlg.Main = this;
                mnuViewFind.Enabled = false;
                SearchDlg.Show();
            }
		}

		public void FindClosing()
		{
			mnuViewFind.Enabled=true;
		}

		public int NoLines()
		{
			// Counts the lines indexed so far, which grows while a scan is running.
			return (lines.Count);
        }

        public string Filename
        {
            get
            {
                // The bare file name, or an empty string when no file is open.
                string res = "";
                if (filename != "")
                {
                    res = filedetail.Name;
                }
                return (res);
            }

        }

		void Test(string line, string text, bool matchcase, int i, Regex reg)
		{
			string message="";
			// The pattern is tried on the trimmed line; a match is listed as its 1-based number, a
			// tab and the line with CR and LF removed.
			Match m=reg.Match(line.Trim());
			if (m.Success)
			{
				message=(i+1).ToString ("n0") + "\t" + line;
				SearchDlg.AddLine(StripCRLF(message));
			}
		}

		public void FindFromStart(string text, bool matchcase)
		{
			Regex reg;
			// The search text is a regular expression, so characters such as . or ( keep their
			// pattern meaning, and an invalid pattern throws when the Regex is built.
			if (matchcase==true) reg=new Regex(text);
			else reg=new Regex(text, RegexOptions.IgnoreCase);
			ASCIIEncoding ae=new ASCIIEncoding();
			string line="";
			// Lines are read as in GetLine, and an empty last line is not tested; progress reports
			// the index of the line just tested.
			for (int i=0;i<lines.Count;i++)
			{
				if (i<lines.Count-1)
				{
					fsread.Seek((long) lines[i], System.IO.SeekOrigin.Begin);
					long count=((long)lines[i+1])-((long)lines[i]);
					byte[] bytes=new byte[count-1];
					fsread.Read(bytes, 0, ((int)count)-1);
					line=ae.GetString (bytes);
					Test(line, text, matchcase, i, reg); 
				}
				else if (i==lines.Count-1)
				{	//last line
					line="";
					fsread.Seek((long)lines[i], System.IO.SeekOrigin.Begin);
					long count=fsread.Length-((long)lines[i]);
					if (count>0) 
					{
						byte[] bytes=new byte[count];
						fsread.Read(bytes, 0, (Int32) count);
						line=ae.GetString (bytes);
						Test(line, text, matchcase, i, reg); 
					}
				}
				SearchDlg.SetProgress(i);
            }
			SearchDlg.SetProgress(lines.Count);
		}

		public void FindFromEnd(string text, bool matchcase)
		{
			Regex reg;
			if (matchcase==true) reg=new Regex(text);
			else reg=new Regex(text, RegexOptions.IgnoreCase);
			ASCIIEncoding ae=new ASCIIEncoding();
			string line="";
			
			// The same search run from the last line upward; progress counts the lines done from
			// the end.
			for (int i=lines.Count-1;i>=0;i--)
			{
				if (i<lines.Count-1)
				{
					fsread.Seek((long) lines[i], System.IO.SeekOrigin.Begin);
					long count=((long)lines[i+1])-((long)lines[i]);
					byte[] bytes=new byte[count-1];
					fsread.Read(bytes, 0, ((int)count)-1);
					line=ae.GetString (bytes);
					Test(line, text, matchcase, i, reg); 
				}
				else if (i==lines.Count-1)
				{	//last line
					line="";
					fsread.Seek((long)lines[i], System.IO.SeekOrigin.Begin);
					long count=fsread.Length-((long)lines[i]);
					if (count>0) 
					{
						byte[] bytes=new byte[count];
						fsread.Read(bytes, 0, (Int32) count);
						line=ae.GetString (bytes);
						Test(line, text, matchcase, i, reg); 
					}
				}
				SearchDlg.SetProgress(lines.Count-i);
            }
			SearchDlg.SetProgress(lines.Count);
		}

		public void Centre(int no)
		{
			int window=WindowSize();
			int half=window/2;
			if (no>half) vs.Value=no-half;
			else vs.Value=0;
			string temp=(string)lst.Items[no-(lineno+1)];
			if (!temp.StartsWith(">>"))
			{
				lst.Items[no-(lineno+1)]=">>" + temp;
			}
        }

		void SwapMenu()
		{
			// Flips hex mode; search is offered only in text mode, and the reopen item names the
			// mode it would switch to.
			mnuViewHex.Checked=!mnuViewHex.Checked;
			mnuViewFind.Enabled=!mnuViewHex.Checked;
            if (mnuViewHex.Checked == false)
            {
                mnuFileReopen.Text = "&Reopen as hex";
            }
            else
            {
                mnuFileReopen.Text = "&Reopen as text";
            }
        }

        void mnuViewHex_Click(object sender, System.EventArgs e)
		{
			// Changes only the mode used by the next open; the file on screen is not rescanned.
			SwapMenu();
		}

		void mnuFileReopen_Click(object sender, System.EventArgs e)
		{	
			if (filename!="")
			{
				// The top position is kept in 16-byte rows so either mode can restore it: a top
				// line at offset 1000 is saved as row 62, and a hex top row is saved unchanged.
				if (mnuViewHex.Checked==false)
				{
                    long temp=(long) lines[lineno];
					templineno=(int)(temp/16);
				}
				else
				{
					templineno=lineno;
				}
				vs.Value=0;	//while the streams are closed; tmr_Tick sets the place found again
				isreload=true;
                // The mode flips only after the position has been read in the old mode.
                SwapMenu();
				if (exec!=null)
				{	//the scan still running stops before its streams close
					exec.Abort();
					exec.Join();
				}
                if (fsscan!=null) 
				{
					fsscan.Close();
					fsread.Close();
				}
				// tmr_Tick sees isreload and puts the view back at the saved place.
				ShowFile ();
			}
		}

		void mnuFileProps_Click(object sender, System.EventArgs e)
		{
			string text="";
			if (filename!="")
			{
				string name="Name: " + filedetail.Name;
				string path="Location: " + filedetail.DirectoryName;
				string length="Size (bytes): " + filedetail.Length.ToString("n0");
				string lengthtext="Text lines: " + lines.Count.ToString ("n0");
				// Hex rows are the length divided by 16, rounded up; text lines are the ones the
				// scan has indexed so far.
				long lenhex=filedetail.Length/16;
				if (fsscan.Length % 16 > 0)
				{
					lenhex++;
				}
				string lengthhex="Hex lines: " + lenhex.ToString ("n0");
                text = name + "\r\n" + path + "\r\n" + length + "\r\n" + lengthtext + "\r\n" + lengthhex;
			}
			else
			{
				text="No file open";
			}
			MessageBox.Show(text, "File properties", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}


		void LoadSettings()
		{
			// CreateSubKey opens the settings key, creating it on first run, so SaveSettings can
			// later open it for writing.
			RegistryKey hk=Registry.CurrentUser;
			RegistryKey hktest=hk.CreateSubKey (@"Software\Viewer\Settings");
			string x=(string) hktest.GetValue("X", "");
			string y=(string) hktest.GetValue("Y", "");
			string w=(string) hktest.GetValue("W", "");
			string h=(string) hktest.GetValue("H", "");
			// The saved position is applied when X is stored, with Y read alongside it; stored
			// text that is not a number makes Convert.ToInt32 throw.
			if (x!="") 
			{
				this.StartPosition=FormStartPosition.Manual;
				this.Top=Convert.ToInt32(y);
				this.Left=Convert.ToInt32 (x);
			}
			if (h!="" && IsHandleCreated)	//in frmMain_Load only: under Mono the anchored controls lose a size set before the window exists
			{
				this.Width=Convert.ToInt32(w);
				this.Height=Convert.ToInt32(h);
			}
			string tempbold=(string)hktest.GetValue("FontBold", "400"); 
			string tempitalic=(string)hktest.GetValue("FontItalic", "0");
			string tempname=(string)hktest.GetValue("FontName", "");
			string tempsize=(string)hktest.GetValue("FontSize", "-12");
			string tempun=(string)hktest.GetValue("FontUnderline", "0");
			// Fonts are stored as LOGFONT fields and rebuilt as pixel fonts: a height of -12 with
			// weight 700 gives a 12-pixel bold font, and weights below 700 are regular. Nothing is
			// applied unless a face name is stored.
			if (tempname!="")
			{
				LOGFONT lf=new LOGFONT();
				lf.lfWeight=Convert.ToInt32(tempbold);
				lf.lfItalic=Convert.ToByte(tempitalic);
				lf.lfFaceName=tempname;
				lf.lfHeight=Convert.ToInt32(tempsize);
				lf.lfUnderline=Convert.ToByte(tempun);
				Font fonttemp=new Font(lf.lfFaceName, Math.Abs(lf.lfHeight), (lf.lfWeight>=700?FontStyle.Bold:0)|(lf.lfItalic!=0?FontStyle.Italic:0)|(lf.lfUnderline!=0?FontStyle.Underline:0), GraphicsUnit.Pixel);
				lst.Font=fonttemp;
            }
            tempbold = (string)hktest.GetValue("PrnFontBold", "400");
            tempitalic = (string)hktest.GetValue("PrnFontItalic", "0");
            tempname = (string)hktest.GetValue("PrnFontName", "");
            tempsize = (string)hktest.GetValue("PrnFontSize", "-11");
            tempun = (string)hktest.GetValue("PrnFontUnderline", "0");
            // The printing font for rtf follows the same rule under the Prn names.
            if (tempname != "")
            {
                LOGFONT lf = new LOGFONT();
                lf.lfWeight = Convert.ToInt32(tempbold);
                lf.lfItalic = Convert.ToByte(tempitalic);
                lf.lfFaceName = tempname;
                lf.lfHeight = Convert.ToInt32(tempsize);
                lf.lfUnderline = Convert.ToByte(tempun);
                Font fonttemp = new Font(lf.lfFaceName, Math.Abs(lf.lfHeight), (lf.lfWeight >= 700 ? FontStyle.Bold : 0) | (lf.lfItalic != 0 ? FontStyle.Italic : 0) | (lf.lfUnderline != 0 ? FontStyle.Underline : 0), GraphicsUnit.Pixel);
                rtf.Font = fonttemp;
            }

            string tempa=(string)hktest.GetValue("ColourA", "");
			string tempr=(string)hktest.GetValue("ColourR", "");
			string tempg=(string)hktest.GetValue("ColourG", "");
			string tempb=(string)hktest.GetValue("ColourB", "");
			// The list's text colour is restored only when its alpha value is stored.
			if (tempa!="") 
			{
				lst.ForeColor=Color.FromArgb(Convert.ToInt32(tempa), Convert.ToInt32(tempr), Convert.ToInt32(tempg), Convert.ToInt32(tempb));
			}
            OrderNo = (string)hktest.GetValue("OrderNo", "");
            Key = (string)hktest.GetValue("Key", "");
            // A non-empty oem value registers without a key check; otherwise the stored key must
            // equal MakeKey of the stored order number.
            if (oem != "")
            {
                OrderNo = oem;
                Key = oem;
                IsReg = true;
            }
            else
            {
                if (MakeKey(OrderNo) == Key) IsReg = true;
            }
        }

		void SaveSettings()
		{
            // Each save by an unregistered copy opens the registration dialog first, so exiting or
            // closing shows it.
            if (IsReg==false) Register();
			RegistryKey hk=Registry.CurrentUser;
			// LoadSettings created this key, and opening it writable lets every value be replaced.
			RegistryKey hktest=hk.OpenSubKey (@"Software\Viewer\Settings", true);
            hktest.SetValue ("X", this.Left.ToString());
			hktest.SetValue ("Y", this.Top.ToString());
			hktest.SetValue ("W", this.Width.ToString());
			hktest.SetValue ("H", this.Height.ToString());
			// One LOGFONT is filled twice, first from the list font and then from the printing
			// font, each just before its values are written.
			LOGFONT lf=new LOGFONT ();
			lst.Font.ToLogFont (lf); 
			hktest.SetValue ("FontBold", lf.lfWeight.ToString());
			hktest.SetValue ("FontItalic", lf.lfItalic.ToString());
			hktest.SetValue ("FontName", lf.lfFaceName.ToString());
			hktest.SetValue ("FontSize", lf.lfHeight.ToString());
			hktest.SetValue ("FontUnderline", lf.lfUnderline.ToString());
            rtf.Font.ToLogFont(lf);
            hktest.SetValue("PrnFontBold", lf.lfWeight.ToString());
            hktest.SetValue("PrnFontItalic", lf.lfItalic.ToString());
            hktest.SetValue("PrnFontName", lf.lfFaceName.ToString());
            hktest.SetValue("PrnFontSize", lf.lfHeight.ToString());
            hktest.SetValue("PrnFontUnderline", lf.lfUnderline.ToString());
            hktest.SetValue("ColourA", lst.ForeColor.A.ToString());
			hktest.SetValue ("ColourR", lst.ForeColor.R.ToString());
			hktest.SetValue ("ColourG", lst.ForeColor.G.ToString());
			hktest.SetValue ("ColourB", lst.ForeColor.B.ToString());
            hktest.SetValue("OrderNo", OrderNo.ToString());
            hktest.SetValue("Key", Key.ToString());
        }

		void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Settings are saved here for any close except the Exit menu, which unhooks this
			// handler after saving.
			SaveSettings();
		}

		void mnuViewFont_Click(object sender, System.EventArgs e)
		{
			// The chosen font applies at once and is stored by SaveSettings.
			fnt.Font=lst.Font;
			DialogResult dr=fnt.ShowDialog();
			if (dr==DialogResult.OK) 
			{
				lst.Font=fnt.Font;
			}
		}

		void mnuViewColour_Click(object sender, System.EventArgs e)
		{
			clr.Color=lst.ForeColor;
			DialogResult dr=clr.ShowDialog();
			if (dr==DialogResult.OK) 
			{
				lst.ForeColor=clr.Color;
			}
		}

		void lst_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only file drops are accepted.
			if (e.Data.GetDataPresent (DataFormats.FileDrop,false)==true) 
			{ 
                e.Effect=DragDropEffects.All;
            }
		}

		void lst_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// The first dropped file replaces the current one; each further file opens in its own
			// process, cascaded by its position.
			string[] files=(string[]) e.Data.GetData (DataFormats.FileDrop);
			filename=files[0];
            ShowTextOrImage();
			
            if (files.Length>1)
			{	//there is more than one file
				for (int i=1; i<files.Length; i++)
				{
					RunFile (files[i], i);
                }
			}
		}

		public ListBox List
		{
			get 
			{
				return(lst);
			}
        }

        void RunFile(string name, int i)
        {
		    // Each extra window is offset by i cascade steps, each one caption height plus three
		    // border heights; with a 23-pixel caption and 1-pixel borders, file 2 opens 52 pixels
		    // right and down.
		    int x=this.Left + (i * (SystemInformation.CaptionHeight + SystemInformation.BorderSize.Height * 3));
			int y=this.Top + (i * (SystemInformation.CaptionHeight + SystemInformation.BorderSize.Height * 3));
			Process proc=new Process();
			proc.StartInfo.UseShellExecute=true;
			proc.EnableRaisingEvents=false;
			proc.StartInfo.FileName=Application.ExecutablePath;
			// The path is quoted so spaces survive, and the new process's constructor reads /x=
			// and /y=.
			string args="\"" + name + "\" /x=" + x.ToString() + " /y=" + y.ToString();
			proc.StartInfo.Arguments=args;
			proc.Start();
        }

        void mnuHelpAlpha_Click(object sender, System.EventArgs e)
        {
            string homepage = "http://www.fabrikam.example";
            Process proc = new Process();
            proc.StartInfo.UseShellExecute = false;
            proc.EnableRaisingEvents = false;
            // The page address is handed to the xdg-open tool as its argument.
            proc.StartInfo.FileName = "xdg-open";
            proc.StartInfo.Arguments = homepage;
            proc.Start();
        }

        public void Order()
        {
            string link = "http://www.fabrikam.example/order.asp";
            Process proc = new Process();
            proc.StartInfo.UseShellExecute = false;
            proc.EnableRaisingEvents = false;
            proc.StartInfo.FileName = "xdg-open";
            proc.StartInfo.Arguments = link;
            proc.Start();
        }

        public void SaveReg(string orderno, string key)
        {
            // On success, SaveSettings writes OrderNo and Key as the fields hold them at that
            // moment; Register copies the dialog's values into those fields after the dialog
            // closes.
            if (MakeKey(orderno)==key)
            {
				IsReg=true;
				ShowReg();
                SaveSettings();
                MessageBox.Show("Registration successful", "Registration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("The registration key entered is not valid", "Registration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        
        void Register()
        {
            // Shows the registration dialog filled with the stored values, and copies its values
            // back however it was closed.
            frmRegister myform = new frmRegister();
			myform.Main=this;
            myform.OrderNo = OrderNo;
            myform.Key = Key;
            myform.ShowDialog();
            OrderNo = myform.OrderNo;
            Key = myform.Key;
        }

		void mnuHelpRegister_Click(object sender, System.EventArgs e)
		{
			Register();
        }

        string MakeKey(string orderno)
        {
            string result = "";
            // Only a 14-digit numeric order number gives a key. Each of the last five digit pairs,
            // from position 4 on, is reduced modulo 26 and shifted to a capital letter, so 27
            // becomes B, and the letters are ordered fifth, first, fourth, second, third.
            if (orderno.Length == 14 & IsNumeric(orderno))
            {
                int one = Convert.ToChar(Convert.ToInt32(orderno.Substring(4, 2)) % 26) + 65;
                int two = Convert.ToChar(Convert.ToInt32(orderno.Substring(6, 2)) % 26) + 65;
                int three = Convert.ToChar(Convert.ToInt32(orderno.Substring(8, 2)) % 26) + 65;
                int four = Convert.ToChar(Convert.ToInt32(orderno.Substring(10, 2)) % 26) + 65;
                int five = Convert.ToChar(Convert.ToInt32(orderno.Substring(12, 2)) % 26) + 65;
                char[] array;
                array = new char[5] { (char)five, (char)one, (char)four, (char)two, (char)three };
				result = array[0].ToString() + array[1].ToString() + array[2].ToString() + array[3].ToString() + array[4].ToString();
            }
            else
            {	//invalid order no
				return "not";
            }
            return (result);
        }

        bool IsNumeric(string tocheck)
        {
            bool result = true;
            for (int i = 0; i < tocheck.Length; i++)
            {
                // Only ASCII digits count, and an empty string passes.
                if (tocheck[i] < '0' | tocheck[i] > '9')
                {
                    result = false;
                    break;
                }
            }
            return (result);
        }

        void mnuFileSaveSearch_Click(object sender, System.EventArgs e)
        {
            // Works only after a search window has been opened in this run; the file name
            // suggested is the file's name plus " search results.txt", and the results are written
            // exactly as GetResults returns them.
            if (SearchDlg != null)
            {
                dlgSave.Filter = "All files (*.*)|*.*";
                dlgSave.FilterIndex = 1;
                dlgSave.InitialDirectory = System.Windows.Forms.Application.StartupPath;
                dlgSave.Title = "Save search results as ...";
                FileInfo fi = new FileInfo(this.filename);
                string dir = fi.DirectoryName + @"\";
                string main = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
                string range = " search results";
                string suggestion = dir + main + range + ".txt";
                dlgSave.FileName = suggestion;
                DialogResult dr = dlgSave.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    string text = SearchDlg.GetResults();
                    StreamWriter sw;
                    sw = new StreamWriter(dlgSave.FileName);
                    sw.Write(text);
                    sw.Close();
                }
            }
        }

		void threadmon_Tick(object sender, System.EventArgs e)
		{
			// Runs on the UI thread every 500 ms after ShowFile enables it, applying the values
			// the scan thread leaves in vsmax and thistextshadow, and turns itself off on the tick
			// that sees the scan finished.
			vs.Maximum=vsmax;
            this.Text = thistextshadow;
			if (finished==true)
			{
				threadmon.Enabled=false;
			}
        }

        void mnuPrintFont_Click(object sender, System.EventArgs e)
        {
            // The printing font lives on the hidden rtf control, apart from the screen font.
            fnt.Font = rtf.Font;
            DialogResult dr = fnt.ShowDialog();
            if (dr == DialogResult.OK)
            {
                rtf.Font = fnt.Font;
            }
        }

        void LoadSomeToRtf(int first, int last)
        {
            // Page numbers are 1-based and inclusive; a reversed range is swapped and its ends are
            // clamped to 1 and NoPages.
            if (first > last)
            {	//swap the values
                int temp = first;
                first = last;
                last = temp;
            }
            int printfirst = Math.Max(first, 1);
            int printlast=Math.Min(last, NoPages);
            int previous = 0;
            if (printfirst == 1)
            {
                previous = 0;
            }
            else
            {
                previous = (int)pages[printfirst - 1];
                previous--;
            }
            int next=0;
            if (printlast == NoPages)
            {
                next = lines.Count + 1;
            }
            else
            {
                next = (int)pages[printlast];
            }	
			string tempout="";
			ASCIIEncoding ae=new ASCIIEncoding();
            char ff = Convert.ToChar(12);
			for (int i=previous;i<next-1;i++)
			{
				if (i<lines.Count-1)
				{
					fsread.Seek((long) lines[i], System.IO.SeekOrigin.Begin);
					long count=((long)lines[i+1])-((long)lines[i]);
					byte[] bytes;
					if (count>1) 
					{
						bytes=new byte[count-1];
						fsread.Read(bytes, 0, ((int)count)-1);
					}	
					else
					{
						bytes=new byte[count];
						fsread.Read(bytes, 0, ((int)count));
					}
					tempout=ae.GetString (bytes);
					string line=MakeText(i, StripCRLF(tempout.TrimEnd()));
                    // Only the first line of the range has its form feeds removed in this branch;
                    // later lines keep theirs.
                    if (i==previous)
                    {
                        line=StripFF(line, ff.ToString());
                    }
                    rtf.Text+=line + "\r\n";
				}
				else
				{
					if (i==lines.Count-1)
					{
						tempout="";
						fsread.Seek((long)lines[i], System.IO.SeekOrigin.Begin);
						long count=fsread.Length-((long)lines[i]);
						byte[] bytes;
						if (count>0) 
						{
							bytes=new byte[count];
							fsread.Read(bytes, 0, (int)count);
							tempout=ae.GetString (bytes);
						}	
						else
						{
							tempout="";
						}
						string temp2=MakeText(i, StripCRLF(tempout.TrimEnd()));
                        rtf.Text+=temp2 + "\r\n";
					}
				}
			}
        }

        void LoadSegmentToRtf()
        {
            string temp = "";
            // Copies the rows as shown, with numbers, >> marks and dividers; MakeText gets each
            // row's position in the list as its index.
            for (int i = 0; i < lst.Items.Count; i++)
            {
                temp = (string)lst.Items[i];
                string temp2 = MakeText(i, StripCRLF(temp.TrimEnd()));
                rtf.Text += temp2 + "\r\n";
            }
        }

        void LoadAllToRtf()
        {
            string temp="";
            ASCIIEncoding ae=new ASCIIEncoding();
            char ff = Convert.ToChar(12);
            for (int i=0;i<lines.Count;i++)
			{
				if (i<lines.Count-1)
				{
					fsread.Seek((long) lines[i], System.IO.SeekOrigin.Begin);
					long count=((long)lines[i+1])-((long)lines[i]);
					byte[] bytes;
					if (count>1) 
					{
						bytes=new byte[count-1];
						fsread.Read(bytes, 0, ((int)count)-1);
					}	
					else
					{
						bytes=new byte[count];
						fsread.Read(bytes, 0, ((int)count));
					}
					temp=ae.GetString (bytes);
					string line=MakeText(i, StripCRLF(temp.TrimEnd()));
                    if (i==0)
                    {
                        line=StripFF(line, ff.ToString());
                    }
                    rtf.Text+=line + "\r\n";
				}
				else
				{
					if (i==lines.Count-1)
					{
						temp="";
						fsread.Seek((long)lines[i], System.IO.SeekOrigin.Begin);
						long count=fsread.Length-((long)lines[i]);
						byte[] bytes;
						if (count>0) 
						{
							bytes=new byte[count];
							fsread.Read(bytes, 0, (int)count);
							temp=ae.GetString (bytes);
						}	
						else
						{
							temp="";
						}
						string temp2=MakeText(i, StripCRLF(temp.TrimEnd()));
                        rtf.Text+=temp2 + "\r\n";
					}
				}
			} 
        }
  
        string StripFF(string temp, string FF)
        {
            string res="";
            // Removes every occurrence of the one-character FF string, not only a leading one.
            for (int i=0;i<temp.Length;i++)
            {
                if (temp.Substring(i,1)!=FF)
                {
                    res+= temp.Substring(i,1);
                }
            }
            return (res);
        }
 
        void mnuFilePrint_Click(object sender, System.EventArgs e)
        {
            DialogResult dr = pdlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // FromPage and ToPage count the file's form-feed pages, not printer pages, and the
                // range kind is compared by its enum name.
                int first = pdoc.PrinterSettings.FromPage;
                int last = pdoc.PrinterSettings.ToPage;
                rtf.Text="";
                if (pdoc.PrinterSettings.PrintRange.ToString() == "SomePages")
                {
                    LoadSomeToRtf(first, last);
                }
                if (pdoc.PrinterSettings.PrintRange.ToString() == "AllPages")
                {
                    LoadAllToRtf();
                }
                // Printing raises BeginPrint once and then PrintPage until it reports no more
                // pages.
                Print();
            }
        }

        void pdoc_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            // Each job starts at the first character of rtf's text.
            CheckPrint = 0;
        }

        void pdoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // rtf.Print lays out text from CheckPrint onward on this page; its return value is
            // where the next page starts, and pages continue while it is below TextLength.
            CheckPrint = rtf.Print(CheckPrint, rtf.TextLength, e);
            if (CheckPrint < rtf.TextLength)
            {
                e.HasMorePages = true;
            }
            else
            {
                e.HasMorePages = false;
            }
        }

        void Print()
        {
            pdoc.Print();
        }

        void mnuFilePageSetup_Click(object sender, System.EventArgs e)
        {
            // The dialog is bound to pdoc, so its margins and paper apply to later print jobs.
            psud.ShowDialog();
        }

        void pict_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Same as lst_DragDrop, for drops while a picture is shown.
            string[] files=(string[]) e.Data.GetData (DataFormats.FileDrop);
			filename=files[0];
            ShowTextOrImage();
			
            if (files.Length>1)
			{	//there is more than one file
				for (int i=1; i<files.Length; i++)
				{
					RunFile (files[i], i);
                }
			}
        }

        void pict_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false) == true)
            {
                e.Effect = DragDropEffects.All;
            }
        }

        void mnuCopyClipboard_Click(object sender, System.EventArgs e)
        {
            string text="";
            // Copies the visible rows as displayed, each followed by CR LF, in the standard text
            // clipboard format.
            for (int i=0;i<lst.Items.Count;i++)
            {
                text+= lst.Items[i].ToString() + "\r\n";
            }
            Clipboard.SetData("Text", text);
        }

        void mnuViewShellAdd_Click(object sender, System.EventArgs e)
        {
            // Creates a shortcut to this program in the user's SendTo folder through the Windows
            // Script Host COM objects; an existing shortcut is left as it is.
            string userpath =Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
			string file=Path.Combine(userpath, "Viewer.lnk");
			if (!File.Exists (file))
			{
				IWshRuntimeLibrary.IWshShell w = new IWshRuntimeLibrary.WshShellClass();
				IWshRuntimeLibrary.IWshShortcut s = (IWshRuntimeLibrary.IWshShortcut) w.CreateShortcut(file);
                s.Arguments="";
                s.TargetPath = "\"" + Application.ExecutablePath + "\"";
                s.IconLocation = Application.ExecutablePath;
				s.Save ();
				MessageBox.Show ("SendTo link created", "SendTo ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show ("SendTo link already exists", "SendTo ...", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void mnuViewShellRemove_Click(object sender, System.EventArgs e)
        {
            string userpath = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
			string file = Path.Combine(userpath, "Viewer.lnk");
			// Deletes the same shortcut when it exists; otherwise only an error message is shown.
			if (File.Exists (file))
			{
				File.Delete (file);
				MessageBox.Show ("SendTo link deleted", "SendTo ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show ("SendTo link cannot be deleted", "SendTo ...", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void mnuCopyPrint_Click(object sender, System.EventArgs e)
        {
            // Prints only the rows on screen, whatever page range was chosen in the dialog.
            DialogResult dr = pdlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                rtf.Text="";
                LoadSegmentToRtf();
                Print();
            }
        }
    }
}
