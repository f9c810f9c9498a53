using System.Drawing;
using System.Windows.Forms;
using RalnefenUnfoldResources;
using UnfoldSettings;

namespace ZenriVo
{
    /// <summary>
    /// Main window of the program: hosts the Object Selection, Design and Unfold screens
    /// in their tabs, with a status bar.
    /// </summary>
    public class MainForm : Form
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

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the main window.
        /// </summary>
        /// <param name="args">Command line of the program.</param>
        public MainForm(string[] args)
        {
            InitializeComponent();
        }

        #endregion

        #region Status bar

        /// <summary>
        /// Shows a status message of a screen: MessageName is a resource key, Parameters fill its placeholders.
        /// </summary>
        public void OnStatusBar(StatusBarEventArgs e)
        {
            this.toolStripStatusLabelMessage.Text = LocalizationResources.GetString(e.MessageName, e.Parameters);
        }

        #endregion

        #region Layout

        private void InitializeComponent()
        {
            this.tabControlMain = new TabControl();
            this.tabPageObjectSelection = new TabPage();
            this.tabPageDesign = new TabPage();
            this.tabPageUnfold = new TabPage();
            this.statusStripMain = new StatusStrip();
            this.toolStripStatusLabelMessage = new ToolStripStatusLabel();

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
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.Items.Add(this.toolStripStatusLabelMessage);

            this.Name = "MainForm";
            this.Text = "Unfold";
            this.ClientSize = new Size(1024, 720);
            this.Controls.Add(this.tabControlMain);
            this.Controls.Add(this.statusStripMain);
        }

        #endregion
    }
}
