/*
 * Checks the main window's start-up and the local database layer with xUnit facts. Each fact
 * starts from a fresh folder or database made by Env, builds frmMain directly and reads its
 * private controls through Ui.Field. The start-up facts seed Setting rows, clear some Globals,
 * construct the form and compare the buttons and globals with the stored values. The database
 * facts call the data object in GlobalVars.dbi, whose ref counters keep adding up across calls,
 * and read the rows back with Env.Value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FenreBex.Tests
{
    // The program starts to its main window; Exit closes it
    public class StartTests
    {
        /// <summary>
        /// Checks that all five sync buttons and the mnuInstalls menu item share one enabled state,
        /// so one control out of step fails the fact.
        /// </summary>
        static void AssertButtonsEnabled(frmMain f, bool bEnabled)
        {
            foreach (string sButton in new[] { "btnSyncSections", "btnChooseInstalls", "btnSyncAccounts", "btnEnterInstalls", "btnUploadInstalls" })
                Assert.Equal(bEnabled, Ui.Field<Button>(f, sButton).Enabled);
            Assert.Equal(bEnabled, Ui.Field<MenuItem>(f, "mnuInstalls").Enabled);
        }

        [Fact]
        public void Start_OverExistingDatabase_EnablesButtonsAndLoadsSettings()
        {
            Env.NewDatabase();
            // Setting 1030 set to '1' is what the bShowAllSections assertion relies on, and row
            // 1024 with '102' is what iCurrentSectionID must load as.
            Env.Sql("update Setting set Code = '1' where SettingID = 1030");
            Env.Sql("insert into Setting (SettingID, Code) values (1024, '102')");
            // The login and site are blanked first, so the asserted values can only come from the
            // database read while the form is built, not from an earlier fact.
            Globals.sLogin = Globals.sSiteID = "";
            Globals.dMeterModel.Clear();

            // Constructing frmMain runs the whole start-up, database load included, without
            // showing the form.
            frmMain f = new frmMain();

            AssertButtonsEnabled(f, true);
            Assert.Equal("installer", Globals.sLogin);
            Assert.Equal("1001", Globals.sSiteID);
            Assert.True(Globals.bShowAllSections);
            Assert.Equal(102, GlobalVars.iCurrentSectionID);
            Assert.NotEmpty(Globals.dMeterModel);
        }

        [Fact]
        public void Exit_ClosesTheMainWindow()
        {
            Env.NewDatabase();
            frmMain f = new frmMain();
            // Showing the form gives Exit a live window to close.
            f.Show();

            // Ui.Call invokes the private click handler by its name.
            Ui.Call(f, "btnExit_Click");
            // Disposal may wait on queued window messages, so they are pumped until the form is
            // disposed or ten seconds pass; only the deadline can fail the fact.
            DateTime dtEnd = DateTime.Now.AddSeconds(10);
            while (!f.IsDisposed && DateTime.Now < dtEnd)
                Application.DoEvents();

            Assert.True(f.IsDisposed);
        }
    }

    // The local database and the Settings screen
    public class DatabaseTests
    {
        [Fact]
        public void FirstStart_YesOpensSettings_SaveCreatesTheDatabase_NextStartUsesIt()
        {
            // NewFolder leaves no database, so start-up takes the first-run path: the first dialog
            // is answered Yes and the Settings form that follows is filled and saved from its Save
            // menu.
            string sFolder = Env.NewFolder();
            frmMain f;
            using (new Ui(Ui.Answer(DialogResult.Yes), fs =>
            {
                Ui.Field<TextBox>(fs, "txtLogin").Text = "installer";
                Ui.Field<TextBox>(fs, "txtSiteID").Text = "1001";
                Ui.Field<TextBox>(fs, "txtPassword").Text = "meson";
                Ui.Menu(fs, "Save");
            }))
                f = new frmMain();
            // After that first run the sync buttons stay disabled, yet the database file exists
            // with empty Config, Account and Note tables.
            Assert.False(Ui.Field<Button>(f, "btnSyncSections").Enabled);
            Assert.True(File.Exists(sFolder + Definitions.defDatabaseName));
            foreach (string sTable in new[] { "Config", "Account", "Note" })
                Assert.Equal("0", Env.Value(sTable, "1 = 1", "count(*)"));

            // Login and password are cleared before the second start, so their values must be read
            // back from the file just made.
            Globals.sLogin = Globals.sPassword = "";
            f = new frmMain();
            Assert.True(Ui.Field<Button>(f, "btnSyncSections").Enabled);
            Assert.Equal("meson", Globals.sPassword);
            // A new frmSettings shows the stored login and site, so the saved values reach the
            // Settings form and not only Globals.
            frmSettings fs2 = new frmSettings();
            Assert.Equal("installer", Ui.Field<TextBox>(fs2, "txtLogin").Text);
            Assert.Equal("1001", Ui.Field<TextBox>(fs2, "txtSiteID").Text);
        }

        [Fact]
        public void Settings_ChangedLater_AreKeptAcrossARestart()
        {
            Env.NewDatabase();
            frmMain f = new frmMain();
            // The handler fills the Settings form opened from the menu; the combo gets the string
            // "9600", which start-up later reads as the integer iGPSBaud.
            using (new Ui(fs =>
            {
                Ui.Field<TextBox>(fs, "txtSiteID").Text = "2002";
                Ui.Field<CheckBox>(fs, "chkGPSEnabled").Checked = true;
                Ui.Field<TextBox>(fs, "txtGPSCommPort").Text = "COM4:";
                Ui.Field<ComboBox>(fs, "cmbGPSBaud").SelectedItem = "9600";
                Ui.Field<CheckBox>(fs, "chkRtoLReading").Checked = true;
                Ui.Field<CheckBox>(fs, "chkDefaultNewReadingToZero").Checked = true;
                Ui.Menu(fs, "Save");
            }))
                Ui.Call(f, "mnuSettings_Click");

            // Every setting edited above is reset in Globals and a new frmMain reloads them;
            // bShowAllSections is left alone in the dialog and must load as false.
            Globals.sSiteID = Globals.sGPSCommPort = "";
            Globals.bGPSEnabled = Globals.bRtoLReading = Globals.bDefaultNewReadingToZero = false;
            Globals.iGPSBaud = 0;
            new frmMain();
            Assert.Equal("2002", Globals.sSiteID);
            Assert.True(Globals.bGPSEnabled);
            Assert.Equal("COM4:", Globals.sGPSCommPort);
            Assert.Equal(9600, Globals.iGPSBaud);
            Assert.True(Globals.bRtoLReading);
            Assert.True(Globals.bDefaultNewReadingToZero);
            Assert.False(Globals.bShowAllSections);
            Assert.Equal("1", Env.Value("Setting", "SettingID = 1029", "Code"));
        }

        [Fact]
        public void ConfigAndAccountRows_AreAddedThenUpdated()
        {
            Env.NewDatabase();
            string sErr = "";
            int iErr = 0, iUpdated = 0, iAdded = 0;
            ConfigItemClass ci = new ConfigItemClass();
            ci.iUniqueID = 301;
            ci.iConfigID = 3;
            ci.sDescr = "Dog in yard";
            Assert.True(GlobalVars.dbi.ConfigItemAddorUpdate(ci, ref sErr, ref iErr, ref iUpdated, ref iAdded), sErr);
            // The first call adds row 301 (iAdded 1); this second call with a new text and stamp
            // finds the row and counts an update (iUpdated 1).
            ci.sDescr = "Dog loose";
            ci.sStampUpdated = "2026-12-01 10:00:00";
            Assert.True(GlobalVars.dbi.ConfigItemAddorUpdate(ci, ref sErr, ref iErr, ref iUpdated, ref iAdded), sErr);
            Assert.Equal(1, iAdded);
            Assert.Equal(1, iUpdated);
            Assert.Equal("Dog loose", Env.Value("Config", "UniqueID = 301", "Descr"));

            // The counters are reset because the ref totals carry over from the Config calls.
            iUpdated = iAdded = 0;
            // The account row is seeded directly, so the call below must change its name and
            // section in place and add no second row.
            Env.AddAccount(1001, 101, "Ada Park");
            AccountItemClass ai = new AccountItemClass();
            ai.iUniqueID = 1001;
            ai.sAccountCode = "A-1001";
            ai.sName = "Ada Parker";
            ai.iSectionID = 102;
            Assert.True(GlobalVars.dbi.AccountItemAddorUpdate(ai, ref sErr, ref iErr, ref iUpdated, ref iAdded), sErr);
            Assert.Equal(0, iAdded);
            Assert.Equal(1, iUpdated);
            Assert.Equal("Ada Parker", Env.Value("Account", "UniqueID = 1001", "Name"));
            Assert.Equal("102", Env.Value("Account", "UniqueID = 1001", "SectionID"));
            Assert.Equal("1", Env.Value("Account", "1 = 1", "count(*)"));
        }

        [Fact]
        public void MaxStampUpdate_OfAnEmptyAndOfAFilledTable()
        {
            Env.NewDatabase();
            // sStamp starts as "x", so the next assertion shows that the call overwrites it when
            // Config has no ConfigID 1 rows.
            string sStamp = "x", sErr = "";
            int iErr = 0;
            Assert.True(GlobalVars.dbi.SelectMaxStampUpdate("Config", "ConfigID = 1", ref sStamp, ref sErr, ref iErr), sErr);
            Assert.Equal("", sStamp);

            Env.AddConfig(101, 1, "North", "North section");
            // Row 101 gets its stamp by direct SQL and 102 is added after it; the expected maximum
            // is 101's stamp.
            Env.Sql("update Config set stamp_updated = '2026-12-05 14:30:00' where UniqueID = 101");
            Env.AddConfig(102, 1, "South", "South section");
            Assert.True(GlobalVars.dbi.SelectMaxStampUpdate("Config", "ConfigID = 1", ref sStamp, ref sErr, ref iErr), sErr);
            Assert.Equal("2026-12-05 14:30:00", sStamp);
        }

        [Fact]
        public void TextWithAQuote_IsStoredAsTyped_AndAFailingStatementReportsItsError()
        {
            Env.NewDatabase();
            // Every text here has an apostrophe, which would end a quoted SQL literal; the reads
            // below require it back exactly as given.
            Env.AddConfig(301, 3, "DOG", "Owner's dog");
            Env.AddAccount(1001, 101, "O'Brien");
            string sErr = "";
            int iErr = 0, iUpdated = 0, iAdded = 0;
            Assert.True(GlobalVars.dbi.AccountNoteAddorUpdate("A-1001", 1, "Ring, don't knock", ref sErr, ref iErr, ref iUpdated, ref iAdded), sErr);
            Assert.Equal("Owner's dog", Env.Value("Config", "UniqueID = 301", "Descr"));
            Assert.Equal("O'Brien", Env.Value("Account", "UniqueID = 1001", "Name"));
            Assert.Equal("Ring, don't knock", Env.Value("Note", "AccountCode = 'A-1001'", "Note"));

            // A statement on a table that does not exist returns false and puts the table name
            // into sErr.
            Assert.False(GlobalVars.dbi.ExecuteNonQuery("update Nothing set X = 1", ref sErr, ref iErr));
            Assert.Contains("Nothing", sErr);
        }
    }
}
