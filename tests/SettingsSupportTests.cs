/*
 * Tests three settings helpers: the language index saved to a file under the user's application
 * data folder, culture switching of the resource strings, and the embedded tray icon and tool
 * cursors. Each test restores any state it changes in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using GLOW2;
using Xunit;

namespace GLOW2.Tests
{
    public class SettingsSupportTests
    {
        [Fact]
        public void SavedLanguageIsReadBackAndNothingSavedReadsEnglish()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GLOW2", "langage.txt");
            // Holds the user's current setting so it survives the test; null means no file
            // existed.
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                // With no file, Getlang must fall back to 0, which the test name calls English.
                File.Delete(file);
                Assert.Equal(0, new LangageFile().Getlang());

                // Fresh instances prove the value round-trips through the file, not object state.
                new LangageFile().Setlang(4);
                Assert.Equal(4, new LangageFile().Getlang());
            }
            finally
            {
                // Puts back the original content, or removes the file the test created.
                if (saved != null)
                    File.WriteAllText(file, saved);
                else
                    File.Delete(file);
            }
        }

        [Fact]
        public void ChangeCultureSwitchesTheStringsAndBack()
        {
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                CulturesHelper.ChangeCulture(CultureInfo.CreateSpecificCulture("de-DE"));
                Assert.Equal("Beenden", Properties.Resources.Exit);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);

                CulturesHelper.ChangeCulture(CultureInfo.CreateSpecificCulture("zh-TW"));
                Assert.Equal("裝置未連接", Properties.Resources.Devicedisconnected);

                CulturesHelper.ChangeCulture(CultureInfo.CreateSpecificCulture("en-US"));
                Assert.Equal("Exit", Properties.Resources.Exit);
            }
            finally
            {
                // Null makes resource lookups follow the thread's UI culture again.
                Properties.Resources.Culture = null;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        [Fact]
        public void TrayIconAndToolCursorsLoad()
        {
            Assert.Equal(16, Properties.Resources.GLOWicon.Width);
            // NotEmpty only checks that the cursor resources hold some data.
            Assert.NotEmpty(Properties.Resources.eraser);
            Assert.NotEmpty(Properties.Resources.paint);
        }
    }
}
