namespace SelnoVex.Tools.AZ.PSTArchive
{
    partial class PSTArchiveUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PSTArchiveUI));
            this.btnExtract = new System.Windows.Forms.Button();
            this.ofdSelectFile = new System.Windows.Forms.OpenFileDialog();
            this.btnPSTFile = new System.Windows.Forms.Button();
            this.lblLabelSelectPSTFile = new System.Windows.Forms.Label();
            this.lblPSTFile = new System.Windows.Forms.Label();
            this.lblOutputFolder = new System.Windows.Forms.Label();
            this.lblLabelSelectOutputFolder = new System.Windows.Forms.Label();
            this.btnSelectOutputFolder = new System.Windows.Forms.Button();
            this.ssStatus = new System.Windows.Forms.StatusStrip();
            this.sslStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.sspbItemProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.sspbTaskProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.sslCounters = new System.Windows.Forms.ToolStripStatusLabel();
            this.fbdSelectFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.lblLabelSelectProfile = new System.Windows.Forms.Label();
            this.txtProfile = new System.Windows.Forms.TextBox();
            this.lblLabelSelectEngine = new System.Windows.Forms.Label();
            this.cboEngine = new System.Windows.Forms.ComboBox();
            this.ssStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnExtract
            // 
            this.btnExtract.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnExtract.Location = new System.Drawing.Point(276, 104);
            this.btnExtract.Name = "btnExtract";
            this.btnExtract.Size = new System.Drawing.Size(75, 23);
            this.btnExtract.TabIndex = 13;
            this.btnExtract.Text = "Extract";
            this.btnExtract.UseVisualStyleBackColor = true;
            this.btnExtract.Click += new System.EventHandler(this.btnExtract_Click);
            // 
            // btnPSTFile
            // 
            this.btnPSTFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPSTFile.Location = new System.Drawing.Point(526, 46);
            this.btnPSTFile.Name = "btnPSTFile";
            this.btnPSTFile.Size = new System.Drawing.Size(89, 23);
            this.btnPSTFile.TabIndex = 7;
            this.btnPSTFile.Text = "Select PST File";
            this.btnPSTFile.UseVisualStyleBackColor = true;
            this.btnPSTFile.Click += new System.EventHandler(this.btnPSTFile_Click);
            // 
            // lblLabelSelectPSTFile
            // 
            this.lblLabelSelectPSTFile.AutoSize = true;
            this.lblLabelSelectPSTFile.Location = new System.Drawing.Point(9, 51);
            this.lblLabelSelectPSTFile.Name = "lblLabelSelectPSTFile";
            this.lblLabelSelectPSTFile.Size = new System.Drawing.Size(50, 13);
            this.lblLabelSelectPSTFile.TabIndex = 5;
            this.lblLabelSelectPSTFile.Text = "PST File:";
            // 
            // lblPSTFile
            // 
            this.lblPSTFile.AutoSize = true;
            this.lblPSTFile.Location = new System.Drawing.Point(94, 51);
            this.lblPSTFile.Name = "lblPSTFile";
            this.lblPSTFile.Size = new System.Drawing.Size(0, 13);
            this.lblPSTFile.TabIndex = 6;
            // 
            // lblOutputFolder
            // 
            this.lblOutputFolder.AutoSize = true;
            this.lblOutputFolder.Location = new System.Drawing.Point(94, 80);
            this.lblOutputFolder.Name = "lblOutputFolder";
            this.lblOutputFolder.Size = new System.Drawing.Size(0, 13);
            this.lblOutputFolder.TabIndex = 9;
            // 
            // lblLabelSelectOutputFolder
            // 
            this.lblLabelSelectOutputFolder.AutoSize = true;
            this.lblLabelSelectOutputFolder.Location = new System.Drawing.Point(9, 80);
            this.lblLabelSelectOutputFolder.Name = "lblLabelSelectOutputFolder";
            this.lblLabelSelectOutputFolder.Size = new System.Drawing.Size(74, 13);
            this.lblLabelSelectOutputFolder.TabIndex = 8;
            this.lblLabelSelectOutputFolder.Text = "Output Folder:";
            // 
            // btnSelectOutputFolder
            // 
            this.btnSelectOutputFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectOutputFolder.Location = new System.Drawing.Point(526, 75);
            this.btnSelectOutputFolder.Name = "btnSelectOutputFolder";
            this.btnSelectOutputFolder.Size = new System.Drawing.Size(89, 23);
            this.btnSelectOutputFolder.TabIndex = 10;
            this.btnSelectOutputFolder.Text = "Select Folder";
            this.btnSelectOutputFolder.UseVisualStyleBackColor = true;
            this.btnSelectOutputFolder.Click += new System.EventHandler(this.btnSelectOutputFolder_Click);
            // 
            // ssStatus
            // 
            this.ssStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sslStatus,
            this.sspbItemProgress,
            this.sspbTaskProgress,
            this.sslCounters});
            this.ssStatus.Location = new System.Drawing.Point(0, 134);
            this.ssStatus.Name = "ssStatus";
            this.ssStatus.Size = new System.Drawing.Size(627, 22);
            this.ssStatus.TabIndex = 14;
            this.ssStatus.Text = "statusStrip1";
            // 
            // sslStatus
            // 
            this.sslStatus.AutoSize = false;
            this.sslStatus.Name = "sslStatus";
            this.sslStatus.Size = new System.Drawing.Size(200, 17);
            this.sslStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sspbItemProgress
            // 
            this.sspbItemProgress.Name = "sspbItemProgress";
            this.sspbItemProgress.Size = new System.Drawing.Size(100, 16);
            // 
            // sspbTaskProgress
            // 
            this.sspbTaskProgress.Name = "sspbTaskProgress";
            this.sspbTaskProgress.Size = new System.Drawing.Size(100, 16);
            // 
            // sslCounters
            // 
            this.sslCounters.Name = "sslCounters";
            this.sslCounters.Size = new System.Drawing.Size(0, 17);
            this.sslCounters.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLabelSelectProfile
            // 
            this.lblLabelSelectProfile.AutoSize = true;
            this.lblLabelSelectProfile.Location = new System.Drawing.Point(9, 51);
            this.lblLabelSelectProfile.Name = "lblLabelSelectProfile";
            this.lblLabelSelectProfile.Size = new System.Drawing.Size(39, 13);
            this.lblLabelSelectProfile.TabIndex = 3;
            this.lblLabelSelectProfile.Text = "Profile:";
            this.lblLabelSelectProfile.Visible = false;
            // 
            // txtProfile
            // 
            this.txtProfile.Location = new System.Drawing.Point(94, 48);
            this.txtProfile.Name = "txtProfile";
            this.txtProfile.Size = new System.Drawing.Size(157, 20);
            this.txtProfile.TabIndex = 4;
            this.txtProfile.Visible = false;
            // 
            // lblLabelSelectEngine
            // 
            this.lblLabelSelectEngine.AutoSize = true;
            this.lblLabelSelectEngine.Location = new System.Drawing.Point(9, 22);
            this.lblLabelSelectEngine.Name = "lblLabelSelectEngine";
            this.lblLabelSelectEngine.Size = new System.Drawing.Size(81, 13);
            this.lblLabelSelectEngine.TabIndex = 1;
            this.lblLabelSelectEngine.Text = "Parsing Engine:";
            // 
            // cboEngine
            // 
            this.cboEngine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboEngine.FormattingEnabled = true;
            this.cboEngine.Location = new System.Drawing.Point(94, 19);
            this.cboEngine.Name = "cboEngine";
            this.cboEngine.Size = new System.Drawing.Size(418, 21);
            this.cboEngine.TabIndex = 2;
            this.cboEngine.SelectedIndexChanged += new System.EventHandler(this.cboEngine_SelectedIndexChanged);
            // 
            // PSTArchiveUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 156);
            this.Controls.Add(this.cboEngine);
            this.Controls.Add(this.lblLabelSelectEngine);
            this.Controls.Add(this.txtProfile);
            this.Controls.Add(this.lblLabelSelectProfile);
            this.Controls.Add(this.ssStatus);
            this.Controls.Add(this.lblOutputFolder);
            this.Controls.Add(this.lblLabelSelectOutputFolder);
            this.Controls.Add(this.btnSelectOutputFolder);
            this.Controls.Add(this.lblPSTFile);
            this.Controls.Add(this.lblLabelSelectPSTFile);
            this.Controls.Add(this.btnPSTFile);
            this.Controls.Add(this.btnExtract);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(635, 183);
            this.Name = "PSTArchiveUI";
            this.Text = "SelnoVex PST Archiver";
            this.Load += new System.EventHandler(this.PSTArchiveUI_Load);
            this.ssStatus.ResumeLayout(false);
            this.ssStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnExtract;
        private System.Windows.Forms.OpenFileDialog ofdSelectFile;
        private System.Windows.Forms.Button btnPSTFile;
        private System.Windows.Forms.Label lblLabelSelectPSTFile;
        private System.Windows.Forms.Label lblPSTFile;
        private System.Windows.Forms.Label lblOutputFolder;
        private System.Windows.Forms.Label lblLabelSelectOutputFolder;
        private System.Windows.Forms.Button btnSelectOutputFolder;
        private System.Windows.Forms.StatusStrip ssStatus;
        private System.Windows.Forms.ToolStripStatusLabel sslStatus;
        private System.Windows.Forms.ToolStripStatusLabel sslCounters;
        private System.Windows.Forms.FolderBrowserDialog fbdSelectFolder;
        private System.Windows.Forms.Label lblLabelSelectProfile;
        private System.Windows.Forms.TextBox txtProfile;
        private System.Windows.Forms.Label lblLabelSelectEngine;
        private System.Windows.Forms.ComboBox cboEngine;
        private System.Windows.Forms.ToolStripProgressBar sspbItemProgress;
        private System.Windows.Forms.ToolStripProgressBar sspbTaskProgress;
    }
}
