/*
 * Lets the user pick a parsing engine, a PST file and an output folder, then runs the chosen iPlug
 * engine and reports its progress in the status strip and a log window. On load, engines are
 * gathered from plugin files in the current directory and bound to the combo box. Extract disables
 * the inputs and hands the paths and profile to the engine. Its progress, exception and completion
 * events append LogEntry records to one shared list, which UpdateLogDisplay pushes into a single
 * LogEntryDisplay window; completion re-enables the inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace SelnoVex.Tools.AZ.PSTArchive
{
    public partial class PSTArchiveUI : Form
    {
        /// <summary>
        /// Records whether the profile row is shown, so the layout shifts only when the requirement
        /// changes between engines.
        /// </summary>
        private bool mblnProfile;
        /// <summary>
        /// Grows across runs and is emptied only when the log window is disposed, so a second run
        /// with the window still open adds to earlier entries.
        /// </summary>
        private List<LogEntry> mlleExtractionLog = new List<LogEntry>();
        /// <summary>
        /// Non-null only while a run is in progress: set on Extract, cleared on completion.
        /// </summary>
        private iPlug mipExtract;
        /// <summary>
        /// Created lazily by UpdateLogDisplay and reset to null when that window is disposed.
        /// </summary>
        private LogEntryDisplay mledLogDisplay = null;

        public PSTArchiveUI()
        {
            // Gives the designer's Dispose override a non-null container to dispose.
            components = new System.ComponentModel.Container();
            InitializeComponent();
        }

        private void btnExtract_Click(object sender, EventArgs e)
        {
            // Locks the engine, file and folder inputs for the duration of the run, and shows and
            // zeroes the progress bars.
            SetControls(false);

            // The cast holds because the combo box is bound to the iPlug list built on load.
            mipExtract = (iPlug)cboEngine.SelectedItem;
            // Handlers are attached on each run and detached on completion. If they
            // were attached more than once, every event would be handled twice.
            mipExtract.ExecutionProgress += new ExecutionProgressEventHandler(mipExtract_ExecutionProgress);
            mipExtract.ExecutionComplete += new ExecutionCompleteEventHandler(mipExtract_ExecutionComplete);
            mipExtract.ExecutionException += new ExecutionExceptionEventHandler(mipExtract_ExecutionException);
            // The paths are the label texts, which SetControls requires to be non-empty before
            // Extract is enabled.
            mipExtract.Execute(lblPSTFile.Text, lblOutputFolder.Text, txtProfile.Text, true, true);
        }

        private void btnPSTFile_Click(object sender, EventArgs e)
        {
            ofdSelectFile.Title = "Select PST File";
            ofdSelectFile.Multiselect = false;
            ofdSelectFile.DefaultExt = "*.pst";
            ofdSelectFile.Filter = "Outlook PST Files (*.pst)|*.pst";
            // The dialog result isn't checked; the label takes whatever FileName holds afterwards.
            ofdSelectFile.ShowDialog();
            lblPSTFile.Text = ofdSelectFile.FileName;

            // Re-checks whether Extract can be enabled now that a path may be set.
            SetControls(true);
        }

        private void btnSelectOutputFolder_Click(object sender, EventArgs e)
        {
            fbdSelectFolder.RootFolder = Environment.SpecialFolder.MyComputer;
            fbdSelectFolder.ShowNewFolderButton = true;
            fbdSelectFolder.ShowDialog();
            // As with the file dialog, SelectedPath is copied whatever the dialog returned.
            lblOutputFolder.Text = fbdSelectFolder.SelectedPath;

            SetControls(true);
        }

        private void cboEngine_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the ProfileRequired flag is compared, so moving between two engines that both
            // need a profile leaves layout and text alone. The flag starts false, so the first
            // profile engine shifts the controls down.
            if (mblnProfile != ((iPlug)cboEngine.SelectedItem).ProfileRequired)
            {
                mblnProfile = ((iPlug)cboEngine.SelectedItem).ProfileRequired;
                // An empty box gets the engine's DefaultProfile; typed text is kept.
                txtProfile.Text = txtProfile.Text.Length == 0 ? ((iPlug)cboEngine.SelectedItem).DefaultProfile : txtProfile.Text;
                MoveControls(mblnProfile);
            }
        }

        private void mipExtract_ExecutionComplete(object sender, CompleteEventArgs e)
        {
            if (e.Error != null)
            {
                sslStatus.ForeColor = System.Drawing.Color.Red;
                sslStatus.Text = e.Error.Message;
                System.Diagnostics.Trace.Write(sslStatus.Text);
            }
            else
            {
                sslStatus.ForeColor = System.Drawing.Color.Black;
                // Hour and minute parts appear only when non-zero (minutes also whenever hours are
                // shown). For example, 2 minutes, 5 seconds and 40 ms gives "2 minutes 5.040
                // seconds"; under the ## format a seconds value of 0 prints nothing, giving ".040
                // seconds".
                sslStatus.Text = string.Format("{0} {1} item{2}, {3} folder{4} processed in {5}{6}{7:##}.{8:000} seconds", e.Status, e.ItemCount, e.ItemCount == 1 ? "" : "s", e.TaskCount, e.TaskCount == 1 ? "" : "s", e.ElapsedTime.Hours > 0 ? string.Format("{0} hour{1} ", e.ElapsedTime.Hours, e.ElapsedTime.Hours == 1 ? "" : "s") : "", (e.ElapsedTime.Hours > 0 || e.ElapsedTime.Minutes > 0) ? string.Format("{0} minute{1} ", e.ElapsedTime.Minutes, e.ElapsedTime.Minutes == 1 ? "" : "s") : "", e.ElapsedTime.Seconds, e.ElapsedTime.Milliseconds);
                System.Diagnostics.Trace.Write(sslStatus.Text);

                mlleExtractionLog.Add(new LogEntry(e.EntryType, string.Format("{0} {1} item{2}, {3} folder{4} processed in {5}{6}{7:##}.{8:000} seconds", e.Status, e.ItemCount, e.ItemCount == 1 ? "" : "s", e.TaskCount, e.TaskCount == 1 ? "" : "s", e.ElapsedTime.Hours > 0 ? string.Format("{0} hour{1} ", e.ElapsedTime.Hours, e.ElapsedTime.Hours == 1 ? "" : "s") : "", (e.ElapsedTime.Hours > 0 || e.ElapsedTime.Minutes > 0) ? string.Format("{0} minute{1} ", e.ElapsedTime.Minutes, e.ElapsedTime.Minutes == 1 ? "" : "s") : "", e.ElapsedTime.Seconds, e.ElapsedTime.Milliseconds)));
            }

            // Detaching here, whether the run succeeded or failed, lets the next Extract click
            // attach a fresh set of handlers without duplicates.
            mipExtract.ExecutionProgress -= new ExecutionProgressEventHandler(mipExtract_ExecutionProgress);
            mipExtract.ExecutionComplete -= new ExecutionCompleteEventHandler(mipExtract_ExecutionComplete);
            mipExtract.ExecutionException -= new ExecutionExceptionEventHandler(mipExtract_ExecutionException);
            // A null engine marks that no run is in progress.
            mipExtract = null;
            SetControls(true);

            // True sets Save on the log window, which happens only here; progress and exception
            // updates pass false.
            UpdateLogDisplay(true);
        }

        private void mipExtract_ExecutionException(object sender, ProgressEventArgs e)
        {
            sslStatus.ForeColor = System.Drawing.Color.Red;
            sslStatus.Text = string.Format("{0}", e.Status);
            System.Diagnostics.Trace.Write(sslStatus.Text);
            // Only the item bar is updated here, from ProgressPercentage.
            sspbItemProgress.Value = e.ProgressPercentage;
            mlleExtractionLog.Add(new LogEntry(e.EntryType, e.Status));
            UpdateLogDisplay(false);
        }

        private void mipExtract_ExecutionProgress(object sender, ProgressEventArgs e)
        {
            sslStatus.Text = string.Format("{0}", e.Status);
            System.Diagnostics.Trace.Write(sslStatus.Text);
            sspbItemProgress.Value = e.CurrentItemProgress;
            sspbTaskProgress.Value = e.CurrentTaskProgress;
            sslCounters.Text = string.Format("{0} item{1}, {2} folder{3} processed", e.CurrentItemCompletedCount, e.CurrentItemCompletedCount == 1 ? "" : "s", e.CurrentTaskCompletedCount, e.CurrentTaskCompletedCount == 1 ? "" : "s");
            // The counts suffix is appended only once an item or folder has completed, so early
            // status messages are logged bare.
            mlleExtractionLog.Add(new LogEntry(e.EntryType, string.Format("{0}{1}", e.Status, (e.CurrentItemCompletedCount > 0 || e.CurrentTaskCompletedCount > 0) ? string.Format(" {0} item{1}, {2} folder{3} processed", e.CurrentItemCompletedCount, e.CurrentItemCompletedCount == 1 ? "" : "s", e.CurrentTaskCompletedCount, e.CurrentTaskCompletedCount == 1 ? "" : "s") : "")));
            UpdateLogDisplay(false);
        }

        private void mledLogDisplay_Disposed(object sender, EventArgs e)
        {
            // With the field null, the next UpdateLogDisplay builds a fresh window, and the
            // cleared list makes it start empty.
            mledLogDisplay.Disposed -= new EventHandler(mledLogDisplay_Disposed);
            mledLogDisplay = null;
            mlleExtractionLog.Clear();
        }

        private void MoveControls(bool blnEnabled)
        {
            // Each toggle adds or removes the 29-pixel profile row. Calls alternate because the
            // flag must change, e.g. minimum height 183 → 212 → 183.
            this.MinimumSize = new System.Drawing.Size(MinimumSize.Width, MinimumSize.Height + (blnEnabled ? 29 : -29));
            if (this.Height < 242)
            {
                // Raising MinimumSize already enlarges a smaller form to the new minimum, so a
                // form now equal to it is not grown a second time. Shrinking applies only below
                // 242 pixels, where the form has no spare room.
                if (this.Height != this.MinimumSize.Height)
                {
                    this.Height += blnEnabled ? 29 : -29;
                }
            }

            // Every control below the profile row moves by the same 29 pixels. The profile label
            // and box sit at the PST row's position and are only shown or hidden.
            btnExtract.Top += blnEnabled ? 29 : -29;
            btnPSTFile.Top += blnEnabled ? 29 : -29;
            btnSelectOutputFolder.Top += blnEnabled ? 29 : -29;
            lblLabelSelectOutputFolder.Top += blnEnabled ? 29 : -29;
            lblLabelSelectProfile.Visible = blnEnabled;
            lblLabelSelectPSTFile.Top += blnEnabled ? 29 : -29;
            lblOutputFolder.Top += blnEnabled ? 29 : -29;
            lblPSTFile.Top += blnEnabled ? 29 : -29;
            txtProfile.Visible = blnEnabled;
        }

        private void PSTArchiveUI_Load(object sender, EventArgs e)
        {
            // Title parts come from the executing assembly's file version resource.
            this.Text = string.Format("{0} - v. {1} {2}",
                System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName,
                System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion,
                System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion);

            sslStatus.Text = string.Format("{0}",
                System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LegalCopyright);

            // Scans the current working directory, and every plugin each file reports is
            // instantiated and listed.
            List<FileInfo> lfiFiles = Utilities.GetPluginFileList(Environment.CurrentDirectory);
            List<iPlug> lipPlugInterface = new List<iPlug>();
            List<string> lsPlugIns;
            iPlug tpiPlug;
            foreach (FileInfo fi in lfiFiles)
            {
                lsPlugIns = Utilities.GetPlugins(fi.FullName);
                foreach (string s in lsPlugIns)
                {
                    tpiPlug = Utilities.GetPlugin(fi.FullName, s);
                    lipPlugInterface.Add(tpiPlug);
                }
            }

            // Binding typically selects the first engine, raising SelectedIndexChanged and setting
            // up the profile row.
            cboEngine.DataSource = lipPlugInterface;
            cboEngine.DisplayMember = "Description";

            // The path labels start empty, so Extract stays disabled until both are chosen.
            SetControls(true);
        }

        private void SetControls(bool blnEnabled)
        {
            // While idle the label sizes itself; during a run it is fixed at 200 pixels beside the
            // progress bars.
            sslStatus.AutoSize = blnEnabled;
            sslStatus.Width = blnEnabled ? 0 : 200;

            // All operands are plain bools, so non-short-circuit & gives the same result as &&.
            btnExtract.Enabled = (blnEnabled & lblOutputFolder.Text.Length > 0 & lblPSTFile.Text.Length > 0);
            btnPSTFile.Enabled = blnEnabled;
            btnSelectOutputFolder.Enabled = blnEnabled;
            txtProfile.Enabled = blnEnabled;
            cboEngine.Enabled = blnEnabled;

            // Bars and counters show only during a run and are reset on every toggle.
            sspbItemProgress.Visible = !blnEnabled;
            sspbItemProgress.Value = 0;
            sspbTaskProgress.Visible = !blnEnabled;
            sspbTaskProgress.Value = 0;
            sslCounters.Visible = !blnEnabled;
            sslCounters.Text = "";
        }

        private void UpdateLogDisplay(bool blnSave)
        {
            if (mledLogDisplay == null)
            {
                // The window receives the output folder as it was at creation; later folder
                // changes don't reach an open window.
                mledLogDisplay = new LogEntryDisplay(lblOutputFolder.Text);
                mledLogDisplay.Disposed += new EventHandler(mledLogDisplay_Disposed);
            }

            mledLogDisplay.ExtractionLog = mlleExtractionLog;
            mledLogDisplay.Save = blnSave;
            // Showing only when hidden keeps repeated events from calling Show again.
            if (!mledLogDisplay.Visible)
            {
                mledLogDisplay.Show();
            }
        }
    }
}
