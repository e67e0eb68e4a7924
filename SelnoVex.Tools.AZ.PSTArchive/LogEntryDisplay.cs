/*
 * Shows a log entry list in a read-only grid, filtered by a level picked from a combo box, and
 * saves the shown rows as an XML file in the archive root folder. The public constructor stores
 * the folder, and the caller hands over the list through ExtractionLog. On Load the combo box is
 * filled with the LogEntryType names, and from then on every change of level rebuilds the grid
 * through LoadLogData. The list must be set before the form loads, because LoadLogData calls
 * FindAll on it.
 */
namespace SelnoVex.Tools.AZ.PSTArchive {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;

    /// <summary>Form class that displays and saves the log file generated during item processing</summary>
    public class LogEntryDisplay : System.Windows.Forms.Form {
        #region Member variables
        /// <summary>In-memory log entry list</summary>
        List<LogEntry> mlleExtractionLog;
        /// <summary>Archive root folder</summary>
        string mstrExportRootFolder;
        /// <summary>Required designer variable</summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// These controls are built, laid out and wired to their handlers in InitializeComponent.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvLogViewer;
        private System.Windows.Forms.ComboBox cbLogLevel;
        private System.Windows.Forms.Button btnSaveLog;
        private System.Windows.Forms.Label lblViewLogLevel;
        #endregion

        #region Constructors
        /// <summary>Constructor with archive root folder entry point</summary>
        /// <param name="strExportRootFolder">Archive root folder</param>
        public LogEntryDisplay(
            string strExportRootFolder
        )
            : this() {

            // The folder is used only as the directory for XML files written by the Save Log
            // button.
            mstrExportRootFolder = strExportRootFolder;
        }
        /// <summary>Default constructor</summary>
        private LogEntryDisplay() {
            InitializeComponent();
    
        }
        #endregion

        #region Properties
        /// <summary>WritableOnly:  Sets Save button enabled status</summary>
        public bool Save {
            set {
                // This setter is write-only, so callers can disable saving, but code cannot read
                // the flag back.
                btnSaveLog.Enabled = value;
            }
        }
        /// <summary>WriteableOnly:  Contains log entries to display</summary>
        public List<LogEntry> ExtractionLog {
            set {
                mlleExtractionLog = value;
                // The combo box is empty until Load runs, so a list set before that is only
                // stored, and Load draws it.
                if (cbLogLevel.Items.Count > 0) {
                    LoadLogData((LogEntryType)cbLogLevel.SelectedIndex);
                }
                
            }
        }
        #endregion


        #region Event handlers
        #region Form events
        /// <summary>Display form load event handler</summary>
        /// <param name="sender">Generating object</param>
        /// <param name="e">Generating event handler arguments</param>
        private void LogEntryDisplay_Load(object sender, EventArgs e) {
            // Enum.GetNames lists names in order of their values, so the index cast back to
            // LogEntryType matches the chosen name only when the values run 0, 1, 2 and so on.
            cbLogLevel.Items.AddRange(
                Enum.GetNames(typeof(LogEntryType))
            );
            // Setting SelectedIndex raises SelectedIndexChanged, whose handler also loads the
            // grid.
            cbLogLevel.SelectedIndex = 1;
            LoadLogData((LogEntryType)cbLogLevel.SelectedIndex);

        }
        #endregion Form events

        #region Combo box events
        /// <summary>Log Level Combo box selected index changed event handler</summary>
        /// <param name="sender">Object generating event</param>
        /// <param name="e">Event handler data</param>
        private void cbLogLevel_SelectedIndexChanged(object sender, EventArgs e) {
            LoadLogData((LogEntryType)cbLogLevel.SelectedIndex);
           
        }
        #endregion Combo box events

        #region Button events
        /// <summary>Save log to XML</summary>
        /// <param name="sender">Invoking object</param>
        /// <param name="e">Event handler data</param>
        private void btnSaveLog_Click(
            object sender, 
            EventArgs e
        ) {
            
            // What gets saved is the filtered list bound to the grid, not the whole log. Any
            // failure, from the path to serialization, is reported in a message box instead of
            // being thrown.
            try {
                // Create the log file
                XmlSerializer xsMain = new XmlSerializer(typeof(List<LogEntry>));
                // The name is the folder, the level name, then a yyyyMMddHHmmss timestamp, so two
                // saves at one level within the same second write to the same file.
                string strLogFile = string.Format(
                    @"{0}\{1}{2:yyyyMMddHHmmss}.xml",
                    mstrExportRootFolder,
                    (LogEntryType)cbLogLevel.SelectedIndex,
                    DateTime.Now  
                );
                // StreamWriter replaces any existing file with that name; the using block closes
                // it even when serializing fails.
                using (StreamWriter srOutputFile = new StreamWriter(strLogFile)) {
                    // Serialize the log and clean up
                    xsMain.Serialize(
                        srOutputFile,
                        (List<LogEntry>)dgvLogViewer.DataSource
                    );
                }

                MessageBox.Show(
                    string.Format("Log file {0} saved", strLogFile),
                    this.Text
                );

            } catch(Exception ex) {
                MessageBox.Show(
                    string.Format(
                        "Error:  Saving log file failed as a result of {0}",
                        ex.Message
                    ),
                    this.Text
                );
            }
        }
        #endregion Button events
        #endregion Event handlers 

