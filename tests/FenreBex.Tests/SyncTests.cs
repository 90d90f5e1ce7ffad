/*
 * Runs each sync job end to end: frmMain's buttons are clicked through Ui.Call while a SyncServer
 * on the test folder answers. Results are read from the local database, the server's data file,
 * its recorded installs and its upload folder. Click answers the connect prompt and returns the
 * text of the result box. ChangeOnServer rewrites the server's data file in place, so a second
 * click can show that only the changed rows are updated. The last two facts call SyncClass
 * directly, one parsing a downloaded XML file and one reading the request that AssemblePost
 * builds.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FenreBex.Tests
{
    // The four jobs through SyncClass and db against the sync stand-in
    public class SyncTests
    {
        /// <summary>
        /// Answers one dialog with OK; Click and the upload facts pass it once per expected dialog.
        /// </summary>
        static readonly Action<Form> OK = Ui.Answer(DialogResult.OK);

        // Connect prompt, then the result box; returns the result
        static string Click(frmMain f, string sButton)
        {
            // ui is declared outside the using so its recorded messages can still be read after
            // disposal; index 1 is the result box.
            Ui ui;
            using (ui = new Ui(OK, OK))
                Ui.Call(f, sButton);
            return ui.asMessages[1];
        }

        static void ChangeOnServer(SyncServer srv, string sOld, string sNew)
        {
            // The old text is asserted first, so a typo in the search string fails here instead of
            // leaving the data unchanged and breaking a later count.
            string sData = File.ReadAllText(srv.sDataFile);
            Assert.Contains(sOld, sData);
            File.WriteAllText(srv.sDataFile, sData.Replace(sOld, sNew));
        }

        [Fact]
        public void SyncSections_AddsTheConfigLists_ThenUpdatesJustTheChangedRow()
        {
            string sFolder = Env.NewDatabase();
            frmMain f = new frmMain();
            using (SyncServer srv = new SyncServer(sFolder))
            {
                // The first sync into an empty Config table adds every server row, 13 in all,
                // three of them with ConfigID 1.
                Assert.Equal("Updated: 0\nAdded: 13", Click(f, "btnSyncSections_Click"));
                Assert.Equal("3", Env.Value("Config", "ConfigID = 1", "count(*)"));
                Assert.Equal("Gate locked", Env.Value("Config", "UniqueID = 302", "Descr"));

                // Only row 102's description and stamp change, the stamp moving later, so the next
                // sync must report one update and no additions.
                ChangeOnServer(srv, "\"descr\": \"South section\", \"stamp_updated\": \"2026-11-02 08:00:00\"",
                                    "\"descr\": \"South side\", \"stamp_updated\": \"2026-12-01 07:00:00\"");
                Assert.Equal("Updated: 1\nAdded: 0", Click(f, "btnSyncSections_Click"));
                Assert.Equal("South side", Env.Value("Config", "UniqueID = 102", "Descr"));
            }
        }

        // Synchronize ticks (Config.Long1) of sections 101, 102, 103
        static string Ticks()
        {
            // The three values are joined with spaces, so "1 1 0" means 101 and 102 ticked and 103
            // not.
            return Env.Value("Config", "UniqueID = 101", "Long1") + " " + Env.Value("Config", "UniqueID = 102", "Long1") + " " + Env.Value("Config", "UniqueID = 103", "Long1");
        }

        [Fact]
        public void ChooseSections_SelectStoresTheCurrentSection_BackKeepsTheTicks()
        {
            Env.NewDatabase();
            Env.AddConfig(101, 1, "North", "North section");
            Env.AddConfig(102, 1, "South", "South section");
            Env.AddConfig(103, 1, "East", "East section");
            frmMain f = new frmMain();
            string[] asSections = null;
            // the ticks as a click sets them (under Mono, setting Checked raises no CheckStateChanged)
            using (new Ui(fc =>
            {
                ListBox lst = Ui.Field<ListBox>(fc, "lstLine");
                // The list texts are captured here and checked after the dialog closes; they must
                // follow the order the sections were added.
                asSections = new[] { lst.GetItemText(lst.Items[0]), lst.GetItemText(lst.Items[1]), lst.GetItemText(lst.Items[2]) };
                // The tick goes to the selected section, so the selection has to change before
                // each one.
                lst.SelectedIndex = 0;
                Ui.Field<CheckBox>(fc, "chkSync").CheckState = CheckState.Checked;
                lst.SelectedIndex = 1;
                Ui.Field<CheckBox>(fc, "chkSync").CheckState = CheckState.Checked;
                // Select stores the last selected section, 102, as current, both in Setting 1024
                // and in GlobalVars.
                Ui.Menu(fc, "Select");
            }))
                Ui.Call(f, "btnChooseInstalls_Click");
            Assert.Equal(new[] { "North", "South", "East" }, asSections);
            Assert.Equal("1 1 0", Ticks());
            Assert.Equal("102", Env.Value("Setting", "SettingID = 1024", "Code"));
            Assert.Equal(102, GlobalVars.iCurrentSectionID);

            // This pass unticks 101, ticks 103 and leaves by Back: the ticks still change to "0 1
            // 1", but Setting 1024 keeps 102.
            using (new Ui(fc =>
            {
                ListBox lst = Ui.Field<ListBox>(fc, "lstLine");
                lst.SelectedIndex = 0;
                Ui.Field<CheckBox>(fc, "chkSync").CheckState = CheckState.Unchecked;
                lst.SelectedIndex = 2;
                Ui.Field<CheckBox>(fc, "chkSync").CheckState = CheckState.Checked;
                Ui.Menu(fc, "Back");
            }))
                Ui.Call(f, "btnChooseInstalls_Click");
            Assert.Equal("0 1 1", Ticks());
            Assert.Equal("102", Env.Value("Setting", "SettingID = 1024", "Code"));
        }

        [Fact]
        public void SyncAccounts_BringsTheTickedSections_ThenJustTheChangedRows()
        {
            string sFolder = Env.NewDatabase();
            Env.AddConfig(101, 1, "North", "North section");
            Env.AddConfig(102, 1, "South", "South section");
            Env.AddConfig(103, 1, "East", "East section");
            // Only 101 and 102 are ticked, so no account of section 103 may arrive.
            GlobalVars.dbi.SetSectionState(101, 1);
            GlobalVars.dbi.SetSectionState(102, 1);
            frmMain f = new frmMain();
            using (SyncServer srv = new SyncServer(sFolder))
            {
                Assert.Equal("Updated: 0\nAdded: 4", Click(f, "btnSyncAccounts_Click"));
                Assert.Equal("4", Env.Value("Account", "SectionID in (101, 102)", "count(*)"));
                Assert.Equal("0", Env.Value("Account", "SectionID = 103", "count(*)"));
                Assert.Equal("Di Maple", Env.Value("Account", "UniqueID = 1004", "Name"));
                // Besides the names, the sync must bring the previous reading and the account
                // note, checked here on account 1001.
                Assert.Equal("4512", Env.Value("Account", "UniqueID = 1001", "PrvReading"));
                Assert.Equal("Meter behind the garage.", Env.Value("Note", "AccountCode = 'A-1001'", "Note"));

                // Two edits are made to the server data; the second click must report exactly one
                // update, and the new name on 1003 must show where it went.
                ChangeOnServer(srv, "\"name\": \"Cy Birch\"", "\"name\": \"Cy Birchwood\"");
                ChangeOnServer(srv, "\"curreading\": 17, \"stamp_updated\": \"2026-11-03 09:00:00\"",
                                    "\"curreading\": 17, \"stamp_updated\": \"2026-12-02 09:00:00\"");
                Assert.Equal("Updated: 1\nAdded: 0", Click(f, "btnSyncAccounts_Click"));
                Assert.Equal("Cy Birchwood", Env.Value("Account", "UniqueID = 1003", "Name"));
            }
        }

        /// <summary>
        /// Seeds an account in section 101 as a finished job with the given status, a new serial of
        /// N plus the ID, a skip reason, notes and a status stamp.
        /// </summary>
        static void Install(int iUniqueID, int iStatus)
        {
            Env.AddAccount(iUniqueID, 101, "Owner " + iUniqueID);
            Env.Sql("update Account set Status = " + iStatus + ", NewMeterSN = 'N" + iUniqueID + "', NewReading = 42, SkipReasonID = 301, " +
                    "SkipNotes = 'dog', stamp_status_change = '2026-12-10 15:04:05' where UniqueID = " + iUniqueID);
        }

        [Fact]
        public void UploadInstalls_SendsCompletedAndSkipped_AndPostsTheirPhotos()
        {
            string sFolder = Env.NewDatabase();
            // Accounts 1001 (status 1) and 1002 (status 5) are sent; 1999 must fail, giving one
            // failure.
            Install(1001, 1);
            Install(1002, 5);
            Env.Sql("update Account set SkipNotes = 'Gate #3 & dog' where UniqueID = 1002");
            Install(1999, 1);
            frmMain f = new frmMain();
            Globals.sImageFolder = sFolder + "Images" + Path.DirectorySeparatorChar;
            string sPhoto = Globals.sImageFolder + "0000100101150405.jpg";
            // Only 1001 has a photo; after the upload it must sit byte for byte in the server's
            // upload folder and be gone locally.
            File.WriteAllBytes(sPhoto, new byte[] { 0xFF, 0xD8, 0xFB, 0xEF, 0xFF, 0xD9 });
            using (SyncServer srv = new SyncServer(sFolder))
            {
                Assert.Equal("Success Count: 2\nFailure Count: 1", Click(f, "btnUploadInstalls_Click"));

                // After a successful send, status 1 becomes 2 and 5 becomes 6; the failed 1999
                // ends at 3.
                Assert.Equal("2", Env.Value("Account", "UniqueID = 1001", "Status"));
                Assert.Equal("6", Env.Value("Account", "UniqueID = 1002", "Status"));
                Assert.Equal("3", Env.Value("Account", "UniqueID = 1999", "Status"));
                string[] asInstalls = srv.Installs();
                Assert.Equal(2, asInstalls.Length);
                // The installs are recorded in upload order, 1001 first; 1002's skip note keeps
                // its # and &, which would otherwise be read as URL delimiters.
                Assert.Contains("\"nSN\": \"N1001\"", asInstalls[0]);
                Assert.Contains("\"Stamp\": \"2026-12-10 15:04:05\"", asInstalls[0]);
                Assert.Contains("\"SkipCodeID\": \"301\"", asInstalls[1]);
                Assert.Contains("\"SkipNote\": \"Gate #3 & dog\"", asInstalls[1]);
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFB, 0xEF, 0xFF, 0xD9 }, File.ReadAllBytes(Path.Combine(srv.sUploads, "0000100101150405.jpg")));
                Assert.False(File.Exists(sPhoto));
            }
        }

        [Fact]
        public void UploadInstalls_WhenPhotosAreRefused_KeepsThemAndGoesOnWithTheRest()
        {
            string sFolder = Env.NewDatabase();
            Install(1001, 1);
            Install(1002, 5);
            frmMain f = new frmMain();
            Globals.sImageFolder = sFolder + "Images" + Path.DirectorySeparatorChar;
            using (SyncServer srv = new SyncServer(sFolder))
            {
                // the server has both photos already, so it refuses them
                foreach (string sName in new[] { "0000100101150405.jpg", "0000100102150406.jpg" })
                {
                    // Each photo is written both locally and into the server's upload folder.
                    File.WriteAllBytes(Globals.sImageFolder + sName, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                    File.WriteAllBytes(Path.Combine(srv.sUploads, sName), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                }
                Ui ui;
                // Four OK answers cover the dialogs this click raises; index 1 holds the refusal
                // text and index 3 the totals.
                using (ui = new Ui(OK, OK, OK, OK))
                    Ui.Call(f, "btnUploadInstalls_Click");

                Assert.Equal("eeDuplicate Image Filename.", ui.asMessages[1]);
                Assert.Equal("Success Count: 2\nFailure Count: 0", ui.asMessages[3]);
                // A refused photo does not fail its install: both still count as successes, 1002
                // moves to 6, and both photos stay in the local folder.
                Assert.Equal("6", Env.Value("Account", "UniqueID = 1002", "Status"));
                Assert.Equal(2, srv.Installs().Length);
                Assert.Equal(2, Directory.GetFiles(Globals.sImageFolder).Length);
            }
        }

        [Fact]
        public void UploadInstalls_WithAWrongPassword_RecordsNothing()
        {
            // The database is created with a password the server rejects.
            string sFolder = Env.NewDatabase("wrong");
            Install(1001, 1);
            frmMain f = new frmMain();
            Globals.sImageFolder = sFolder + "Images" + Path.DirectorySeparatorChar;
            using (SyncServer srv = new SyncServer(sFolder))
            {
                Assert.Equal("Success Count: 0\nFailure Count: 1", Click(f, "btnUploadInstalls_Click"));
                // The rejected account ends at status 3 and the server records no install.
                Assert.Equal("3", Env.Value("Account", "UniqueID = 1001", "Status"));
                Assert.Empty(srv.Installs());
            }
        }

        [Fact]
        public void ParseXML_AcceptsAnEmptyResultset_RejectsOtherErrorCodes()
        {
            Env.NewFolder();
            SyncClass sc = new SyncClass();
            // ParseXML takes no path and reads the download file at this fixed location.
            string sFile = Definitions.defDatabaseFolder + Definitions.defXMLDownloadFileName;
            string sCode = "", sErr = "";
            int iErr = 0;
            File.WriteAllText(sFile, "<mobilesync><errcode descr=\"Empty Resultset.\">e6</errcode></mobilesync>");
            // Code e6 with an empty resultset counts as success, and the code still comes back in
            // sCode.
            Assert.True(sc.ParseXML(ref sCode, ref sErr, ref iErr));
            Assert.Equal("e6", sCode);

            File.WriteAllText(sFile, "<mobilesync><errcode descr=\"Access Denied - invalid login credentials.\">e5</errcode></mobilesync>");
            // Another code, here e5, returns false and copies its descr attribute into sErr.
            Assert.False(sc.ParseXML(ref sCode, ref sErr, ref iErr));
            Assert.Equal("e5", sCode);
            Assert.Equal("Access Denied - invalid login credentials.", sErr);
        }

        [Fact]
        public void AssemblePost_ForASkip_SendsTheReasonAndNoteInsteadOfTheInstall()
        {
            // AssemblePost builds on this base URL; only the query part is checked below.
            Globals.sBaseSyncURL = "http://localhost/mobilesync.php?";
            UpdateInstall ui = new UpdateInstall();
            ui.iUniqueID = 1002;
            // The install fields are set to X, so their absence from the request shows the skip
            // path leaves them out.
            ui.sNewMeterSN = ui.sOldMeterSN = ui.sOldAMRSN = ui.sOldRouteID = "X";
            ui.iStatus = 5;
            ui.iSkipReasonID = 301;
            ui.sSkipNotes = "dog";
            SyncClass sc = new SyncClass();
            sc.AssemblePost(SyncClass.eSyncActions.eSAUpdateInstall, ui);
            // The built request is read from the private field sWebRequest.
            string sRequest = Ui.Field<string>(sc, "sWebRequest");

            Assert.Contains("action=hi&", sRequest);
            Assert.Contains("&ID=1002&Status=5&SkipCodeID=301&SkipNote=dog&", sRequest);
            foreach (string sArg in new[] { "nSN=", "oSN=", "oAMR=", "oRouteID=", "ResolID=", "nReading=", "Device=" })
                Assert.DoesNotContain(sArg, sRequest);
        }
    }
}
