/*
 * Runs the main screen of a handheld client that syncs meter install records with a web server and
 * uploads finished ones. At construction it checks the clock, binds the shared db object in
 * GlobalVars.dbi and, if the database exists, loads stored settings into Globals before enabling
 * the buttons. The sync buttons pull changed config lists and account rows through SyncClass,
 * asking only for records newer than the highest local stamp. The upload button posts completed or
 * skipped Account rows, maps each reply to a new local status, then posts and deletes matching
 * images. Enter Installs decides whether to open a built-in, Bluetooth or serial GPS before
 * showing the installs form, and Exit closes that GPS before closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.IO;
using System.Net;
using System.Threading;

namespace FenreBex
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Form-level message text, caption and button choice shared by CheckDatabaseExists,
        /// btnEnterInstalls_Click and btnUploadInstalls_Click; the sync and port methods declare
        /// locals with the same names, which hide these fields inside those methods.
        /// </summary>
        string sMessage;
        string sCaption;
        MessageBoxButtons buttons;
        
      
        
        /// <summary>
        /// Order matters here: the GPS globals are reset first, the clock is checked before any
        /// database work, and settings are loaded only after ConnectDB so that the Setting table
        /// can be queried.
        /// </summary>
        public frmMain()
        {
            string sErrMess = "";
            int iErrCode = 0;
      
            InitializeComponent();
            // Clearing the shared serial GPS object makes btnEnterInstalls_Click build a fresh
            // IonGPS from the settings loaded below on its first use.
            Globals.gps = null;

            // For a built-in receiver the cached device state and position are cleared and a new
            // Gps object is created; OpenBuiltInGPS later attaches the handlers that refill these
            // two values.
            if (Globals.bGPSBuiltIn)
            {
                Globals.device = null;
                Globals.position = null;
                Globals.msgps = new Microsoft.WindowsMobile.Samples.Location.Gps();
            }
            else
            {                 
                Globals.gps = null;
            }
            
            // Check Real Time Clock
            Int32 iYear;
            // The year is read as a four-digit string and converted, so a clock reading 2021
            // yields 2021 and fails the check below.
            try
            {
                iYear = Convert.ToInt32(System.DateTime.Now.ToString("yyyy"));
            }
            catch (System.NullReferenceException)
            {
                // A failed read is turned into -1 so that it falls below the threshold and is
                // treated the same as an unset clock.
                iYear = -1;
            }
            
            // Any year before 2022, such as a clock reset to 2003 after a battery loss, stops
            // start-up: the user is told where to fix it and the form is closed before the
            // database is touched.
            if (iYear < 2022)
            {
                MessageBox.Show("System clock is not set properly.  Please fix in Settings, Clocks & Alarms, Time");
                this.Close();
                return;
            }            

            // The db object has to exist before CheckDatabaseExists, because that method calls
            // DoesDatabaseExist on GlobalVars.dbi.
            CreateDBReference();
            // With no database every sync, upload and install button is disabled, as is the
            // Installs menu, and only Settings and Exit stay usable for this run; the user has to
            // restart once frmSettings has set things up.
            if (CheckDatabaseExists() == true)
            {
                btnEnterInstalls.Enabled = true;
                btnChooseInstalls.Enabled = true;
                btnSyncAccounts.Enabled = true;
                btnSyncSections.Enabled = true;
                btnUploadInstalls.Enabled = true;
                mnuInstalls.Enabled = true;

                // A failed connection is only reported; start-up carries on and the settings reads
                // below then take their fallback values.
                if (!GlobalVars.dbi.ConnectDB(ref sErrMess, ref iErrCode))
                {
                    MessageBox.Show("Could not not open database");
                }

                // Globals.RefreshSettings and LoadMeterModelTable run after this read, so they see
                // the site, login and GPS values just loaded.
                if (!RetrieveGlobalSettings())
                {
                    MessageBox.Show("Failed to retrieve login settings");
                }
                Globals.RefreshSettings();
                Globals.LoadMeterModelTable();                        
            }
            else
            {
                btnEnterInstalls.Enabled = false;
                btnChooseInstalls.Enabled = false;
                btnSyncAccounts.Enabled = false;
                btnSyncSections.Enabled = false;
                btnUploadInstalls.Enabled = false;
                mnuInstalls.Enabled = false;
            }

            // This call allows communication to the HTTPS server.
            System.Net.ServicePointManager.CertificatePolicy = new TrustAllCerticatePolicy();
        }

        /// <summary>
        /// Reads each stored setting from the Setting table by its SettingID and copies the value
        /// into Globals or GlobalVars. Each row's text is taken from the Code column. A missing
        /// row, or text that does not convert to a number, falls back to a default: empty strings
        /// for site, login and password, section 0, false for every flag, port "None" and baud
        /// 4800. bResult is never changed, so the caller receives true.
        /// </summary>
        private Boolean RetrieveGlobalSettings()
        {
            Boolean bResult = true;
            int iErrorCode = 0;
            String sTableName = "Setting";
            String sWhere;
            string sValueDescr = "Code";
            String sValue = "";
            String sMessage = "";

            // The WHERE clause is built from the enum's integer value, giving text of the form
            // "SettingID = n".
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingIDSiteID;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                Globals.sSiteID = sValue;
            }
            else
            {
                Globals.sSiteID = "";
            }

            sWhere = "SettingID = " + (int)db.eSettingID.eSettingLogin;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                Globals.sLogin = sValue;
            }
            else
            {
                Globals.sLogin = "";
            }

            sWhere = "SettingID = " + (int)db.eSettingID.eSettingPassword;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                Globals.sPassword = sValue;
            }
            else
            {
                Globals.sPassword = "";
            }

            // The current section is stored as text; text that does not convert to a number, for
            // example an empty value, becomes section 0.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingCurrentSection;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                try
                {
                   GlobalVars.iCurrentSectionID = Convert.ToInt32(sValue);
                }
                catch (Exception)
                {
                    GlobalVars.iCurrentSectionID = 0;
                }
            }
            else
            {
                GlobalVars.iCurrentSectionID = 0;
            }

            Int32 iValue = 0;
            // Flags are stored as numbers and only the value 1 means true; 0, 2 or non-numeric
            // text all give false.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingGPSEnabled;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                try
                {
                    iValue = Convert.ToInt32(sValue);
                    Globals.bGPSEnabled = (iValue == 1) ? true : false;
                }
                catch (Exception)
                {
                    Globals.bGPSEnabled = false;
                }
            }
            else
            {
                Globals.bGPSEnabled = false;
            }

            iValue = 0;
            // This flag decides in btnEnterInstalls_Click whether the user is asked before the GPS
            // port is opened; a false value means the port is opened without a prompt.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingGPSGPSisBluetooth;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                try
                {
                    iValue = Convert.ToInt32(sValue);
                    Globals.bGPSIsBluetooth = (iValue == 1) ? true : false;
                }
                catch (Exception)
                {
                    Globals.bGPSIsBluetooth = false;
                }
            }
            else
            {
                Globals.bGPSIsBluetooth = false;
            }

            // The port name is passed unchanged to the IonGPS constructor; "None" is used when the
            // row cannot be read.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingGPSCommPort;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                Globals.sGPSCommPort = sValue;
            }
            else
            {
                Globals.sGPSCommPort = "None";
            }

            // The default baud is preset in sValue before the lookup, and 4800 is also used when
            // the lookup fails.
            sValue = "4800";
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingGPSBaud;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                Globals.iGPSBaud = Convert.ToInt32(sValue);
            }
            else
            {
                Globals.iGPSBaud = 4800;
            }

            iValue = 0;
            // Same 1-means-true rule as the GPS flags, stored in Globals.bRtoLReading.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingRtoLReading;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                try
                {
                    iValue = Convert.ToInt32(sValue);
                    Globals.bRtoLReading = (iValue == 1) ? true : false;
                }
                catch (Exception)
                {
                    Globals.bRtoLReading = false;
                }
            }
            else
            {
                Globals.bRtoLReading = false;
            }

            iValue = 0;
            // Same 1-means-true rule, stored in Globals.bShowAllSections.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingShowAllSections;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                try
                {
                    iValue = Convert.ToInt32(sValue);
                    Globals.bShowAllSections = (iValue == 1) ? true : false;
                }
                catch (Exception)
                {
                    Globals.bShowAllSections = false;
                }
            }
            else
            {
                Globals.bShowAllSections = false;
            }

            iValue = 0;
            // Same 1-means-true rule, stored in Globals.bDefaultNewReadingToZero.
            sWhere = "SettingID = " + (int)db.eSettingID.eSettingDefaultNewReadtoZero;
            if (GlobalVars.dbi.SelectReturnStringCol(sTableName, sWhere, sValueDescr, ref sValue, ref sMessage, ref iErrorCode))
            {
                try
                {
                    iValue = Convert.ToInt32(sValue);
                    Globals.bDefaultNewReadingToZero = (iValue == 1) ? true : false;
                }
                catch (Exception)
                {
                    Globals.bDefaultNewReadingToZero = false;
                }
            }
            else
            {
                Globals.bDefaultNewReadingToZero = false;
            }           

            return bResult;
        }

        /// <summary>
        /// Builds the shared db object from the configured folder and file name; every other method
        /// in this form reaches the database through GlobalVars.dbi, so this has to run first.
        /// </summary>
        private void CreateDBReference()
        {
            // This class will test, create, destroy, attach to the DB
            GlobalVars.dbi = new db(Definitions.defDatabaseFolder, Definitions.defDatabaseName);
        }

        /// <summary>
        /// Returns true only when the database file already exists. When it does not, the user can
        /// open frmSettings to enter login parameters or decline, which calls Application.Exit.
        /// Both paths return false, so the constructor disables the sync and install buttons for
        /// this run.
        /// </summary>
        private Boolean CheckDatabaseExists()
        {
            if (GlobalVars.dbi.DoesDatabaseExist() == false)
            {
                sMessage = "A does not exist and needs to be created.\nCreate Now?";
                sCaption = "Database Need to be created";

                buttons = MessageBoxButtons.YesNo;
                DialogResult result;

                // Displays the MessageBox.
                result = MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Asterisk,
                     MessageBoxDefaultButton.Button1);

                // Show a settings dialog to set the login parameters
                if (result == DialogResult.Yes)
                {
                    // No database and user wants to create.   Bring up the login settings
                    frmSettings fc = new frmSettings();
                    // Shown modally, so the method does not return until the settings dialog is
                    // closed.
                    fc.ShowDialog();
                }
                else
                {
                    // Application.Exit only asks the message loop to stop, so the method still
                    // returns false and the constructor finishes disabling the buttons.
                    Application.Exit();
                }          
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the settings dialog modally; this menu item is never disabled, so settings can
        /// still be changed when no database exists.
        /// </summary>
        private void mnuSettings_Click(object sender, EventArgs e)
        {
            frmSettings f2 = new frmSettings();
            f2.ShowDialog();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
        }        

         /// <summary>
         /// The handler is named for installs, but its button is labelled Choose Sections and it
         /// opens frmChooseSections modally.
         /// </summary>
         private void btnChooseInstalls_Click(object sender, EventArgs e)
        {
            frmChooseSections f = new frmChooseSections();
            f.ShowDialog();
        }

         /// <summary>
         /// Prepares GPS before showing the installs form. The IonGPS object is created once from
         /// the loaded settings. A stored refusal is offered a retry, and the port is opened only
         /// when GPS is enabled and not refused. Example: with GPS enabled, Bluetooth set and an
         /// earlier refusal, the user first sees Retry, and after Yes also sees Connect.
         /// frmInstalls is shown whether or not the GPS opened.
         /// </summary>
         private void btnEnterInstalls_Click(object sender, EventArgs e)
        {
            DialogResult result;
            Boolean bOpenGPSPort = false;
                          
            // The port name, Bluetooth flag and baud rate come from RetrieveGlobalSettings, so
            // later changes to these settings only reach a new IonGPS object, such as the one
            // OpenPort creates.
            if (Globals.gps == null)
            {
                Globals.gps = new IonCE_CS_Common.IonGPS(Globals.sGPSCommPort, Globals.bGPSIsBluetooth, Globals.iGPSBaud);
            }
           

            // bGPSOpenDeclined persists in Globals across visits; answering Yes clears it so the
            // Bluetooth prompt further down can appear again.
            if (Globals.bGPSOpenDeclined == true)
            {
                // User declined connection to Bluetooth earlier.   Ask again
                buttons = MessageBoxButtons.YesNo;
                result = MessageBox.Show("Retry connection to GPS?", "Retry GPS Connection",
                    buttons, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Yes)
                {
                    Globals.bGPSOpenDeclined = false;
                }
                else
                {
                    Globals.bGPSOpenDeclined = true;
                }
            }

            // User repaired an error regarding the GPS port.  Closed because of error. Reopen.   
            if (Globals.gps.bPortOpen == false)
            {
                // Since this is bluetooth, the port will probably not be open, unless the user has already
                // got to the coordinates in the past.   Check the user's settings.   If enabled, and bluetooth
                // is true, show a prompt to get permission to open the port.   If yes, open it and close it
                // on existing from the installs screen.
                if ((Globals.bGPSEnabled == true) && (Globals.bGPSIsBluetooth == true) && (Globals.bGPSOpenDeclined == false))
                {
                    // This branch is reached only for an enabled Bluetooth GPS that has not been
                    // refused; answering No stores the refusal so later visits start with the
                    // Retry question.
                    buttons = MessageBoxButtons.YesNo;
                    result = MessageBox.Show("Connect to Bluetooth GPS?", "GPS Connection",
                    buttons, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
                    if (result == DialogResult.Yes)
                    {
                        bOpenGPSPort = true;
                    }
                    else
                    {
                        bOpenGPSPort = false;
                        Globals.bGPSOpenDeclined = true;
                    }
                }

                // If user has GPS enabled, and it's NOT bluetooth, just open the port.   USB serial has no user delays
                // or prompts.
                if ((Globals.bGPSEnabled == true) && (Globals.bGPSIsBluetooth == false))
                {
                    // Serial GPS needs no prompt, so the open is requested on every visit that
                    // finds the port closed.
                    bOpenGPSPort = true;
                }

                if (bOpenGPSPort == true)
                {
                    // Note that the user is NOT eternally declining to connect.    This might trigger another
                    // prompt.   This is ok.  On exiting, the port will get closed.
                    if (Globals.bGPSBuiltIn == true)
                    {
                        // With a built-in receiver the Gps object is opened instead of the IonGPS
                        // serial port; because OpenBuiltInGPS returns true, this failure branch is
                        // not reached from the code shown.
                        if (OpenBuiltInGPS() == false)
                        {
                            buttons = MessageBoxButtons.OK;
                            result = MessageBox.Show("Failed to Connect to Bluetooth GPS.  GPS Disabled.", "Connection needed",
                                buttons, MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                            // A failed open is stored as a refusal, so the next visit asks Retry
                            // before trying again.
                            Globals.bGPSOpenDeclined = true;
                        }
                    }
                    else
                    {
                        // OpenPort replaces Globals.gps with a new IonGPS before opening it and
                        // shows its own error box before this one.
                        if (OpenPort() == false)
                        {
                            buttons = MessageBoxButtons.OK;
                            result = MessageBox.Show("Failed to Connect to Bluetooth GPS.  GPS Disabled.", "Connection needed",
                                buttons, MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                            Globals.bGPSOpenDeclined = true;
                        }
                    }
                }
            }


            // The installs form opens whether or not a GPS connection was made.
            frmInstalls fc = new frmInstalls();
            fc.ShowDialog();
        }

         /// <summary>
         /// Opens the installs form directly, without the GPS checks that btnEnterInstalls_Click
         /// performs.
         /// </summary>
         private void mnuInstalls_Click(object sender, EventArgs e)
         {
             
             frmInstalls fc = new frmInstalls();
             fc.ShowDialog();
         }

         /// <summary>
         /// Asks the user to connect the device before a server exchange; callers stop on Cancel
         /// and go on with OK.
         /// </summary>
         private DialogResult PromptConnection()
         {
             DialogResult result;

             buttons = MessageBoxButtons.OKCancel;
             result = MessageBox.Show("Connect the device to the computer and wait for a connection.", "Connection needed",
                 buttons, MessageBoxIcon.Asterisk,
                 MessageBoxDefaultButton.Button1);
             // Repaints the form, so the area under the closed message box is redrawn before the
             // wait cursor and the network work begin.
             this.Refresh();    // Refresh form after return from message box
             return result;
         }

         /// <summary>
         /// Pulls one config list from the server and merges it into the local Config table. The
         /// steps run in a fixed order: find the newest local stamp for this ConfigID, build the
         /// request with that stamp, send it, parse the XML, then apply the rows. The first step
         /// that fails resets the cursor, shows its message and returns false. On success the two
         /// counts hold the rows changed and added by ParseXMLConfig.
         /// </summary>
         private Boolean SyncConfigID(Int32 iConfigID, ref Int32 iCountUpdated, ref Int32 iCountAdded)
         {
             Boolean bResult = true;
             String sMessage;
             String sCaption;
             MessageBoxButtons buttons;
                          
             Int32 iErrCode = 0;
             String sErrMessage="";
             String sResults="";
             String sWhere;
             String sSearchWord = "";

             // The counts are zeroed on entry, so the caller must add them to its running totals
             // after each call instead of passing totals in.
             iCountUpdated = 0;
             iCountAdded = 0;

             SyncClass SCConfig = new SyncClass();
             sWhere = "ConfigID = " + iConfigID.ToString();
             
             // Get the highest timestamp existing in the table.  We'll ask the server for anything
             // later than this timestamp.
             bResult = GlobalVars.dbi.SelectMaxStampUpdate("Config", sWhere, ref sSearchWord, ref sErrMessage, ref iErrCode);
             // Without a maximum stamp there is no lower bound for the request, so the sync for
             // this list stops here.
             if (bResult == false)
             {
                 System.Windows.Forms.Cursor.Current = Cursors.Default;
                 sMessage = "Failed to determine Max TimeStamp";
                 sCaption = "Sync Sections Click";
                 buttons = MessageBoxButtons.OK;
                 MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                 return bResult;
             }

             // The stamp found above is sent as the search word, and the ConfigID as text picks
             // which list the server returns.
             bResult = SCConfig.AssembleRequest(SyncClass.eSyncActions.eSAConfigList, sSearchWord, iConfigID.ToString(),"","");
             if (bResult == false)
             {
                 System.Windows.Forms.Cursor.Current = Cursors.Default;
                 sMessage = "Failed to assemble web request";
                 sCaption = "Sync Sections Click";
                 buttons = MessageBoxButtons.OK;
                 MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                 return bResult;
             }

             bResult = SCConfig.MakeRequest(ref sErrMessage, ref iErrCode);
             if (bResult == false)
             {
                 System.Windows.Forms.Cursor.Current = Cursors.Default;
                 sMessage = sErrMessage;
                 sCaption = "Failed to make web request";
                 buttons = MessageBoxButtons.OK;
                 MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                 return bResult;
             }

             // The XML is parsed into SCConfig here; ParseXMLConfig then reads the parsed result
             // from that same object, so the two calls must stay in this order.
             bResult = SCConfig.ParseXML(ref sResults, ref sErrMessage, ref iErrCode);
             if (bResult == false)
             {
                 System.Windows.Forms.Cursor.Current = Cursors.Default;
                 sMessage = sErrMessage;
                 sCaption = "Failed to parse web response";
                 buttons = MessageBoxButtons.OK;
                 MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                 return bResult;
             }

             bResult = SCConfig.ParseXMLConfig(ref sErrMessage, ref iErrCode, ref iCountUpdated, ref iCountAdded);
             if (bResult == false)
             {
                 System.Windows.Forms.Cursor.Current = Cursors.Default;
                 sMessage = sErrMessage;
                 sCaption = "Failed to parse web response";
                 buttons = MessageBoxButtons.OK;
                 MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                 return bResult;
             }

              return bResult;
         }
         


         /// <summary>
         /// Syncs five config lists in a fixed order, starting with sections and then resolutions,
         /// skip reasons, extra items and extra services. It adds each list's counts to running
         /// totals and reports the sum at the end. Example: sections giving 2 updated and 3 added,
         /// then resolutions giving 0 and 1, give totals of 2 and 4. A failed list stops the lists
         /// after it, and SyncConfigID has already shown that failure.
         /// </summary>
         private void btnSyncSections_Click(object sender, EventArgs e)
         {
             Boolean bResult = true;
             Int32 iCountUpdated = 0, iCountAdded = 0;
             Int32 iCountUpdatedTotal, iCountAddedTotal;
             String sMessage;
             String sCaption;
             MessageBoxButtons buttons;

             iCountUpdatedTotal = 0;
             iCountAddedTotal = 0;

             // Connect, get the list of all installers from the server.
             DialogResult result = PromptConnection();
             // Cancel leaves before any network work and before the wait cursor is set.
             if (result == DialogResult.Cancel)
             {
                 return;
             }

             // The wait cursor stays up across all five lists and is reset before the totals are
             // shown.
             System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;


             // Now update the other config lists - but void the update if a recent update has occurred
             bResult = SyncConfigID(Globals.iConfigIDSection, ref iCountUpdated, ref iCountAdded);
             if (bResult == false)
             {
                 return;
             }
             // Each SyncConfigID call zeroes its counts, so they are added to the totals here
             // before the next call overwrites them.
             iCountUpdatedTotal = iCountUpdatedTotal + iCountUpdated;
             iCountAddedTotal = iCountAddedTotal + iCountAdded;

             bResult = SyncConfigID(Globals.iConfigIDMeterResolution, ref iCountUpdated, ref iCountAdded);
             if (bResult == false)
             {
                 return;
             }
             iCountUpdatedTotal = iCountUpdatedTotal + iCountUpdated;
             iCountAddedTotal = iCountAddedTotal + iCountAdded;

             bResult = SyncConfigID(Globals.iConfigIDSkipReason, ref iCountUpdated, ref iCountAdded);
             if (bResult == false)
             {
                 return;
             }
             iCountUpdatedTotal = iCountUpdatedTotal + iCountUpdated;
             iCountAddedTotal = iCountAddedTotal + iCountAdded;


             bResult = SyncConfigID(Globals.iConfigIDXtraItems, ref iCountUpdated, ref iCountAdded);
             if (bResult == false)
             {
                 return;
             }
            iCountUpdatedTotal = iCountUpdatedTotal + iCountUpdated;
            iCountAddedTotal = iCountAddedTotal + iCountAdded;

             bResult = SyncConfigID(Globals.iConfigIDXtraServices, ref iCountUpdated, ref iCountAdded);
             if (bResult == false)
             {
                 return;
             }
             iCountUpdatedTotal = iCountUpdatedTotal + iCountUpdated;
             iCountAddedTotal = iCountAddedTotal + iCountAdded;

             // Report the Total results
             System.Windows.Forms.Cursor.Current = Cursors.Default;
             sMessage = string.Format("Updated: {0}\nAdded: {1}", iCountUpdatedTotal, iCountAddedTotal);
             sCaption = "Sync finished.";
             buttons = MessageBoxButtons.OK;
             MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

         }


         
         /// <summary>
         /// Runs the same stamp, request, send, parse and apply steps as SyncConfigID, but for the
         /// Account rows of one section. It shows no messages itself: each failing step replaces
         /// sErrMessage with fixed text and returns false so the caller can report it under the
         /// section ID. Only the final step keeps the parser's own detail, appended after its
         /// prefix.
         /// </summary>
         private Boolean SyncAccountForASection(Int32 iUniqueIDForSection, ref String sErrMessage, ref Int32 iErrCode, ref Int32 iCountUpdated, ref Int32 iCountAdded)
        {
            Boolean bResult = true;
            iErrCode = 0;
            sErrMessage = "";
            String sResults = "";
            String sWhere;
            String sSearchWord="";
             

            SyncClass SCAccount = new SyncClass();
            // Stamps are compared only among this section's accounts, so each section gets its own
            // "changed since" point.
            sWhere = "SectionID = " + iUniqueIDForSection.ToString();

            // Get the highest timestamp existing in the table.  We'll ask the server for anything
            // later than this timestamp.
            bResult = GlobalVars.dbi.SelectMaxStampUpdate("Account", sWhere, ref sSearchWord, ref sErrMessage, ref iErrCode);
            // Any detail from SelectMaxStampUpdate is replaced here by fixed text, and iErrCode
            // keeps whatever that call set.
            if (bResult == false)
            {
                sErrMessage = "Failed to determine Max TimeStamp";
                return bResult;
            }

            bResult = SCAccount.AssembleRequest(SyncClass.eSyncActions.eSAAccountList, sSearchWord, iUniqueIDForSection.ToString(), "", "");
            if (bResult == false)
            {
                sErrMessage = "Failed to assemble web request";
                return bResult;
            }

            bResult = SCAccount.MakeRequest(ref sErrMessage, ref iErrCode);
            if (bResult == false)
            {
                sErrMessage = "Failed to request web data";
                return bResult;
            }

            bResult = SCAccount.ParseXML(ref sResults, ref sErrMessage, ref iErrCode);
            if (bResult == false)
            {
                sErrMessage = "Failed to parse XML Document";
                return bResult;
            }

            // The update and add counts are passed through to ParseXMLAccount; this method does
            // not zero them, unlike SyncConfigID.
            bResult = SCAccount.ParseXMLAccount(ref sErrMessage, ref iErrCode, ref iCountUpdated, ref iCountAdded);
            if (bResult == false)
            {
                // The parser's message is appended rather than replaced, so the user sees both the
                // stage and the parser's detail.
                sErrMessage = "Failed to traverse parse accounts from XML data:" + sErrMessage;
                return bResult;
            }


            return bResult;
        }

        /// <summary>
        /// Walks the locally stored sections and syncs the accounts of each one from the server. A
        /// section whose sync fails gets its own message box, captioned with its ID, and the loop
        /// moves on to the next section. The update and add counters pass through every section
        /// call, and their final values are reported once at the end.
        /// </summary>
        private void btnSyncAccounts_Click(object sender, EventArgs e)
        {
            String sMessage;
            String sCaption;
            MessageBoxButtons buttons;
            Int32 iErrCode = 0;
            String sErrMessage="";
            Int32 iCountAdded = 0;
            Int32 iCountUpdated = 0;
        

            DialogResult result;
            String sDatabaseTable = "Config";

            // Loop through the list of sections
            // Get installers for a section
            // Insert or Update each installer into the Account table
            // Record how many updates and new ADDS were performed


            String sWhere = " ConfigID = " + Globals.iConfigIDSection + " and Long1 = 1 and Deleted = 0";
            String sSelect = "UniqueID";

            SqlCeDataReader sqlReader = null;
            Int32 iSectionID = 0;

                        

            // The connection prompt comes before the wait cursor, so the user can still cancel.
            result = PromptConnection();
            if (result == DialogResult.Cancel)
            {
                return;
            }

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;


           
            // Iterate through the list of sections exactly like would be done to retrieve the
            // section list items.
            if (GlobalVars.dbi.SelectReturnReader(sDatabaseTable, sWhere, sSelect, ref sqlReader, ref sErrMessage, ref iErrCode) == true)
            {
                // The reader stays open while each section is synced over the network, and it is
                // closed only after the last row.
                while (sqlReader.Read())
                {
                    // UniqueID of the section row is the SectionID that SyncAccountForASection
                    // uses to filter Account rows.
                    iSectionID = Convert.ToInt32(sqlReader["UniqueID"]);                 
                   
                     bool boolLocalResult = SyncAccountForASection(iSectionID, ref sErrMessage, ref iErrCode, ref iCountUpdated, ref iCountAdded);

                     if (boolLocalResult == false)
                     {
                        // Failed to sync one of the installers, but keep going examining the other accounts for a possible update
                        sMessage = sErrMessage;
                        sCaption = "SectionID:" + iSectionID.ToString();

                        buttons = MessageBoxButtons.OK;
                        MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    }   // if boolLocalResult   
                }

                // The reader is closed only on the success branch; if SelectReturnReader fails,
                // the loop is skipped and the summary still shows, with counts of zero.
                sqlReader.Close();
                sqlReader.Dispose();
            }
            
            sMessage = string.Format("Updated: {0}\nAdded: {1}", iCountUpdated, iCountAdded);
            sCaption="Sync section finished.";
            buttons = MessageBoxButtons.OK;
            MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
          
         
            
            System.Windows.Forms.Cursor.Current = Cursors.Default;

        }


        /// <summary>
        /// Opens the external GPS port. A new IonGPS is always built from the current port,
        /// Bluetooth and baud settings, replacing whatever object Globals.gps held. On failure the
        /// reason from OpenGPSPort is shown and false is returned. Callers treat false as a
        /// refusal.
        /// </summary>
        private bool OpenPort()
        {
            String sMessage;
            String sCaption;
            String sErrMessage = "";
            Boolean bResult = true;
            MessageBoxButtons buttons;

            
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                       

            // Rebuilding the object here means a port, Bluetooth or baud change made after the
            // first visit still takes effect on the next open.
            Globals.gps = new IonCE_CS_Common.IonGPS(Globals.sGPSCommPort, Globals.bGPSIsBluetooth, Globals.iGPSBaud);
            if (Globals.gps.OpenGPSPort(ref sErrMessage) == false)
            {
                sMessage = "Failed to open GPS port: " + sErrMessage;
                sCaption = "Open GPS";
                buttons = MessageBoxButtons.OK;
                MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                bResult = false;
            }


            System.Windows.Forms.Cursor.Current = Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Closes the external GPS port if an IonGPS object exists; with none it returns true
        /// straight away, since nothing was opened. A failed close is shown with the library's
        /// reason and gives false.
        /// </summary>
        private bool ClosePort()
        {
            Boolean bResult = true;
            // Globals.gps is null until the first Enter Installs visit, so exiting before that
            // reaches this early return.
            if (Globals.gps == null)
            {
                return true;
            }
            String sMessage;
            String sCaption;
            String sErrMessage = "";
            MessageBoxButtons buttons;
                       

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            if (Globals.gps.CloseGPSPort(ref sErrMessage) == false)
            {
                sMessage = "Failed to close GPS port: " + sErrMessage;
                sCaption = "Close GPS";
                buttons = MessageBoxButtons.OK;
                MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                bResult = false;
            }

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Attaches the state and location handlers to the built-in Gps object and opens it if it
        /// is not already open. The method returns true in every path, so callers never see a
        /// failure from it.
        /// </summary>
        private bool OpenBuiltInGPS()
        {
            Boolean bResult = true;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                                   
            // Removing each handler before adding it keeps exactly one registration per event,
            // however many times this method runs; without the removal, each visit would add
            // another copy and every update would be handled several times.
            Globals.msgps.DeviceStateChanged -= new Microsoft.WindowsMobile.Samples.Location.DeviceStateChangedEventHandler(gps_DeviceStateChanged);
            Globals.msgps.LocationChanged -= new Microsoft.WindowsMobile.Samples.Location.LocationChangedEventHandler(gps_LocationChanged);
            Globals.msgps.DeviceStateChanged += new Microsoft.WindowsMobile.Samples.Location.DeviceStateChangedEventHandler(gps_DeviceStateChanged);
            Globals.msgps.LocationChanged += new Microsoft.WindowsMobile.Samples.Location.LocationChangedEventHandler(gps_LocationChanged);

            // Open is skipped when the device is already open, so repeat visits to Enter Installs
            // do not reopen it.
            if (Globals.msgps.Opened == false)
            {
                Globals.msgps.Open();
            }

            System.Windows.Forms.Cursor.Current = Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Closes the built-in Gps object only if it is open, so it can be called on exit even when
        /// no GPS was ever used.
        /// </summary>
        private bool CloseBuiltInGPS()
        {
            Boolean bResult = true;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            if (Globals.msgps.Opened == true)
            {
                Globals.msgps.Close();
            }
            System.Windows.Forms.Cursor.Current = Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Uploads every Account row marked complete or skipped. For each row it fills a reused
        /// UpdateInstall object, posts it, and sets a new local status from the reply. It then
        /// posts each image file whose name starts with the row's 8-digit ID and deletes the file
        /// once its post succeeds. Failed requests and bad replies only raise the failure count and
        /// the loop goes on. A failure to assemble the post, or a missing image folder, ends the
        /// whole run.
        /// </summary>
        private void btnUploadInstalls_Click(object sender, EventArgs e)
        {
            Boolean bOk = true;
            Int32 iErrCode = 0;
            Int32 iCountSuccess = 0;
            Int32 iCountFail = 0;
            String sDatabaseTable = "Account";
            // Only rows with one of the two "marked" statuses and Deleted = 0 are sent; after a
            // successful upload their status changes, so they are not picked up again on the next
            // run.
            String sWhere = string.Format("Status in ({0},{1}) and Deleted = 0 ", (int)db.eStatusID.eStatusMarkComplete, (int)db.eStatusID.eStatusMarkSkipped);
            String sSelect = "UniqueID, NewMeterSN, MeterSN, NewAMRSN, AMRSN, NewRouteID, RouteiD, NewMeterResolutionID, NewReading, OldReading, Status, InstallerID, stamp_status_change, DeviceTypeID, Latitude, Longitude, ExtraServices, ExtraItems, SkipNotes, SkipReasonID";
            SqlCeDataReader sqlReader = null;
            String sResults = "";
            String sUniqueIDForSearch;
            String sFilenameFull;
            String sImageUniqueID="";
            String sErrMessage="";
            String[] sImageFiles;

            try
            {
                // The image folder is listed once before the prompt only to prove that it exists;
                // it is listed again for each row because uploaded images are deleted along the
                // way.
                sImageFiles = Directory.GetFiles(Globals.sImageFolder);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid Image Directory: " + Globals.sImageFolder +
                "\nCreate this folder.");
                return;
            }

            DialogResult result = PromptConnection();
            if(result == DialogResult.Cancel)
            {
                return;
            }
            // A single UpdateInstall and a single SyncClass are reused for every row, and each
            // field is overwritten from the current row before the post is built.
            UpdateInstall UpdateInstall = new UpdateInstall();
            SyncClass SCUpdate = new SyncClass();

            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            // A false result from the select is reported as "nothing to upload", which also covers
            // a query that could not run.
            if (GlobalVars.dbi.SelectReturnReader(sDatabaseTable, sWhere, sSelect, ref sqlReader, ref sErrMessage, ref iErrCode) == true)
            {
                
                    while (sqlReader.Read())
                    {      
                        // Every value is read as text and then converted, so a NULL in a numeric
                        // column gives an empty string that Convert.ToInt32 cannot parse.
                        UpdateInstall.iUniqueID = Convert.ToInt32(sqlReader["UniqueID"].ToString());

                        // Not used on CE Client.   Pass a valid InstallerID anyway
                        UpdateInstall.iInstallerID = 0;

                        UpdateInstall.sNewMeterSN = sqlReader["NewMeterSN"].ToString();
                        UpdateInstall.sOldMeterSN = sqlReader["MeterSN"].ToString();

                        UpdateInstall.sNewAMRSN = sqlReader["NewAMRSN"].ToString();
                        UpdateInstall.sOldAMRSN = sqlReader["AMRSN"].ToString();

                        UpdateInstall.sNewRouteID = sqlReader["NewRouteID"].ToString();
                        UpdateInstall.sOldRouteID = sqlReader["RouteID"].ToString();

                        UpdateInstall.iNewMeterResolutionID = Convert.ToInt32(sqlReader["NewMeterResolutionID"].ToString());
                        UpdateInstall.iNewReading = Convert.ToInt32(sqlReader["NewReading"].ToString());
                        UpdateInstall.iOldReading = Convert.ToInt32(sqlReader["OldReading"].ToString());
                        // The original status is kept so that the reply handling below can choose
                        // between the normal and the skip versions of the uploaded status.
                        UpdateInstall.iStatus = Convert.ToInt32(sqlReader["Status"].ToString());

                        UpdateInstall.iInstallerID = Convert.ToInt32(sqlReader["InstallerID"].ToString());

                        // Stamp format is different between servers
                        // 11/20/2008 10:05:00 AM
                        // 179-Feb-20 14:12:00

                        UpdateInstall.iDeviceType=Convert.ToInt32(sqlReader["DeviceTypeID"].ToString());
                        UpdateInstall.sLatitude=sqlReader["Latitude"].ToString();
                        UpdateInstall.sLongitude=sqlReader["Longitude"].ToString();
                        UpdateInstall.sExtraServices=sqlReader["ExtraServices"].ToString();
                        UpdateInstall.sExtraItems = sqlReader["ExtraItems"].ToString();
                        UpdateInstall.sSkipNotes=sqlReader["SkipNotes"].ToString();
                        UpdateInstall.iSkipReasonID=Convert.ToInt32(sqlReader["SkipReasonID"].ToString());


                        // The stamp is parsed with the device's culture and re-emitted with an
                        // unpadded day, so 5 Nov 2008 10:05 AM is sent as 2008-11-5 10:05:00.
                        UpdateInstall.sStampStatusChange = Convert.ToDateTime(sqlReader["stamp_status_change"].ToString()).ToString("yyyy-MM-d HH:mm:ss");

                        // Execute
                        bOk = SCUpdate.AssemblePost(SyncClass.eSyncActions.eSAUpdateInstall, UpdateInstall);
                        // An assembly failure aborts the whole run: the reader is closed and the
                        // summary is not shown.
                        if (bOk == false)
                        {
                            System.Windows.Forms.Cursor.Current = Cursors.Default;
                            sMessage = "Failed to assemble web request.";
                            sCaption = "Update Installs Failure";
                            buttons = MessageBoxButtons.OK;
                            MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            sqlReader.Close();
                            sqlReader.Dispose();
                            return;
                        }

                        // A failed request counts as a failure and skips the reply handling, but
                        // the image upload below still runs for this row.
                        bOk = SCUpdate.MakeRequest(ref sErrMessage, ref iErrCode);
                        if (bOk == false)
                        {
                            // Display error  
                            System.Windows.Forms.Cursor.Current = Cursors.Default;
                            sMessage = "Failed to complete request: " + sErrMessage;
                            sCaption = "Update Installs Failure";
                            buttons = MessageBoxButtons.OK;
                            MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                            iCountFail++;
                            // Don't break out.   Evaluate rest of the records 
                        }
                        else
                        {
                            String sGood;
                                                        
                            bOk = SCUpdate.GetResponse(ref sResults, ref sErrMessage);
                            if (bOk == false)
                            {
                                sMessage = "Failed to obtain to obtain response from post: " + sErrMessage;
                                sCaption = "Update Installs Failure";
                                buttons = MessageBoxButtons.OK;
                                MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                bOk = false;
                                iCountFail++;
                            }
                            else
                            {
                                // Parse the results string here for CE side successful post
                                sGood = (sResults.Length > 0) ? sResults.Substring(0, 1) : "";
                                if (sGood == "!")
                                {
                                    // A rejected record still moves out of the marked statuses, to
                                    // the error status or the skip error status, so it is not sent
                                    // again automatically.
                                    Int32 iNewStatus = (int)db.eStatusID.eStatusUploadedErr;
                                    if (UpdateInstall.iStatus == (int)db.eStatusID.eStatusMarkSkipped)
                                    {
                                        iNewStatus = (int)db.eStatusID.eStatusUploadedSkipErr;
                                    }
                                    if (GlobalVars.dbi.AccountUpdateStatus(UpdateInstall.iUniqueID, iNewStatus, ref sErrMessage, ref iErrCode) == false)
                                    {                                       
                                        System.Windows.Forms.Cursor.Current = Cursors.Default;
                                        sMessage = "Failed to Update Status on Upload Failure: " + sErrMessage;
                                        sCaption = "Upload Install";
                                        buttons = MessageBoxButtons.OK;
                                        MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                    }
                                    // The failure is counted even when the local status update
                                    // above also failed.
                                    iCountFail++;
                                }
                                else if ((sResults.Length > 4) && (sResults.Substring(4, 1) == "#"))
                                {
                                    // Update Local Record for "checked out" to "uploaded"

                                    Int32 iNewStatus = (int)db.eStatusID.eStatusUploadedOK;
                                    if (UpdateInstall.iStatus == (int)db.eStatusID.eStatusMarkSkipped)
                                    {
                                        iNewStatus = (int)db.eStatusID.eStatusUploadedSkipOK;
                                    }
                                    if (GlobalVars.dbi.AccountUpdateStatus(UpdateInstall.iUniqueID, iNewStatus, ref sErrMessage, ref iErrCode) == false)
                                    {                                                                               
                                        System.Windows.Forms.Cursor.Current = Cursors.Default;
                                        sMessage = "Failed to Update Status on Upload Failure: " + sErrMessage;
                                        sCaption = "Upload Install";
                                        buttons = MessageBoxButtons.OK;
                                        MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                    }
                                    iCountSuccess++;
                                }
                                else  // Post contains an entry, but doesn't start with "normal" prefix
                                {
                                    iCountFail++;
                                    bOk = false;
                                }
                            }   // if bOk = GetResponse 
                        }   // if bOk = SCUpdate.MakeRequest

                        // If the update cannot occur   Just try to upload the image
                        // Get all the image files in this direcory
                        sUniqueIDForSearch = UpdateInstall.iUniqueID.ToString("D8");
                        try
                        {
                            sImageFiles = Directory.GetFiles(Globals.sImageFolder);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Invalid Image Directory: " + Globals.sImageFolder);
                            bOk = false;
                            sqlReader.Close();
                            sqlReader.Dispose();
                            return;
                        }

                        foreach (string iFile in sImageFiles)
                        {
                            // Only the last 20 characters of the full path are examined, and their
                            // first 8 are compared with the padded ID; any path shorter than 20
                            // characters is skipped.
                            if (iFile.Length >= 20)
                            {
                                sFilenameFull = iFile.Substring(iFile.Length - 20);
                                sImageUniqueID = sFilenameFull.Substring(0, 8);
                                if (sImageUniqueID == sUniqueIDForSearch)
                                {
                                    sErrMessage = "";
                                    // The final 20 characters are sent as the file name, with the
                                    // fixed description "NoDescr".
                                    bOk = SCUpdate.MakePost(UpdateInstall.iUniqueID, iFile, sFilenameFull, "NoDescr", ref sErrMessage, ref iErrCode);
                                    if (bOk == true)
                                    {
                                        // It's ok to leave this file if the remove fails.  But the errMessage
                                        // needs to come back for the user to see                                                
                                        sErrMessage = "";
                                        // The file is deleted only after its post succeeds, so a
                                        // failed image stays on the device and is tried again on
                                        // the next run that still selects its row.
                                        SCUpdate.RemoveImageFile(iFile, ref sErrMessage);
                                        if (!String.IsNullOrEmpty(sErrMessage))
                                        {
                                            MessageBox.Show(sErrMessage, "Image: " + sFilenameFull);
                                        }
                                    }
                                    else  // .MakePost returned false
                                    {
                                        MessageBox.Show(sErrMessage, "Image: " + sFilenameFull);
                                    }
                                   
                                }   // if sImageUniqueID
                            }   // if iFile.Lengh
                        }   // foreach
                }

                // Reached only after all rows are processed; each early return above closes the
                // reader itself.
                sqlReader.Close();
                sqlReader.Dispose();
                
            }
            else
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                sMessage = "There is nothing to upload.";
                sCaption = "Nothing to Upload";
                buttons = MessageBoxButtons.OK;
                MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return; 
            }    
           
                
           System.Windows.Forms.Cursor.Current = Cursors.Default;

           // Success counts only replies with "#" at index 4; failures add up request errors,
           // reply errors, "!" replies and unrecognised replies.
           sMessage = string.Format("Success Count: {0}\nFailure Count: {1}", iCountSuccess, iCountFail);
           sCaption = "Upload Results";
           buttons = MessageBoxButtons.OK;
           MessageBox.Show(sMessage, sCaption, buttons, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
              

        }

        /// <summary>
        /// The form has no control box, so this button is the way out of the application. A
        /// built-in GPS is closed right away before Application.Exit. Otherwise a worker thread
        /// closes the serial port and then closes the form.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {

            if (Globals.bGPSBuiltIn == true)
            {
                CloseBuiltInGPS();
                Application.Exit();
                return;
            }


            // Close the port - but LAUNCH the close port operation in a 
            // second thread.    The serial port close sometimes takes up to 20 seconds.
            // Don't want the user to have to sit through this waiting.
            Thread CloseSerialThread = new Thread(CloseSerialOnExit);
            // Starting the thread returns at once, so the form stays up until CloseSerialOnExit
            // hands NowClose back to the UI thread.
            CloseSerialThread.Start();

        }

        /// <summary>
        /// Runs on the worker thread started by btnExit_Click. The form is closed whether or not
        /// ClosePort succeeds, since an exception from it is caught and shown first.
        /// </summary>
        private void CloseSerialOnExit()
        {
            try
            {
                ClosePort();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // Default to close.  This should only be reached after the thread is started.
            this.Invoke(new EventHandler(NowClose));
            
        }

        /// <summary>
        /// Runs on the UI thread through Invoke, with the signature EventHandler needs.
        /// </summary>
        private void NowClose(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Keeps the latest fix from the built-in receiver in Globals.position, where other forms
        /// can read it.
        /// </summary>
        protected void gps_LocationChanged(object sender, Microsoft.WindowsMobile.Samples.Location.LocationChangedEventArgs args)
        {
            Globals.position = args.Position;
        }

        /// <summary>
        /// Keeps the latest device state from the built-in receiver in Globals.device.
        /// </summary>
        void gps_DeviceStateChanged(object sender, Microsoft.WindowsMobile.Samples.Location.DeviceStateChangedEventArgs args)
        {
            Globals.device = args.DeviceState;
        }

        // This trust manager class must exist to allow
        // communication with the HTTPS server.
        public class TrustAllCerticatePolicy : System.Net.ICertificatePolicy
        {
            /// <summary>
            /// Installed in the constructor as the process-wide
            /// ServicePointManager.CertificatePolicy, so it is consulted for each HTTPS request
            /// made after start-up.
            /// </summary>
            public TrustAllCerticatePolicy()
            { }

            /// <summary>
            /// Accepts a server certificate only when the problem code is 0, meaning no validation
            /// problem was reported; any nonzero code makes the request fail.
            /// </summary>
            public bool CheckValidationResult(ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest req, int problem)
            {
                return problem == 0;
            }

        }

    }
}