        #region Data render methods
        /// <summary>Loads log data into grid</summary>
        /// <param name="letLevel">Maximum log level (least significant) to show</param>
        private void LoadLogData(LogEntryType letLevel) {
            // Select the subset of log events meeting requirements

            List<LogEntry> lleTemp = mlleExtractionLog.FindAll(
                delegate(LogEntry leFoundLogEntry){
                    // Entries at or above the chosen level are kept. For example, choosing value 2
                    // drops entries of values 0 and 1.
                    return leFoundLogEntry.EntryType >= letLevel;
                }
            );
            // Each call binds a new list, and btnSaveLog_Click reads that list back from
            // DataSource.
            dgvLogViewer.DataSource = lleTemp;
        }
        #endregion Data render methods

        #region System-generated GUI code
        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
        protected override void Dispose(bool disposing) {
            // components is disposed only on an explicit dispose and only if the designer created
            // it.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The grid is anchored on all four sides, so it resizes with the form, while the label,
        /// combo box and button stay pinned to the top right.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogEntryDisplay));
            dgvLogViewer = new System.Windows.Forms.DataGridView();
            cbLogLevel = new System.Windows.Forms.ComboBox();
            btnSaveLog = new System.Windows.Forms.Button();
            lblViewLogLevel = new System.Windows.Forms.Label();
            ((ISupportInitialize)(dgvLogViewer)).BeginInit();
            SuspendLayout();
            // 
            // dgvLogViewer
            // 
            dgvLogViewer.AllowUserToAddRows = false;
            dgvLogViewer.AllowUserToDeleteRows = false;
            dgvLogViewer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dgvLogViewer.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            dgvLogViewer.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvLogViewer.Location = new System.Drawing.Point(0, 36);
            dgvLogViewer.Name = "dgvLogViewer";
            dgvLogViewer.ReadOnly = true;
            dgvLogViewer.Size = new System.Drawing.Size(559, 154);
            dgvLogViewer.TabIndex = 0;
            // 
            // cbLogLevel
            // 
            cbLogLevel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cbLogLevel.FormattingEnabled = true;
            cbLogLevel.Location = new System.Drawing.Point(334, 9);
            cbLogLevel.Name = "cbLogLevel";
            cbLogLevel.Size = new System.Drawing.Size(121, 21);
            cbLogLevel.TabIndex = 1;
            cbLogLevel.SelectedIndexChanged += new System.EventHandler(cbLogLevel_SelectedIndexChanged);
            // 
            // btnSaveLog
            // 
            btnSaveLog.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSaveLog.Location = new System.Drawing.Point(472, 7);
            btnSaveLog.Name = "btnSaveLog";
            btnSaveLog.Size = new System.Drawing.Size(75, 23);
            btnSaveLog.TabIndex = 2;
            btnSaveLog.Text = "Save Log";
            btnSaveLog.UseVisualStyleBackColor = true;
            btnSaveLog.Click += new System.EventHandler(btnSaveLog_Click);
            // 
            // lblViewLogLevel
            // 
            lblViewLogLevel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lblViewLogLevel.AutoSize = true;
            lblViewLogLevel.Location = new System.Drawing.Point(248, 12);
            lblViewLogLevel.Name = "lblViewLogLevel";
            lblViewLogLevel.Size = new System.Drawing.Size(80, 13);
            lblViewLogLevel.TabIndex = 3;
            lblViewLogLevel.Text = "View Log Level";
            // 
            // LogEntryDisplay
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(559, 190);
            Controls.Add(lblViewLogLevel);
            Controls.Add(btnSaveLog);
            Controls.Add(cbLogLevel);
            Controls.Add(dgvLogViewer);
            Icon = (System.Drawing.Icon)(resources.GetObject("$this.Icon"));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LogEntryDisplay";
            ShowInTaskbar = false;
            Text = "SelnoVex PST Archiver Log";
            Load += new EventHandler(LogEntryDisplay_Load);
            ((ISupportInitialize)(dgvLogViewer)).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }
}
