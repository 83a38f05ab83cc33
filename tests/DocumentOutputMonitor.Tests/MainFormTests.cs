/*
 * Tests for the settings window: each test shows a MainForm, edits its single URL text box, and
 * clicks its only button or first menu item. Answer runs such a click or close and is handed the
 * dialog results to give, and the captions it returns are compared with the expected localized
 * captions. Settings.Default is shared state, so tests that save also reload it. The failing test
 * puts a folder where user.config belongs and removes it again.
 */
namespace Dalrodex.DocumentOutput.Monitor.Tests
{
    using Dalrodex.DocumentOutput.Monitor.Localization;
    using Dalrodex.DocumentOutput.Monitor.Properties;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class MainFormTests : HostedTest
    {
        private static MainForm ShowWithEditedUrl(string url)
        {
            var form = new MainForm();
            form.Show();
            // Single throws unless the form holds exactly one TextBox, so a layout change fails
            // here first.
            form.Controls.OfType<TextBox>().Single().Text = url;
            return form;
        }

        [Fact]
        public void SaveStoresTheSettingsAndClosesTheProgram()
        {
            // Ticking the only CheckBox as well checks that both values survive a save.
            MainForm form = ShowWithEditedUrl("http://localhost:7048/DocOutputMailLog");
            form.Controls.OfType<CheckBox>().Single().Checked = true;

            var captions = Answer(form.Controls.OfType<Button>().Single().PerformClick, DialogResult.OK);

            Assert.Equal(new[] { Strings.SettingsSavedCaption }, captions);
            Assert.True(form.IsDisposed);
            // Reload discards the values held in memory, so the next form can only see what was
            // actually written to storage.
            Settings.Default.Reload();
            var next = new MainForm();
            Assert.Equal("http://localhost:7048/DocOutputMailLog", next.Controls.OfType<TextBox>().Single().Text);
            Assert.True(next.Controls.OfType<CheckBox>().Single().Checked);
        }

        [Fact]
        public void SaveThatFailsSaysSoAndStaysOpen()
        {
            // A folder where the settings file belongs makes saving throw.
            Settings.Default.LogEmailDetails = !Settings.Default.LogEmailDetails;
            // Saving a changed value makes sure a user.config exists under Home to be found and
            // replaced.
            Settings.Default.Save();
            // Single throws unless exactly one user.config exists under Home.
            string configFile = Directory.GetFiles(Home, "user.config", SearchOption.AllDirectories).Single();
            File.Delete(configFile);
            Directory.CreateDirectory(configFile);
            try
            {
                MainForm form = ShowWithEditedUrl("http://localhost:7049/DocOutputMailLog");

                var captions = Answer(form.Controls.OfType<Button>().Single().PerformClick, DialogResult.OK);

                Assert.Equal(new[] { Strings.SettingsNotSavedCaption }, captions);
                Assert.False(form.IsDisposed);
                // The URL was edited, so closing asks whether to save, and answering No lets the
                // form close without saving.
                Answer(form.Close, DialogResult.No);
            }
            finally
            {
                // Removing the folder and reloading gives later tests the stored settings back.
                Directory.Delete(configFile);
                Settings.Default.Reload();
            }
        }

        [Fact]
        public void ExitWithoutEditsClosesAtOnceAndStopsTracking()
        {
            // Only log text written after this offset counts, so earlier tests' lines can't
            // satisfy the wait.
            int from = MonitorLog.Length;
            var form = new MainForm();
            form.Show();

            // With nothing edited, the first menu item closes the form without raising any dialog.
            var captions = Answer(form.MainMenuStrip.Items[0].PerformClick);

            Assert.Empty(captions);
            Assert.True(form.IsDisposed);
            WaitForLog("E-mail tracking stopped.", from);
        }

        [Fact]
        public void ExitWithEditsAsksWhetherToSave()
        {
            // The stored URL is kept to show that answering No leaves it unchanged.
            string saved = Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog;
            MainForm form = ShowWithEditedUrl("http://localhost:7050/DocOutputMailLog");

            // Cancel on the close question keeps the form open.
            Assert.Equal(new[] { Strings.CloseApplicationCaption }, Answer(form.MainMenuStrip.Items[0].PerformClick, DialogResult.Cancel));
            Assert.False(form.IsDisposed);

            Answer(form.MainMenuStrip.Items[0].PerformClick, DialogResult.No);
            Assert.True(form.IsDisposed);
            Assert.Equal(saved, Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog);

            form = ShowWithEditedUrl("http://localhost:7051/DocOutputMailLog");
            // Yes saves, and the saved notice is then confirmed with OK.
            var captions = Answer(form.MainMenuStrip.Items[0].PerformClick, DialogResult.Yes, DialogResult.OK);
            Assert.Equal(new[] { Strings.CloseApplicationCaption, Strings.SettingsSavedCaption }, captions);
            Assert.True(form.IsDisposed);
            Settings.Default.Reload();
            Assert.Equal("http://localhost:7051/DocOutputMailLog", Settings.Default.Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog);
        }
    }
}
