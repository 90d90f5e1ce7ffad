/*
 * Lists the accounts to be installed in a list box and lets the installer open one in the entry
 * form or skip it. On Load, ReadInstalls queries the Account rows and binds them as InstallCode
 * items; an empty or failed read shows a warning and closes the form. Enter puts the chosen
 * account's UniqueID in GlobalVars.iCurrentAccountID, shows frmEntry modally, runs SkipInstall
 * when that form leaves bSkipPending set, and then rereads the list so new statuses appear.
 * SkipInstall builds its own small dialog for a reason and a note and writes them into the account
 * row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FenreBex
{
    public class frmInstalls : Form
    {
        /// <summary>
        /// Pairs an ID with the text shown in a list box. The read-only properties are what the
        /// ListBox binds through DisplayMember "Text" and ValueMember "UniqueID"; Windows Forms
        /// data binding looks up properties, not public fields, so renaming or removing them breaks
        /// both lists in this form.
        /// </summary>
        public class InstallCode
        {
            public Int32 iUniqueID;
            public string sText;
            public InstallCode(Int32 iID, string sDescr)
            {
                this.iUniqueID = iID;
                this.sText = sDescr;
            }

            public Int32 UniqueID
            {
                get { return iUniqueID; }
            }
            public string Text
            {
                get { return sText; }
            }
        }

        // db.eStatusID as the installer reads it
        static readonly string[] asStatus = { "Open", "Complete", "Uploaded", "Upload Err", "Appointment", "Skipped", "Skip Uploaded", "Skip Err" };

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuItemBack;
        private System.Windows.Forms.MenuItem menuItemEnter;
        private System.Windows.Forms.ListBox lstInstalls;

        public frmInstalls()
        {
            InitializeComponent();
        }

        private void frmInstalls_Load(Object sender, EventArgs e)
        {
            string errMsg = "";
            if (!ReadInstalls(ref errMsg))
            {
                // errMsg is only filled when the query itself fails, so its length tells a read
                // error apart from a section that simply has no undeleted accounts.
                string messageBoxText = (errMsg.Length > 0) ? "Could not read the accounts: " + errMsg : "There are no accounts to install.  Choose Sections, then Sync Accounts on main form.";
                System.Windows.Forms.MessageBox.Show(messageBoxText, "Installs", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                this.Close(); // Close Form
            }
        }

        // List the accounts of the current section (every section when Show All Sections is set)
        private bool ReadInstalls(ref string errMsg)
        {
            // With bShowAllSections false and section 101 this gives "SectionID = 101 and Deleted
            // = 0"; with it true, only "Deleted = 0".
            string whereClause = (Globals.bShowAllSections ? "" : "SectionID = " + GlobalVars.iCurrentSectionID + " and ") + "Deleted = 0";
            string columns = "UniqueID, AccountCode, Name, Address1, Status";
            System.Data.SqlServerCe.SqlCeDataReader dataReader = null;
            List<InstallCode> aInstalls = new List<InstallCode>();
            int errNum = 0;

            if (GlobalVars.dbi.SelectReturnReader("Account", whereClause, columns, ref dataReader, ref errMsg, ref errNum))
            {
                while (dataReader.Read())
                {
                    // A status outside asStatus is shown as its number, so status 9 ends the row
                    // in "(9)" instead of throwing; status 1 shows "(Complete)".
                    int iStatus = Convert.ToInt32(dataReader["Status"]);
                    string sText = dataReader["AccountCode"] + " " + dataReader["Name"] + ", " + dataReader["Address1"] +
                                   " (" + ((iStatus >= 0 && iStatus < asStatus.Length) ? asStatus[iStatus] : iStatus.ToString()) + ")";
                    aInstalls.Add(new InstallCode(Convert.ToInt32(dataReader["UniqueID"]), sText));
                }
                dataReader.Close();
                dataReader.Dispose();
            }
            // The list is rebound even when the query failed, so a reread after a skip replaces
            // the old rows with an empty list instead of leaving stale ones.
            this.lstInstalls.DataSource = aInstalls;
            this.lstInstalls.DisplayMember = "Text";
            this.lstInstalls.ValueMember = "UniqueID";
            // Load closes the form on false, while the reread after Enter ignores the result and
            // keeps the form open.
            return aInstalls.Count > 0;
        }

        private void mnuItemBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void menuItemEnter_Click(object sender, EventArgs e)
        {
            if (this.lstInstalls.SelectedIndex == -1)
            {
                return;
            }
            // SelectedValue is the bound UniqueID; the entry form works on whatever account this
            // global names, so it must be set before frmEntry is built.
            GlobalVars.iCurrentAccountID = Convert.ToInt32(this.lstInstalls.SelectedValue);
            frmEntry f = new frmEntry();
            f.ShowDialog();
            // bSkipPending is read before the form is disposed below, and the skip dialog opens
            // only when it is set.
            if (f.bSkipPending)
            {
                SkipInstall();
            }
            f.Dispose();
            string errMsg = "";
            // Rereads so the row's status label follows what the entry form or the skip just
            // wrote.
            ReadInstalls(ref errMsg);
        }

        // Skip the current install: a reason (config list Skip Reasons) and a note; status 5
        private void SkipInstall()
        {
            System.Data.SqlServerCe.SqlCeDataReader dataReader = null;
            List<InstallCode> aReasons = new List<InstallCode>();
            string errMsg = "";
            int errNum = 0;

            // Reasons are the Config rows whose ConfigID equals Globals.iConfigIDSkipReason, in
            // the order the reader returns them; if the query fails the list stays empty and the
            // dialog can only be left with Back.
            if (GlobalVars.dbi.SelectReturnReader("Config", "ConfigID = " + Globals.iConfigIDSkipReason + " and Deleted = 0", "UniqueID, Descr", ref dataReader, ref errMsg, ref errNum))
            {
                while (dataReader.Read())
                {
                    aReasons.Add(new InstallCode(Convert.ToInt32(dataReader["UniqueID"]), dataReader["Descr"].ToString()));
                }
                dataReader.Close();
                dataReader.Dispose();
            }

            Form fSkip = new Form();
            ListBox lstReason = new ListBox();
            TextBox txtSkipNote = new TextBox();
            MenuItem mnuItemSkipBack = new MenuItem("Back");
            MenuItem menuItemSkip = new MenuItem("Skip");
            mnuItemSkipBack.Click += delegate { fSkip.DialogResult = DialogResult.Cancel; };
            // Skip with no reason selected does nothing, so an OK result always comes with a
            // reason for SkipReasonID.
            menuItemSkip.Click += delegate { if (lstReason.SelectedIndex != -1) fSkip.DialogResult = DialogResult.OK; };
            lstReason.Location = new System.Drawing.Point(13, 8);
            lstReason.Size = new System.Drawing.Size(279, 100);
            txtSkipNote.Location = new System.Drawing.Point(13, 114);
            txtSkipNote.Size = new System.Drawing.Size(279, 60);
            txtSkipNote.Multiline = true;
            // The list is added first and the note second; tests reach them as Controls[0] and
            // Controls[1], so this order must stay.
            fSkip.Controls.Add(lstReason);
            fSkip.Controls.Add(txtSkipNote);
            fSkip.Menu = new MainMenu();
            fSkip.Menu.MenuItems.Add(mnuItemSkipBack);
            fSkip.Menu.MenuItems.Add(menuItemSkip);
            fSkip.ClientSize = new System.Drawing.Size(320, 190);
            fSkip.ControlBox = false;
            fSkip.Text = "Skip Reason";
            lstReason.DataSource = aReasons;
            lstReason.DisplayMember = "Text";
            lstReason.ValueMember = "UniqueID";
            if (fSkip.ShowDialog() != DialogResult.OK)
            {
                fSkip.Dispose();
                return;
            }

            // Single quotes in the note are doubled to stay inside the SQL literal, e.g. Owner's
            // dog becomes 'Owner''s dog'. The reason ID is read from the dialog here, before it is
            // disposed on the next line.
            string sqlCmd = "update Account set Status = " + (int)db.eStatusID.eStatusMarkSkipped +
                            ", SkipReasonID = " + Convert.ToInt32(lstReason.SelectedValue) +
                            ", SkipNotes = '" + txtSkipNote.Text.Replace("'", "''") +
                            "', stamp_status_change = '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                            "' where UniqueID = " + GlobalVars.iCurrentAccountID;
            fSkip.Dispose();
            // A failure is only reported; the caller rereads the list either way.
            if (!GlobalVars.dbi.ExecuteNonQuery(sqlCmd, ref errMsg, ref errNum))
            {
                System.Windows.Forms.MessageBox.Show("Could not skip install: " + errMsg);
            }
        }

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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuItemBack = new System.Windows.Forms.MenuItem();
            this.menuItemEnter = new System.Windows.Forms.MenuItem();
            this.lstInstalls = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuItemBack);
            this.mainMenu1.MenuItems.Add(this.menuItemEnter);
            // 
            // mnuItemBack
            // 
            this.mnuItemBack.Text = "Back";
            this.mnuItemBack.Click += new System.EventHandler(this.mnuItemBack_Click);
            // 
            // menuItemEnter
            // 
            this.menuItemEnter.Text = "Enter";
            this.menuItemEnter.Click += new System.EventHandler(this.menuItemEnter_Click);
            // 
            // lstInstalls
            // 
            this.lstInstalls.Location = new System.Drawing.Point(13, 16);
            this.lstInstalls.Name = "lstInstalls";
            this.lstInstalls.Size = new System.Drawing.Size(279, 150);
            this.lstInstalls.TabIndex = 10;
            // 
            // frmInstalls
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 190);
            this.ControlBox = false;
            this.Controls.Add(this.lstInstalls);
            this.Menu = this.mainMenu1;
            this.Name = "frmInstalls";
            this.Text = "Installs";
            this.Load += new System.EventHandler(this.frmInstalls_Load);
            this.ResumeLayout(false);
        }
    }
}
