using System.Drawing;
using System.Windows.Forms;
using RalnefenUnfoldResources;
using UnfoldSettings;

namespace ZenriVo
{
    /// <summary>
    /// Main window of the program: hosts the Object Selection, Design and Unfold screens
    /// in their tabs, each with its toolbar, and a status bar.
    /// </summary>
    public partial class MainForm : Form
    {
        #region Fields

        /// <summary>Tabs of the three screens.</summary>
        public TabControl tabControlMain;

        /// <summary>Object Selection tab.</summary>
        public TabPage tabPageObjectSelection;

        /// <summary>Design tab.</summary>
        public TabPage tabPageDesign;

        /// <summary>Unfold tab.</summary>
        public TabPage tabPageUnfold;

        /// <summary>Status bar of the window.</summary>
        public StatusStrip statusStripMain;

        /// <summary>Text of the status bar.</summary>
        public ToolStripStatusLabel toolStripStatusLabelMessage;

        /// <summary>Cursor position text of the status bar.</summary>
        public ToolStripStatusLabel toolStripStatusLabelPosition;

        /// <summary>Progress of the running computation.</summary>
        public ToolStripProgressBar toolStripProgressBarComputing;

        /// <summary>Object Selection screen.</summary>
        public UCFObjectSelection ucfObjectSelection;

        /// <summary>Design screen.</summary>
        public UCFDesign ucfDesign;

        /// <summary>Unfold screen.</summary>
        public UCFUnfold ucfUnfold;

        private readonly string[] _asFiles;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the main window: the tabs, the three screens (the static state is already set by the start),
        /// their toolbars and the wiring between them.
        /// </summary>
        /// <param name="asFiles">Files named on the command line, opened once the window is shown.</param>
        public MainForm(string[] asFiles)
        {
            // Only stored here; the files are opened after the window is shown, not while it is
            // built.
            _asFiles = asFiles;
            InitializeComponent();
            // The screens are created first so the screen fields are set before the toolbars, the
            // wiring and the object tree are built.
            CreateScreens();
            CreateToolbars();
            WireScreens();
            CreateObjectTree();
        }

        #endregion

        #region Status bar

        /// <summary>
        /// Shows a status message of a screen: MessageName is a resource key, Parameters fill its placeholders,
        /// position is the cursor text and iComputing the progress in percent.
        /// </summary>
        public void OnStatusBar(StatusBarEventArgs e)
        {
            this.toolStripStatusLabelMessage.Text = LocalizationResources.GetString(e.MessageName, e.Parameters);
            this.toolStripStatusLabelPosition.Text = e.position;
            // ToolStripProgressBar.Value throws when set outside Minimum..Maximum, 0..100 by
            // default here, so the percent is clamped first: 130 shows as 100 and -5 as 0.
            this.toolStripProgressBarComputing.Value = System.Math.Max(0, System.Math.Min(100, e.iComputing));
        }

        #endregion

        #region Layout

        /// <summary>
        /// The tab control is added before the status strip because docking lays out the
        /// later-added strip first, so the Fill tabs take only the space the strip leaves. Spring
        /// lets the message label take whatever width the position label and the progress bar
        /// leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlMain = new TabControl();
            this.tabPageObjectSelection = new TabPage();
            this.tabPageDesign = new TabPage();
            this.tabPageUnfold = new TabPage();
            this.statusStripMain = new StatusStrip();
            this.toolStripStatusLabelMessage = new ToolStripStatusLabel();
            this.toolStripStatusLabelPosition = new ToolStripStatusLabel();
            this.toolStripProgressBarComputing = new ToolStripProgressBar();

            this.tabPageObjectSelection.Name = "tabPageObjectSelection";
            this.tabPageObjectSelection.Text = "Object Selection";
            this.tabPageDesign.Name = "tabPageDesign";
            this.tabPageDesign.Text = "Design";
            this.tabPageUnfold.Name = "tabPageUnfold";
            this.tabPageUnfold.Text = "Unfold";

            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.Dock = DockStyle.Fill;
            this.tabControlMain.TabPages.AddRange(new TabPage[] { this.tabPageObjectSelection, this.tabPageDesign, this.tabPageUnfold });

            this.toolStripStatusLabelMessage.Name = "toolStripStatusLabelMessage";
            this.toolStripStatusLabelMessage.Spring = true;
            this.toolStripStatusLabelMessage.TextAlign = ContentAlignment.MiddleLeft;
            this.toolStripStatusLabelPosition.Name = "toolStripStatusLabelPosition";
            this.toolStripProgressBarComputing.Name = "toolStripProgressBarComputing";
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.AutoSize = false;
            this.statusStripMain.Items.AddRange(new ToolStripItem[] { this.toolStripStatusLabelMessage, this.toolStripStatusLabelPosition, this.toolStripProgressBarComputing });

            this.Name = "MainForm";
            this.Text = "Unfold";
            this.ClientSize = new Size(1024, 720);
            this.Controls.Add(this.tabControlMain);
            this.Controls.Add(this.statusStripMain);
        }

        /// <summary>
        /// Creates the three screens in their tabs. Each one sets up its own file name object; all three exist before
        /// the Design screen is first painted.
        /// </summary>
        private void CreateScreens()
        {
            // Docked to fill so each screen takes its whole tab page.
            this.ucfObjectSelection = new UCFObjectSelection { Dock = DockStyle.Fill };
            this.ucfDesign = new UCFDesign { Dock = DockStyle.Fill };
            this.ucfUnfold = new UCFUnfold { Dock = DockStyle.Fill };
            this.tabPageObjectSelection.Controls.Add(this.ucfObjectSelection);
            this.tabPageDesign.Controls.Add(this.ucfDesign);
            this.tabPageUnfold.Controls.Add(this.ucfUnfold);
        }

        #endregion
    }
}
