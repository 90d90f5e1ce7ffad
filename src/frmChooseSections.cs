/*
 * Shows the sections read from the Config table, lets the user turn each one's synchronize flag on
 * or off with a checkbox, and records one chosen section as the current one. Load fills
 * aSectionCode and binds it to the list. Choosing a list item copies that item's flag to the
 * checkbox, and changing the checkbox writes the flag back into the same SectionCode and marks it
 * dirty. Both Back and Select first send every dirty flag to the database through
 * SaveDirtySectionsState and then close. Select also stores iSelectedUniqueID in the Setting table
 * and in GlobalVars.iCurrentSectionID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenreBex
{
    public class frmChooseSections : Form
    {
        /// <summary>
        /// One list row: iSelected is 1 when the section is marked for sync, and iDirty is 1 once
        /// the checkbox has touched it, which is the flag SaveDirtySectionsState looks for.
        /// </summary>
        public class SectionCode
        {
            public Int32 iUniqueID;
            public string sCode;
            public Int16 iSelected;
            public Int16 iDirty;
            public SectionCode(Int32 iID, string sDescr, Int16 iSel, Int16 iDirt)
            {
                this.iUniqueID = iID;
                this.sCode = sDescr;
                this.iSelected = iSel;
                this.iDirty = iDirt;
            }

            /// <summary>
            /// These read-only properties are what the ListBox binding resolves for DisplayMember
            /// "Code" and ValueMember "UniqueID", since binding looks members up as properties
            /// rather than fields.
            /// </summary>
            public Int32 UniqueID
            {
                get { return iUniqueID; }
            }
            public string Code
            {
                get { return sCode; }
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem mnuItemBack;
        private System.Windows.Forms.ListBox lstLine;
        private System.Windows.Forms.CheckBox chkSync;
        private System.Windows.Forms.MenuItem menuItemSelect;

        List<SectionCode> aSectionCode = new List<SectionCode>();
        /// <summary>
        /// Unique id of the item last chosen in the list; it stays 0 until a selection converts to
        /// an id, and both the checkbox handler and Select act on it.
        /// </summary>
        private Int32 iSelectedUniqueID;

        public frmChooseSections()
        {
            InitializeComponent();

            // Setup Tablet for whichever is selected (developer = 480 & Default = 240)
            if (Screen.PrimaryScreen.Bounds.Width == 240)
            {
                // On a 240-wide screen the list becomes 220 wide at x 10, so it ends at x 230 and
                // leaves 10 pixels on each side; the checkbox keeps its y and moves to x 80.
                Size newSize = new Size(220, this.lstLine.Size.Height);
                this.lstLine.Size = newSize;

                System.Drawing.Point loc1 = new System.Drawing.Point(10, this.lstLine.Location.Y);
                this.lstLine.Location = loc1;

                System.Drawing.Point loc2 = new System.Drawing.Point(80, this.chkSync.Location.Y);
                this.chkSync.Location = loc2;
            }
            // On a 480-wide screen the same margins double: 20 + 440 + 20 = 480. Any other width
            // keeps the layout from InitializeComponent.
            if (Screen.PrimaryScreen.Bounds.Width == 480)
            {
                Size newSize = new Size(440, this.lstLine.Size.Height);
                this.lstLine.Size = newSize;

                System.Drawing.Point loc1 = new System.Drawing.Point(20, this.lstLine.Location.Y);
                this.lstLine.Location = loc1;

                System.Drawing.Point loc2 = new System.Drawing.Point(160, this.chkSync.Location.Y);
                this.chkSync.Location = loc2;
            }
        }

        private void mnuItemBack_Click(object sender, EventArgs e)
        {
            // Unsaved flags are written before closing; a failure is reported, but the form closes
            // anyway.
            if (!SaveDirtySectionsState())
            {
                System.Windows.Forms.MessageBox.Show("Could not save Sections Station");
            }
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
        }

        private void lstLine_SelectedValueChanged(Object sender, EventArgs e)
        {
            // -1 means no item is selected, so the checkbox is left as it is.
            if (this.lstLine.SelectedIndex != -1)
            {
                string selItem = this.lstLine.SelectedValue.ToString();

                try
                {
                    // SelectedValue holds UniqueID because Load sets ValueMember; a value that
                    // fails to convert becomes 0, and 0 or below skips the checkbox update.
                    iSelectedUniqueID = Convert.ToInt32(selItem);
                }
                catch
                {
                    iSelectedUniqueID = 0;
                }

                if (iSelectedUniqueID > 0)
                {
                    foreach (SectionCode sc in aSectionCode)
                    {
                        if (sc.iUniqueID == iSelectedUniqueID)
                        {
                            // iSelectedUniqueID already names the new item here, so if this
                            // assignment changes Checked, the CheckStateChanged it raises lands on
                            // that same item: iSelected keeps its value, but iDirty becomes 1.
                            chkSync.ThreeState = false;
                            chkSync.Checked = (sc.iSelected == 1) ? true : false;
                        }
                    }
                }
            }
        }

        private void chkSync_CheckStateChanged(Object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;

            // Applies the checkbox to every row whose id equals iSelectedUniqueID; while that is
            // still 0, only a row with id 0 would match.
            foreach (SectionCode sc in aSectionCode)
            {
                if (sc.iUniqueID == iSelectedUniqueID)
                {
                    bool bSelected = chk.Checked;
                    if (bSelected == true)
                    {
                        sc.iSelected = 1;
                    }
                    else
                    {
                        sc.iSelected = 0;
                    }
                    sc.iDirty = 1;
                }
            }
        }

        private void frmChooseSections_Load(Object sender, EventArgs e)
        {
            string tableName = "Config";
            string whereClause = " ConfigID = " + Globals.iConfigIDSection + " and Deleted = 0";
            string columns = "Code, ConfigID, Long1, UniqueID";
            System.Data.SqlServerCe.SqlCeDataReader dataReader = null;
            string errMsg = "";
            int errNum = 0;

            chkSync.CheckStateChanged += new System.EventHandler(this.chkSync_CheckStateChanged);

            // Reads rows with Deleted = 0 and ConfigID equal to Globals.iConfigIDSection; Long1
            // gives the initial iSelected, and every row starts with iDirty 0.
            if (GlobalVars.dbi.SelectReturnReader(tableName, whereClause, columns, ref dataReader, ref errMsg, ref errNum))
            {
                while (dataReader.Read())
                {
                    Int16 iSel = (Int16)Convert.ToInt32(dataReader["Long1"]);
                    Int32 iUniqueID = Convert.ToInt32(dataReader["UniqueID"]);
                    aSectionCode.Add(new SectionCode(iUniqueID, dataReader["Code"].ToString(), iSel, 0));
                }
                dataReader.Close();
                dataReader.Dispose();
            }
            else
            {
                // When the reader call returns false, the form warns and closes before the list is
                // bound or its handler attached.
                string messageBoxText = "There are no active sections.  Choose Sync Section button on main form.";
                string caption = "Select Sections";
                MessageBoxButtons btnOk = MessageBoxButtons.OK;
                MessageBoxIcon icon = MessageBoxIcon.Warning;
                MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1;
                System.Windows.Forms.MessageBox.Show(messageBoxText, caption, btnOk, icon, defaultButton);
                this.Close(); // Close Form
                return;
            }
            // Binding to aSectionCode shows each Code in the list and makes SelectedValue return
            // that row's UniqueID.
            this.lstLine.SelectedValueChanged += new System.EventHandler(this.lstLine_SelectedValueChanged);
            this.lstLine.DataSource = aSectionCode;
            this.lstLine.DisplayMember = "Code";
            this.lstLine.ValueMember = "UniqueID";
        }

        private void menuItemSelect_Click(object sender, EventArgs e)
        {
            string whereClauseSetting;
            string tableName = "Setting";
            string cols = "Code";
            string val = "";
            int result = 0;
            string errMsg = "";

            // Dirty flags are saved first, and a failure there does not stop the current section
            // from being stored.
            if (!SaveDirtySectionsState())
            {
                System.Windows.Forms.MessageBox.Show("Could not save Sections Station");
            }

            whereClauseSetting = "SettingID = " + (int)db.eSettingID.eSettingCurrentSection;
            // A true result is taken to mean a Setting row for the current section exists, so it
            // is updated; otherwise one is inserted. In both cases the id is stored as text in
            // Code.
            if (GlobalVars.dbi.SelectReturnStringCol(tableName, whereClauseSetting, cols, ref val, ref errMsg, ref result))
            {
                string sqlCmd = "update Setting set Code = '" + this.iSelectedUniqueID.ToString() + "' where SettingID = " + (int)db.eSettingID.eSettingCurrentSection;
                if (!GlobalVars.dbi.ExecuteNonQuery(sqlCmd, ref errMsg, ref result))
                {
                    System.Windows.Forms.MessageBox.Show("Could not update Current Section");
                }
            }
            else
            {
                string sqlCmd = "insert into Setting (SettingID, Code) values (" + (int)db.eSettingID.eSettingCurrentSection + ", '" + this.iSelectedUniqueID.ToString() + "')";
                if (!GlobalVars.dbi.ExecuteNonQuery(sqlCmd, ref errMsg, ref result))
                {
                    System.Windows.Forms.MessageBox.Show("Could not update Current Section");
                }
            }

            // The global is set even when the database write failed, so the rest of the program
            // sees the new section for this run.
            GlobalVars.iCurrentSectionID = this.iSelectedUniqueID;
            this.Close();
        }

        /// <summary>
        /// Writes each dirty row's iSelected through SetSectionState and keeps going after a
        /// failure. It returns false if any write failed, and true when nothing is dirty or the
        /// list is empty. iDirty stays 1 afterwards, so a later call writes those rows again.
        /// </summary>
        private bool SaveDirtySectionsState()
        {
            bool bRet = true;

            foreach (SectionCode sc in this.aSectionCode)
            {
                if (sc.iDirty == 1)
                {
                    if (!GlobalVars.dbi.SetSectionState(sc.iUniqueID, sc.iSelected))
                    {
                        bRet = false;
                    }
                }
            }

            return bRet;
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
        /// Designer layout for a 320 by 190 client area with the list at (13, 16); the constructor
        /// then resizes the list and moves the checkbox for 240- and 480-wide screens.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuItemBack = new System.Windows.Forms.MenuItem();
            this.menuItemSelect = new System.Windows.Forms.MenuItem();
            this.lstLine = new System.Windows.Forms.ListBox();
            this.chkSync = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuItemBack);
            this.mainMenu1.MenuItems.Add(this.menuItemSelect);
            // 
            // mnuItemBack
            // 
            this.mnuItemBack.Text = "Back";
            this.mnuItemBack.Click += new System.EventHandler(this.mnuItemBack_Click);
            // 
            // menuItemSelect
            // 
            this.menuItemSelect.Text = "Select";
            this.menuItemSelect.Click += new System.EventHandler(this.menuItemSelect_Click);
            // 
            // lstLine
            // 
            this.lstLine.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.lstLine.Location = new System.Drawing.Point(13, 16);
            this.lstLine.Name = "lstLine";
            this.lstLine.Size = new System.Drawing.Size(279, 135);
            this.lstLine.TabIndex = 10;
            // 
            // chkSync
            // 
            this.chkSync.Location = new System.Drawing.Point(102, 157);
            this.chkSync.Name = "chkSync";
            this.chkSync.Size = new System.Drawing.Size(100, 20);
            this.chkSync.TabIndex = 11;
            this.chkSync.Text = "Synchronize";
            // 
            // frmChooseSections
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(320, 190);
            this.ControlBox = false;
            this.Controls.Add(this.chkSync);
            this.Controls.Add(this.lstLine);
            this.Menu = this.mainMenu1;
            this.Name = "frmChooseSections";
            this.Text = "Choose Sections";
            this.Load += new System.EventHandler(this.frmChooseSections_Load);
            this.ResumeLayout(false);
        }
    }
}
