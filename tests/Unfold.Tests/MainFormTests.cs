/*
 * Shows the main window, started with no arguments, and checks that its main tab control holds
 * exactly three tabs, in order: Object Selection, Design and Unfold.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZenriVo.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void MainWindowHoldsTheThreeScreens()
        {
            using (MainForm form = new MainForm(new string[0]))
            {
                form.Show();
                // Processes the messages queued by Show before the tab titles are read.
                Application.DoEvents();
                string[] sTabs = form.tabControlMain.TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
                Assert.Equal(new[] { "Object Selection", "Design", "Unfold" }, sTabs);
                form.Close();
            }
        }
    }
}
