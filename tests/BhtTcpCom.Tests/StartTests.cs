/*
 * Checks that clicking Start with an empty port text surfaces a FormatException from MainForm.
 * Start and End must both stay enabled afterwards, so the form is left idle and usable.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace BhtTcpCom.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithABadPortLeavesTheFormIdle()
        {
            MainForm form = new MainForm(0);
            form.Show();
            // Searches nested controls too and takes the first match, so each name used must exist
            // on the form.
            Control Find(string name) => form.Controls.Find(name, true)[0];
            ((ComboBox)Find("SaveTypeCB")).SelectedIndex = 0;
            Find("SaveFolderTB").Text = Path.GetTempPath();
            Find("WorkFolderTB").Text = Path.GetTempPath();
            Find("PortTB").Text = "";
            Assert.Throws<FormatException>(() => ((Button)Find("StartBtn")).PerformClick());
            Assert.True(Find("StartBtn").Enabled);
            Assert.True(Find("EndBtn").Enabled);
            form.Dispose();
        }
    }
}
