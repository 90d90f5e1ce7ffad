/*
 * A settings form that shows the values held in Globals. On Save, it first creates the database
 * and its tables if the file is missing. It then writes each value as text into the Setting table
 * through GlobalVars.dbi, with check boxes stored as "1" or "0". Only after every write succeeds
 * does it copy the values back into Globals and close. Back closes without writing anything. The
 * controls are built in code by InitializeComponent, with AddField placing each one and setting
 * its tab order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenreBex
{
    public class frmSettings : Form
    {
        // The tables, created with the database (types that SQL Server CE and SQLite both take)
        static readonly string[] asCreateTables = {
            "create table Setting (SettingID int primary key, Code nvarchar(100))",
            "create table Config (UniqueID int primary key, ConfigID int, Code nvarchar(100), Descr nvarchar(255), " +
                "Text1Qual nvarchar(100), Text1 nvarchar(255), Text2Qual nvarchar(100), Text2 nvarchar(255), " +
                "Text3Qual nvarchar(100), Text3 nvarchar(255), Long1 int, Long2 int, Long3 int, " +
                "stamp_updated datetime, Deleted smallint, Version int)",
            "create table Account (UniqueID int primary key, AccountCode nvarchar(50), ServiceNo int, Name nvarchar(100), " +
                "Address1 nvarchar(100), Address2 nvarchar(100), MeterSN nvarchar(50), NewMeterSN nvarchar(50), " +
                "AMRSN nvarchar(50), NewAMRSN nvarchar(50), RouteID nvarchar(50), NewRouteID nvarchar(50), SectionID int, " +
                "MeterTypeID int, ReadTypeID int, MeterResolutionID int, NewMeterResolutionID int, Status int, InstallerID int, " +
                "PrvReading int, OldReading int, NewReading int, DeviceTypeID int, Latitude nvarchar(20), Longitude nvarchar(20), " +
                "ExtraItems nvarchar(100), ExtraServices nvarchar(100), SkipReasonID int, SkipNotes nvarchar(255), " +
                "stamp_updated datetime, stamp_status_change datetime, Deleted smallint, Version int)",
            "create table Note (AccountCode nvarchar(50), ServiceNo int, Note ntext, Deleted smallint, Version int)"
        };

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuItemBack;
        private System.Windows.Forms.MenuItem menuItemSave;
        private System.Windows.Forms.TextBox txtLogin;
        private System.Windows.Forms.TextBox txtSiteID;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox chkGPSEnabled;
        private System.Windows.Forms.TextBox txtGPSCommPort;
        private System.Windows.Forms.CheckBox chkGPSIsBluetooth;
        private System.Windows.Forms.ComboBox cmbGPSBaud;
        private System.Windows.Forms.CheckBox chkRtoLReading;
        private System.Windows.Forms.CheckBox chkShowAllSections;
        private System.Windows.Forms.CheckBox chkDefaultNewReadingToZero;

        public frmSettings()
        {
            InitializeComponent();

            txtLogin.Text = Globals.sLogin;
            txtSiteID.Text = Globals.sSiteID;
            txtPassword.Text = Globals.sPassword;
            chkGPSEnabled.Checked = Globals.bGPSEnabled;
            txtGPSCommPort.Text = Globals.sGPSCommPort;
            chkGPSIsBluetooth.Checked = Globals.bGPSIsBluetooth;
            // Presets the first entry, 4800, so SelectedItem, which Save reads, starts with a
            // value. The stored rate is then matched as a string against the list, e.g. 9600
            // selects "9600".
            cmbGPSBaud.SelectedIndex = 0;
            cmbGPSBaud.SelectedItem = Globals.iGPSBaud.ToString();
            chkRtoLReading.Checked = Globals.bRtoLReading;
            chkShowAllSections.Checked = Globals.bShowAllSections;
            chkDefaultNewReadingToZero.Checked = Globals.bDefaultNewReadingToZero;
        }

        private void mnuItemBack_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void menuItemSave_Click(object sender, EventArgs e)
        {
            string sErrMessage = "";
            int iErrCode = 0;
            bool bOk = true;

            // For a missing database, the steps run as create, connect, then each create table.
            // The && and the loop condition stop at the first failure, so sErrMessage holds that
            // step's message. Returning here leaves the form open and Globals unchanged.
            if (GlobalVars.dbi.DoesDatabaseExist() == false)
            {
                bOk = GlobalVars.dbi.CreateDB(ref sErrMessage, ref iErrCode) && GlobalVars.dbi.ConnectDB(ref sErrMessage, ref iErrCode);
                for (int i = 0; bOk && i < asCreateTables.Length; i++)
                {
                    bOk = GlobalVars.dbi.ExecuteNonQuery(asCreateTables[i], ref sErrMessage, ref iErrCode);
                }
                if (!bOk)
                {
                    MessageBox.Show("Could not create database: " + sErrMessage);
                    return;
                }
            }

            // The && chain stops at the first failed write, and the settings written before it
            // remain in the table, since nothing undoes them.
            bOk = SaveSetting(db.eSettingID.eSettingLogin, txtLogin.Text, ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingIDSiteID, txtSiteID.Text, ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingPassword, txtPassword.Text, ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingGPSEnabled, chkGPSEnabled.Checked ? "1" : "0", ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingGPSCommPort, txtGPSCommPort.Text, ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingGPSGPSisBluetooth, chkGPSIsBluetooth.Checked ? "1" : "0", ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingGPSBaud, cmbGPSBaud.SelectedItem.ToString(), ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingRtoLReading, chkRtoLReading.Checked ? "1" : "0", ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingShowAllSections, chkShowAllSections.Checked ? "1" : "0", ref sErrMessage)
                && SaveSetting(db.eSettingID.eSettingDefaultNewReadtoZero, chkDefaultNewReadingToZero.Checked ? "1" : "0", ref sErrMessage);
            if (!bOk)
            {
                MessageBox.Show("Could not save Settings: " + sErrMessage);
                return;
            }

            // Globals is updated only after every write succeeded, so the in-memory values never
            // differ from what the table holds.
            Globals.sLogin = txtLogin.Text;
            Globals.sSiteID = txtSiteID.Text;
            Globals.sPassword = txtPassword.Text;
            Globals.bGPSEnabled = chkGPSEnabled.Checked;
            Globals.sGPSCommPort = txtGPSCommPort.Text;
            Globals.bGPSIsBluetooth = chkGPSIsBluetooth.Checked;
            // The selected item is the string shown in the list, e.g. "19200" becomes 19200.
            Globals.iGPSBaud = Convert.ToInt32(cmbGPSBaud.SelectedItem);
            Globals.bRtoLReading = chkRtoLReading.Checked;
            Globals.bShowAllSections = chkShowAllSections.Checked;
            Globals.bDefaultNewReadingToZero = chkDefaultNewReadingToZero.Checked;
            this.Close();
        }

        // Update the setting when its row exists, insert it otherwise
        private bool SaveSetting(db.eSettingID eSetting, string sValue, ref string sErrMessage)
        {
            string sOldValue = "";
            int iErrCode = 0;
            // The enum member's numeric value becomes the SettingID key and is placed unquoted in
            // the SQL.
            string sSettingID = ((int)eSetting).ToString();
            string sSQL;

            // A true result is taken to mean the row exists; any false result leads to the insert
            // branch.
            if (GlobalVars.dbi.SelectReturnStringCol("Setting", "SettingID = " + sSettingID, "Code", ref sOldValue, ref sErrMessage, ref iErrCode))
            {
                // Single quotes are doubled so the value stays one SQL literal, e.g. O'Neil is
                // written as 'O''Neil'.
                sSQL = "update Setting set Code = '" + sValue.Replace("'", "''") + "' where SettingID = " + sSettingID;
            }
            else
            {
                sSQL = "insert into Setting (SettingID, Code) values (" + sSettingID + ", '" + sValue.Replace("'", "''") + "')";
            }
            // The success flag goes back to menuItemSave_Click, and on failure sErrMessage carries
            // the text that the caller shows.
            return GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// With a label, a 100-pixel label is placed 2 pixels lower than the control so the text
        /// lines up, and the control moves 104 pixels right. Without one, the control sits at x.
        /// Every control is 140 by 21. TabIndex is the number of controls already on the form,
        /// labels included, so tab order follows call order: the Login label is added first, which
        /// gives txtLogin a TabIndex of 1.
        /// </summary>
        private void AddField(string sLabel, Control ctl, int x, int y)
        {
            if (sLabel != null)
            {
                Label lbl = new Label();
                lbl.Location = new System.Drawing.Point(x, y + 2);
                lbl.Size = new System.Drawing.Size(100, 20);
                lbl.Text = sLabel;
                this.Controls.Add(lbl);
                x += 104;
            }
            ctl.Location = new System.Drawing.Point(x, y);
            ctl.Size = new System.Drawing.Size(140, 21);
            ctl.TabIndex = this.Controls.Count;
            this.Controls.Add(ctl);
        }

        /// <summary>
        /// Fields sit in 26-pixel rows starting at y 8, with check boxes sharing a row at x 8 and x
        /// 150. The last row starts at y 190, beyond the 190-pixel client height, so AutoScroll is
        /// what brings it into view.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuItemBack = new System.Windows.Forms.MenuItem();
            this.menuItemSave = new System.Windows.Forms.MenuItem();
            this.txtLogin = new System.Windows.Forms.TextBox();
            this.txtSiteID = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.chkGPSEnabled = new System.Windows.Forms.CheckBox();
            this.txtGPSCommPort = new System.Windows.Forms.TextBox();
            this.chkGPSIsBluetooth = new System.Windows.Forms.CheckBox();
            this.cmbGPSBaud = new System.Windows.Forms.ComboBox();
            this.chkRtoLReading = new System.Windows.Forms.CheckBox();
            this.chkShowAllSections = new System.Windows.Forms.CheckBox();
            this.chkDefaultNewReadingToZero = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuItemBack);
            this.mainMenu1.MenuItems.Add(this.menuItemSave);
            this.mnuItemBack.Text = "Back";
            this.mnuItemBack.Click += new System.EventHandler(this.mnuItemBack_Click);
            this.menuItemSave.Text = "Save";
            this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
            // 
            // fields
            // 
            this.txtPassword.PasswordChar = '*';
            this.chkGPSEnabled.Text = "GPS Enabled";
            this.chkGPSIsBluetooth.Text = "GPS is Bluetooth";
            this.cmbGPSBaud.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbGPSBaud.Items.AddRange(new object[] { "4800", "9600", "19200", "38400", "57600", "115200" });
            this.chkRtoLReading.Text = "Reading Right to Left";
            this.chkShowAllSections.Text = "Show All Sections";
            this.chkDefaultNewReadingToZero.Text = "New Reading to Zero";
            AddField("Login:", this.txtLogin, 8, 8);
            AddField("Site ID:", this.txtSiteID, 8, 34);
            AddField("Password:", this.txtPassword, 8, 60);
            AddField(null, this.chkGPSEnabled, 8, 86);
            AddField(null, this.chkGPSIsBluetooth, 150, 86);
            AddField("GPS Port:", this.txtGPSCommPort, 8, 112);
            AddField("GPS Baud:", this.cmbGPSBaud, 8, 138);
            AddField(null, this.chkRtoLReading, 8, 164);
            AddField(null, this.chkShowAllSections, 150, 164);
            AddField(null, this.chkDefaultNewReadingToZero, 8, 190);
            // 
            // frmSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 190);
            this.ControlBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "frmSettings";
            this.Text = "Settings";
            this.ResumeLayout(false);
        }
    }
}
