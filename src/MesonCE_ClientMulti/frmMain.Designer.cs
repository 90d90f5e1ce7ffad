namespace FenreBex
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Button btnEnterInstalls;
        private System.Windows.Forms.Button btnUploadInstalls;
        private System.Windows.Forms.Button btnChooseInstalls;
        private System.Windows.Forms.Button btnSyncAccounts;
        private System.Windows.Forms.Button btnSyncSections;
        private System.Windows.Forms.MenuItem mnuSettings;
        private System.Windows.Forms.MenuItem mnuInstalls;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.PictureBox pictureMesonMonkey;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuSettings = new System.Windows.Forms.MenuItem();
            this.mnuInstalls = new System.Windows.Forms.MenuItem();
            this.btnEnterInstalls = new System.Windows.Forms.Button();
            this.btnUploadInstalls = new System.Windows.Forms.Button();
            this.btnChooseInstalls = new System.Windows.Forms.Button();
            this.btnSyncAccounts = new System.Windows.Forms.Button();
            this.btnSyncSections = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.pictureMesonMonkey = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuSettings);
            this.mainMenu1.MenuItems.Add(this.mnuInstalls);
            // 
            // mnuSettings
            // 
            this.mnuSettings.Text = "Settings";
            this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
            // 
            // mnuInstalls
            // 
            this.mnuInstalls.Text = "Installs";
            this.mnuInstalls.Click += new System.EventHandler(this.mnuInstalls_Click);
            // 
            // btnEnterInstalls
            // 
            this.btnEnterInstalls.Location = new System.Drawing.Point(90, 90);
            this.btnEnterInstalls.Name = "btnEnterInstalls";
            this.btnEnterInstalls.Size = new System.Drawing.Size(108, 20);
            this.btnEnterInstalls.TabIndex = 3;
            this.btnEnterInstalls.Text = "Enter Installs";
            this.btnEnterInstalls.Click += new System.EventHandler(this.btnEnterInstalls_Click);
            // 
            // btnUploadInstalls
            // 
            this.btnUploadInstalls.Location = new System.Drawing.Point(90, 116);
            this.btnUploadInstalls.Name = "btnUploadInstalls";
            this.btnUploadInstalls.Size = new System.Drawing.Size(108, 20);
            this.btnUploadInstalls.TabIndex = 4;
            this.btnUploadInstalls.Text = "Upload Installs";
            this.btnUploadInstalls.Click += new System.EventHandler(this.btnUploadInstalls_Click);
            // 
            // btnChooseInstalls
            // 
            this.btnChooseInstalls.Location = new System.Drawing.Point(90, 38);
            this.btnChooseInstalls.Name = "btnChooseInstalls";
            this.btnChooseInstalls.Size = new System.Drawing.Size(108, 20);
            this.btnChooseInstalls.TabIndex = 1;
            this.btnChooseInstalls.Text = "Choose Sections";
            this.btnChooseInstalls.Click += new System.EventHandler(this.btnChooseInstalls_Click);
            // 
            // btnSyncAccounts
            // 
            this.btnSyncAccounts.Location = new System.Drawing.Point(90, 64);
            this.btnSyncAccounts.Name = "btnSyncAccounts";
            this.btnSyncAccounts.Size = new System.Drawing.Size(108, 20);
            this.btnSyncAccounts.TabIndex = 2;
            this.btnSyncAccounts.Text = "Sync Accounts";
            this.btnSyncAccounts.Click += new System.EventHandler(this.btnSyncAccounts_Click);
            // 
            // btnSyncSections
            // 
            this.btnSyncSections.Location = new System.Drawing.Point(90, 12);
            this.btnSyncSections.Name = "btnSyncSections";
            this.btnSyncSections.Size = new System.Drawing.Size(108, 20);
            this.btnSyncSections.TabIndex = 0;
            this.btnSyncSections.Text = "Sync Sections";
            this.btnSyncSections.Click += new System.EventHandler(this.btnSyncSections_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(90, 156);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(108, 20);
            this.btnExit.TabIndex = 9;
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // pictureMesonMonkey
            // 
            this.pictureMesonMonkey.Image = ((System.Drawing.Image)(resources.GetObject("pictureMesonMonkey.Image")));
            this.pictureMesonMonkey.Location = new System.Drawing.Point(14, 12);
            this.pictureMesonMonkey.Name = "pictureMesonMonkey";
            this.pictureMesonMonkey.Size = new System.Drawing.Size(64, 64);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 190);
            this.ControlBox = false;
            this.Controls.Add(this.pictureMesonMonkey);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnEnterInstalls);
            this.Controls.Add(this.btnUploadInstalls);
            this.Controls.Add(this.btnChooseInstalls);
            this.Controls.Add(this.btnSyncAccounts);
            this.Controls.Add(this.btnSyncSections);
            this.Menu = this.mainMenu1;
            this.Name = "frmMain";
            this.Text = "Meson - Main";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);

        }
    }
}
