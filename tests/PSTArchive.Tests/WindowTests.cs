/*
 * Drives the PSTArchiveUI window on the test thread the way a user would. OpenWindow points the
 * current folder at the program folder, installs a Windows Forms synchronization context, then
 * shows the form. Controls are reached by name, and the dialogs are skipped by writing the labels
 * and calling the private SetControls through reflection. ExtractAndWait clicks Extract and
 * processes messages until the run ends, after which the assertions read the title, status strip,
 * buttons, output tree and log window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SelnoVex.Tools.AZ.PSTArchive.Tests
{
    /// <summary>
    /// The window as a user runs it from the program's folder; the dialogs are answered by setting
    /// the labels they fill.
    /// </summary>
    public class WindowTests
    {
        private static PSTArchiveUI OpenWindow()
        {
            // Started from the program's folder, as the README's start command does; Application.Run
            // would install this context.
            Environment.CurrentDirectory = Path.Combine(ExtractTests.RepositoryRoot, "bin");
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            PSTArchiveUI paWindow = new PSTArchiveUI();
            paWindow.Show();
            // Handles the messages queued by Show before the test reads the controls.
            Application.DoEvents();
            return paWindow;
        }

        private static T Find<T>(Form frmForm, string strName) where T : Control
        {
            // Searches all nested controls. Single fails the test if the name is missing or
            // appears more than once.
            return (T)frmForm.Controls.Find(strName, true).Single();
        }

        private static ToolStripItem Status(PSTArchiveUI paWindow)
        {
            // The status label lives in the strip's Items, not in Controls, so it is looked up
            // through the StatusStrip.
            return Find<StatusStrip>(paWindow, "ssStatus").Items["sslStatus"];
        }

        /// <summary>
        /// Fills the two labels as the dialogs would, then updates the controls as their buttons do.
        /// </summary>
        private static void ChooseInput(PSTArchiveUI paWindow, string strPSTFile, string strOutputFolder)
        {
            Find<Label>(paWindow, "lblPSTFile").Text = strPSTFile;
            Find<Label>(paWindow, "lblOutputFolder").Text = strOutputFolder;
            // SetControls is private and found by name. Renaming it or changing its single bool
            // parameter breaks this helper at run time, not at compile time.
            typeof(PSTArchiveUI).GetMethod("SetControls", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(paWindow, new object[] { true });
        }

        private static void ExtractAndWait(PSTArchiveUI paWindow)
        {
            Find<Button>(paWindow, "btnExtract").PerformClick();
            // The file button is disabled while a run is in progress, and its re-enabling is the
            // signal the loop waits for.
            Assert.False(Find<Button>(paWindow, "btnPSTFile").Enabled);
            Stopwatch swWait = Stopwatch.StartNew();
            // Each pass handles pending messages and then sleeps 5 ms. After five minutes the loop
            // simply stops, and the assertions that follow report the failure.
            while (!Find<Button>(paWindow, "btnPSTFile").Enabled && swWait.Elapsed < TimeSpan.FromMinutes(5))
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void StartListsTheEnginesOfItsFolder()
        {
            using (PSTArchiveUI paWindow = OpenWindow())
            {
                Assert.Equal("SelnoVex PST Archiver - v. 1.0.0.0 1.0.0", paWindow.Text);
                Assert.Equal("Copyright © SelnoVex", Status(paWindow).Text);
                ComboBox cboEngine = Find<ComboBox>(paWindow, "cboEngine");
                // Only one engine is listed, and it is the selected one.
                Assert.Single(cboEngine.Items);
                Assert.Equal("File Engine: messages as XML files, attachments beside them - v. 1.0.0.0 1.0.0", cboEngine.Text);
                Assert.False(Find<TextBox>(paWindow, "txtProfile").Visible);
            }
        }

        [Fact]
        public void ExtractIsEnabledOnlyWithBothInputs()
        {
            using (PSTArchiveUI paWindow = OpenWindow())
            {
                Button btnExtract = Find<Button>(paWindow, "btnExtract");
                Assert.False(btnExtract.Enabled);
                // An empty string in either label counts as missing; only when both are filled is
                // Extract enabled.
                ChooseInput(paWindow, ExtractTests.SamplePST, "");
                Assert.False(btnExtract.Enabled);
                ChooseInput(paWindow, "", ExtractTests.NewFolder());
                Assert.False(btnExtract.Enabled);
                ChooseInput(paWindow, ExtractTests.SamplePST, ExtractTests.NewFolder());
                Assert.True(btnExtract.Enabled);
            }
        }

        [Fact]
        public void ExtractRunsTheEngineAndLogsItsEntries()
        {
            using (PSTArchiveUI paWindow = OpenWindow())
            {
                string strOutput = ExtractTests.NewFolder();
                ChooseInput(paWindow, ExtractTests.SamplePST, strOutput);
                ExtractAndWait(paWindow);

                Assert.StartsWith("Completed", Status(paWindow).Text);
                // The window reports 5 folders for the 71 items, while the engine's own status
                // line counts 10.
                Assert.Contains(" 71 items, 5 folders processed in ", Status(paWindow).Text);
                Assert.Equal(System.Drawing.Color.Black, Status(paWindow).ForeColor);
                Assert.True(Find<Button>(paWindow, "btnExtract").Enabled);
                Assert.Equal(47, Directory.GetFiles(Path.Combine(strOutput, "lokay-m", "MLOKAY (Non-Privileged)", "Personal"), "*.xml").Length);

                // Single would fail if another log window were still open, so the test closes it
                // at the end.
                LogEntryDisplay ledLog = Application.OpenForms.OfType<LogEntryDisplay>().Single();
                DataGridView dgvLog = Find<DataGridView>(ledLog, "dgvLogViewer");
                // The grid shows a List<LogEntry> filtered by level, and Verbose entries are
                // hidden at first.
                List<LogEntry> lleShown = (List<LogEntry>)dgvLog.DataSource;
                Assert.Contains(lleShown, e => e.Entry.StartsWith("Completed loading "));
                Assert.DoesNotContain(lleShown, e => e.EntryType == LogEntryType.Verbose);
                Assert.True(Find<Button>(ledLog, "btnSaveLog").Enabled);
                // The combo's index is the LogEntryType value, so selecting Verbose's index brings
                // the Verbose entries into the list.
                Find<ComboBox>(ledLog, "cbLogLevel").SelectedIndex = (int)LogEntryType.Verbose;
                Assert.Contains((List<LogEntry>)dgvLog.DataSource, e => e.EntryType == LogEntryType.Verbose);

                // A second run in the same window
                ChooseInput(paWindow, ExtractTests.SamplePST, ExtractTests.NewFolder());
                ExtractAndWait(paWindow);
                Assert.Contains(" 71 items, 5 folders processed in ", Status(paWindow).Text);
                ledLog.Close();
            }
        }

        [Fact]
        public void AFailedRunShowsItsErrorAndLeavesTheWindowReadyForTheNext()
        {
            using (PSTArchiveUI paWindow = OpenWindow())
            {
                ChooseInput(paWindow, ExtractTests.SamplePST, ExtractTests.NewFolder());
                // Another program holds the file open for itself alone.
                using (new FileStream(ExtractTests.SamplePST, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    ExtractAndWait(paWindow);

                // Red status text containing the store's path marks the failure, and Extract is
                // usable again.
                Assert.Equal(System.Drawing.Color.Red, Status(paWindow).ForeColor);
                Assert.Contains(ExtractTests.SamplePST, Status(paWindow).Text);
                Assert.True(Find<Button>(paWindow, "btnExtract").Enabled);

                // Once the file is free, the next run is handled once.
                ExtractAndWait(paWindow);
                Assert.Contains(" 71 items, 5 folders processed in ", Status(paWindow).Text);
                LogEntryDisplay ledLog = Application.OpenForms.OfType<LogEntryDisplay>().Single();
                // The log holds exactly one entry with this text, so the successful run's progress
                // reached the log once.
                Assert.Single((List<LogEntry>)Find<DataGridView>(ledLog, "dgvLogViewer").DataSource, e => e.Entry == "Found 71 items in 10 folders");
                ledLog.Close();
            }
        }
    }
}
