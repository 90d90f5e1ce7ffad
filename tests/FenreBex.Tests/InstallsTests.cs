/*
 * Tests for the installs path, from the main form's Installs list through the entry form,
 * skipping, scanning, photos and GPS. Each test starts from Env.NewDatabase, usually with
 * Env.AddInstalls, then either drives modal windows through a Ui whose steps run in the order the
 * windows open, or shows frmEntry non-modally and calls its handlers by reflection. Scanner,
 * camera and built-in GPS come from the stub assemblies, fed through SCANNER_INPUT and GPS_FIX or
 * read back through CameraAssembly.GetProperty, and results are checked by reading Account and
 * Setting rows with Env.Value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using HandHeldProducts.Embedded.Camera;
using HandHeldProducts.Embedded.Decoding;
using Xunit;

namespace FenreBex.Tests
{
    // Enter Installs, Entry, skipping, scanner, camera and built-in GPS
    public class InstallsTests
    {
        // Entry opened on account 1001 of a new database, as frmInstalls opens it
        static frmEntry OpenEntry()
        {
            Env.NewDatabase();
            Env.AddInstalls();
            GlobalVars.iCurrentAccountID = 1001;
            frmEntry fe = new frmEntry();
            // Show, not ShowDialog, so the test keeps control; showing raises Load, which fills
            // the controls from account 1001.
            fe.Show();
            return fe;
        }

        // Entry with the required fields filled in, New Reading as given
        static frmEntry OpenEntryFilled(string sNewReading)
        {
            frmEntry fe = OpenEntry();
            Text(fe, "txtNewSN").Text = "N77";
            Text(fe, "txtNewAMR").Text = "A88";
            Text(fe, "txtNewReading").Text = sNewReading;
            Text(fe, "txtNewRouteID").Text = "N2";
            // Index 0 picks the only meter resolution AddInstalls creates, config 201.
            Ui.Field<ListBox>(fe, "lstResolution").SelectedIndex = 0;
            return fe;
        }

        static TextBox Text(Form f, string sName)
        {
            return Ui.Field<TextBox>(f, sName);
        }

        [Fact]
        public void EnterInstalls_ListsTheCurrentSection_EnterOpensTheAccount()
        {
            Env.NewDatabase();
            Env.AddInstalls();
            frmMain f = new frmMain();
            List<string> asItems = new List<string>();
            Dictionary<string, string> dShown = new Dictionary<string, string>();

            // The first step runs in frmInstalls: clicking Enter opens frmEntry modally inside
            // that step, the Ui timer hands frmEntry the second step, and only after its Back
            // closes it does Enter return, reread the list and let Back close frmInstalls.
            using (new Ui(fi =>
            {
                ListBox lst = Ui.Field<ListBox>(fi, "lstInstalls");
                for (int i = 0; i < lst.Items.Count; i++)
                    asItems.Add(lst.GetItemText(lst.Items[i]));
                lst.SelectedValue = 1001;
                Ui.Menu(fi, "Enter");
                Ui.Menu(fi, "Back");
            }, fe =>
            {
                foreach (string sName in new[] { "txtName", "txtAddress1", "txtAcctSrv", "txtOldSN", "txtOldAMR", "txtPrvReading", "txtOldReading", "txtNote" })
                    dShown[sName] = Text(fe, sName).Text;
                Ui.Menu(fe, "Back");
            }))
                Ui.Call(f, "btnEnterInstalls_Click");

            // Account 1003 is missing because it is in section 102 while the current section is
            // 101; both rows show "(Open)" for status 0.
            Assert.Equal(new[] { "A-1001 Ada Park, 1001 Elm St (Open)", "A-1002 Ben Oak, 1002 Elm St (Open)" }, asItems);
            Assert.Equal("Ada Park", dShown["txtName"]);
            Assert.Equal("1001 Elm St", dShown["txtAddress1"]);
            Assert.Equal("A-1001", dShown["txtAcctSrv"]);
            Assert.Equal("M1001", dShown["txtOldSN"]);
            Assert.Equal("R1001", dShown["txtOldAMR"]);
            // AddAccount sets no old reading, so the form shows "0".
            Assert.Equal("0", dShown["txtOldReading"]);
            Assert.Equal("Meter behind the garage.", dShown["txtNote"]);
        }

        [Fact]
        public void EnterInstalls_WithNoAccounts_SaysSoAndCloses()
        {
            Env.NewDatabase();
            frmMain f = new frmMain();
            Ui ui;
            // The second step answers the no-accounts warning with OK; Ui fails the test unless
            // both steps are used.
            using (ui = new Ui(fi => { }, Ui.Answer(DialogResult.OK)))
                Ui.Call(f, "mnuInstalls_Click");
            Assert.StartsWith("There are no accounts to install.", ui.asMessages[0]);
        }

        [Fact]
        public void Skip_WithAReasonAndANote_SetsStatus5()
        {
            Env.NewDatabase();
            Env.AddInstalls();
            frmMain f = new frmMain();
            using (new Ui(fi =>
            {
                // 1002 rather than 1001, so the check on 1001 below shows that only the chosen row
                // changes.
                Ui.Field<ListBox>(fi, "lstInstalls").SelectedValue = 1002;
                Ui.Menu(fi, "Enter");
                Ui.Menu(fi, "Back");
            }, fe => Ui.Call(fe, "btnSkip_Click"), fs =>
            {
                ((ListBox)fs.Controls[0]).SelectedIndex = 1;
                // Controls[0] is the reason list and Controls[1] the note, in the order
                // SkipInstall adds them; index 1 is the second reason, 302, and the apostrophe
                // checks the quoting of SkipNotes.
                fs.Controls[1].Text = "Owner's dog";
                Ui.Menu(fs, "Skip");
            }))
                Ui.Call(f, "mnuInstalls_Click");

            // 5 is the skipped status; the stamp is only checked as set, since it holds the
            // current time.
            Assert.Equal("5", Env.Value("Account", "UniqueID = 1002", "Status"));
            Assert.Equal("302", Env.Value("Account", "UniqueID = 1002", "SkipReasonID"));
            Assert.Equal("Owner's dog", Env.Value("Account", "UniqueID = 1002", "SkipNotes"));
            Assert.NotEqual("", Env.Value("Account", "UniqueID = 1002", "stamp_status_change"));
            Assert.Equal("0", Env.Value("Account", "UniqueID = 1001", "Status"));
        }

        [Fact]
        public void Entry_SaveWithTheRequiredFields_StoresThemMarkedComplete()
        {
            frmEntry fe = OpenEntryFilled("17");
            // The device type is stored as the list index, so index 9 gives "9".
            Ui.Field<ListBox>(fe, "lstDeviceType").SelectedIndex = 9;
            Ui.Field<ListView>(fe, "lstXtraItems").Items[0].Checked = true;
            Ui.Field<CheckBox>(fe, "chkMarkComplete").Checked = true;

            Ui.Call(fe, "menuItemSave_Click");

            // Mark Complete makes the save write status 1.
            Assert.Equal("1", Env.Value("Account", "UniqueID = 1001", "Status"));
            Assert.Equal("N77", Env.Value("Account", "UniqueID = 1001", "NewMeterSN"));
            Assert.Equal("A88", Env.Value("Account", "UniqueID = 1001", "NewAMRSN"));
            Assert.Equal("17", Env.Value("Account", "UniqueID = 1001", "NewReading"));
            Assert.Equal("N2", Env.Value("Account", "UniqueID = 1001", "NewRouteID"));
            Assert.Equal("201", Env.Value("Account", "UniqueID = 1001", "NewMeterResolutionID"));
            Assert.Equal("9", Env.Value("Account", "UniqueID = 1001", "DeviceTypeID"));
            // Extra item IDs are stored between semicolons, so the checked item 401 becomes
            // ";401;".
            Assert.Equal(";401;", Env.Value("Account", "UniqueID = 1001", "ExtraItems"));
            Assert.False(fe.Visible);
        }

        [Fact]
        public void Entry_SaveOnTheCamTab_StoresAndCloses()
        {
            frmEntry fe = OpenEntryFilled("17");
            Ui.Field<TabControl>(fe, "tabEntry").SelectedIndex = 3;

            // A Ui with no steps fails the test if any window opens during the save on the camera
            // tab.
            using (new Ui())
                Ui.Call(fe, "menuItemSave_Click");

            Assert.Equal("N77", Env.Value("Account", "UniqueID = 1001", "NewMeterSN"));
            Assert.False(fe.Visible);
        }

        [Fact]
        public void Entry_SaveWhenTheDatabaseFails_SaysSoAndKeepsTheEntryOpen()
        {
            frmEntry fe = OpenEntryFilled("17");
            // Dropping the table makes the update fail after the fields have passed validation.
            Env.Sql("drop table Account");

            Ui ui;
            using (ui = new Ui(Ui.Answer(DialogResult.OK)))
                Ui.Call(fe, "menuItemSave_Click");

            Assert.StartsWith("Unable to Update Account with new values:", ui.asMessages[0]);
            Assert.True(fe.Visible);
            Assert.Equal("N77", Text(fe, "txtNewSN").Text);
        }

        [Fact]
        public void Entry_ChecksTheStoredExtraItemsByTheirWholeID()
        {
            Env.NewDatabase();
            Env.AddInstalls();
            // ID 40 is a prefix of 401, so only the item whose ID column reads 401 may come out
            // checked; a plain substring match on the stored text would check both.
            Env.AddConfig(40, Globals.iConfigIDXtraItems, "BOLT", "Bolt");
            Env.Sql("update Account set ExtraItems = ';401;' where UniqueID = 1001");
            GlobalVars.iCurrentAccountID = 1001;
            frmEntry fe = new frmEntry();
            fe.Show();

            ListView lstXtraItems = Ui.Field<ListView>(fe, "lstXtraItems");
            // Two items: 401 from AddInstalls and the 40 added here.
            Assert.Equal(2, lstXtraItems.Items.Count);
            foreach (ListViewItem lvi in lstXtraItems.Items)
                Assert.Equal(lvi.SubItems[1].Text == "401", lvi.Checked);
        }

        [Fact]
        public void Entry_SaveWithNewReadingEmpty_SaysSoAndStoresNothing()
        {
            frmEntry fe = OpenEntryFilled("");

            Ui ui;
            using (ui = new Ui(Ui.Answer(DialogResult.OK)))
                Ui.Call(fe, "menuItemSave_Click");

            Assert.Equal("New Reading required.", ui.asMessages[0]);
            // NewMeterSN stays "" as AddAccount left it, showing nothing was written although
            // every other field was valid.
            Assert.Equal("", Env.Value("Account", "UniqueID = 1001", "NewMeterSN"));
            Assert.True(fe.Visible);
        }

        [Fact]
        public void ValidateFields_ListsEveryMissingOrInvalidField()
        {
            frmEntry fe = OpenEntry();
            Text(fe, "txtNewReading").Text = "";
            Text(fe, "txtOldReading").Text = "";
            // The message comes back through a ref parameter, which reflection writes into
            // aArgs[0].
            object[] aArgs = { "" };
            Assert.False((bool)Ui.Call(fe, "ValidateFields", aArgs));
            // OpenEntry fills no new fields, so every required one is missing; the messages come
            // in this order, joined by newlines.
            Assert.Equal("New Reading required.\nOld Reading required.\nNew AMR required.\nNew Serial# required.\nNew RouteID required.\nResolution required.", aArgs[0]);

            Text(fe, "txtNewReading").Text = "12a";
            Text(fe, "txtOldReading").Text = "x";
            for (int i = 0; i < 20; i++)
                Ui.Field<ListView>(fe, "lstXtraServices").Items.Add(new ListViewItem(new[] { "Service", "50" + i })).Checked = true;
            aArgs[0] = "";
            Ui.Call(fe, "ValidateFields", aArgs);
            // "12a" and "x" give invalid messages rather than required ones.
            Assert.StartsWith("New Reading is invalid.\nOld Reading is invalid.\n", (string)aArgs[0]);
            Assert.EndsWith("\nResolution required.\nToo many services selected.", (string)aArgs[0]);
        }

        [Fact]
        public void Entry_Back_LeavesTheRowAsItWas()
        {
            frmEntry fe = OpenEntry();
            Text(fe, "txtNewSN").Text = "N77";
            Ui.Field<CheckBox>(fe, "chkMarkComplete").Checked = true;

            Ui.Call(fe, "menuItemBack_Click");

            Assert.Equal("", Env.Value("Account", "UniqueID = 1001", "NewMeterSN"));
            Assert.Equal("0", Env.Value("Account", "UniqueID = 1001", "Status"));
            // Back asks for no skip, so frmInstalls would not run SkipInstall.
            Assert.False(fe.bSkipPending);
        }

        [Fact]
        public void Entry_ReadingDirectionButton_FlipsTheTypingAndKeepsSetting1029()
        {
            frmEntry fe = OpenEntry();
            TextBox txtNewReading = Text(fe, "txtNewReading");
            Button btnReadDirection = Ui.Field<Button>(fe, "btnReadDirection");
            Assert.Equal("L to R", btnReadDirection.Text);

            // Each click flips the direction and stores it in setting 1029: 1 for right to left, 0
            // for left to right.
            Ui.Call(fe, "btnReadDirection_Click");
            Assert.Equal("R to L", btnReadDirection.Text);
            Assert.Equal("1", Env.Value("Setting", "SettingID = 1029", "Code"));
            txtNewReading.Text = "";
            // Right to left puts each typed digit in front: 1, then 21, then 321.
            foreach (char c in "123")
                Ui.Call(fe, "txtNewReading_KeyPress", txtNewReading, new KeyPressEventArgs(c));
            Assert.Equal("321", txtNewReading.Text);

            Ui.Call(fe, "btnReadDirection_Click");
            Assert.Equal("0", Env.Value("Setting", "SettingID = 1029", "Code"));
            KeyPressEventArgs e = new KeyPressEventArgs('4');
            Ui.Call(fe, "txtNewReading_KeyPress", txtNewReading, e);
            // Back in left to right, the key is left unhandled, so the TextBox types it as usual.
            Assert.False(e.Handled);
        }

        [Fact]
        public void RightToLeftTyping_BackspaceDropsTheFirstDigit_LettersAreBlocked()
        {
            frmEntry fe = OpenEntry();
            // Set directly instead of through the button, so setting 1029 is not written.
            Globals.bRtoLReading = true;
            TextBox txtOldReading = Text(fe, "txtOldReading");
            txtOldReading.Text = "4321";

            // Backspace removes the first character, the one typed last: "4321" becomes "321".
            Ui.Call(fe, "txtOldReading_KeyPress", txtOldReading, new KeyPressEventArgs('\b'));
            Assert.Equal("321", txtOldReading.Text);
            KeyPressEventArgs e = new KeyPressEventArgs('x');
            Ui.Call(fe, "txtOldReading_KeyPress", txtOldReading, e);
            // Letters are swallowed and the text stays "321".
            Assert.True(e.Handled);
            Assert.Equal("321", txtOldReading.Text);
        }

        [Fact]
        public void Entry_CopyButtons_CopyTheOldSerialAndRoute()
        {
            frmEntry fe = OpenEntry();
            Ui.Call(fe, "btnCopySN_Click");
            Ui.Call(fe, "buttonCopyRoute_Click");
            // The new fields take the old values AddAccount stored: meter M1001 and route N1.
            Assert.Equal("M1001", Text(fe, "txtNewSN").Text);
            Assert.Equal("N1", Text(fe, "txtNewRouteID").Text);
        }

        [Fact]
        public void TwoScans_FillNewSerialThenNewAMRWithItsDeviceType_AThirdTimesOut()
        {
            frmEntry fe = OpenEntry();
            string sScans = Definitions.defDatabaseFolder + "scans.txt";
            // The scanner stub hands out one line per scan and writes the rest back, so the third
            // scan finds the file empty.
            File.WriteAllLines(sScans, new[] { "N55501", "1212345678" });
            Environment.SetEnvironmentVariable("SCANNER_INPUT", sScans);

            // Keys.Print on the form starts a scan. The first goes to the empty new serial; the
            // second, with the serial filled, is taken as an AMR scan, and "1212345678" gives AMR
            // "12345678" and device type 5.
            Ui.Call(fe, "frmEntry_KeyDown", fe, new KeyEventArgs(Keys.Print));
            Ui.Call(fe, "frmEntry_KeyDown", fe, new KeyEventArgs(Keys.Print));
            Assert.Equal("N55501", Text(fe, "txtNewSN").Text);
            Assert.Equal("12345678", Text(fe, "txtNewAMR").Text);
            Assert.Equal(5, Ui.Field<ListBox>(fe, "lstDeviceType").SelectedIndex);

            Ui ui;
            using (ui = new Ui(Ui.Answer(DialogResult.OK)))
                Ui.Call(fe, "frmEntry_KeyDown", fe, new KeyEventArgs(Keys.Print));
            // The timeout is reported in a message box, answered OK.
            Assert.Equal("Scan Timeout Exceeded", ui.asMessages[0]);
        }

        /// <summary>
        /// Each row gives a scan, the device type index it must select and the AMR text it must
        /// leave: "1112345678" selects 4 and drops its first two digits,
        /// "12345678901234561234567890" keeps only its last ten digits with type 0, and "9876,543"
        /// keeps the part before the comma and selects nothing.
        /// </summary>
        [Theory]
        [InlineData("31234567", 2, "31234567")]
        [InlineData("71234567", 1, "71234567")]
        [InlineData("121312345", 3, "121312345")]
        [InlineData("1112345678", 4, "12345678")]
        [InlineData("0123456789", 10, "0123456789")]
        [InlineData("271234567890", 10, "1234567890")]
        [InlineData("12345678901234561234567890", 0, "1234567890")]
        [InlineData("9876,543", -1, "9876")]
        public void ScanDecoding_ByLengthAndPrefix(string sScan, int iDeviceType, string sNewAMR)
        {
            frmEntry fe = OpenEntry();
            // A filled new serial makes the scan count as an AMR scan; the device type starts
            // unselected, so a row expecting -1 proves nothing was chosen.
            Text(fe, "txtNewSN").Text = "N1";
            Ui.Field<ListBox>(fe, "lstDeviceType").SelectedIndex = -1;

            // The decode handler is called directly with a successful result, without going
            // through ScanBarcode.
            Ui.Call(fe, "oDecodeAssembly_DecodeEvent", fe, new DecodeAssembly.DecodeEventArgs(DecodeAssembly.ResultCodes.Success, sScan, null));

            Assert.Equal(sNewAMR, Text(fe, "txtNewAMR").Text);
            Assert.Equal(iDeviceType, Ui.Field<ListBox>(fe, "lstDeviceType").SelectedIndex);
        }

        [Fact]
        public void CamTab_SnapWritesNumberedPhotos_LightToggles()
        {
            frmEntry fe = OpenEntry();
            Ui.Field<TabControl>(fe, "tabEntry").SelectedIndex = 3;

            // Two snaps on the camera tab, index 3, write two photos.
            Ui.Call(fe, "btnSnap_Click_1");
            Ui.Call(fe, "btnSnap_Click_1");
            string[] asPhotos = Directory.GetFiles(Globals.sImageFolder);
            Array.Sort(asPhotos);
            Assert.Equal(2, asPhotos.Length);
            // The name starts with the account ID padded to eight digits, then a two-digit
            // sequence, 01 and then 02, then six more digits.
            Assert.Matches(@"/0000100101\d{6}\.jpg$", asPhotos[0]);
            Assert.Matches(@"/0000100102\d{6}\.jpg$", asPhotos[1]);
            // The camera stub saves 640 by 480 pictures.
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(asPhotos[0]))
                Assert.Equal(640, img.Width);

            CameraAssembly camera = Ui.Field<CameraAssembly>(fe, "camera");
            int iLight, iMode;
            // Each click toggles IlluminationMode between 1 and 0, read back from the camera
            // object the form holds.
            Ui.Call(fe, "btnLight_Click");
            camera.GetProperty(CameraProperty.IlluminationMode, out iLight, out iMode);
            Assert.Equal(1, iLight);
            Ui.Call(fe, "btnLight_Click");
            camera.GetProperty(CameraProperty.IlluminationMode, out iLight, out iMode);
            Assert.Equal(0, iLight);
        }

        [Fact]
        public void PhotoNumbering_FollowsTheAccountsHighestNumber_AndStopsAt99()
        {
            frmEntry fe = OpenEntry();
            // 07 belongs to account 1001 and 12 to account 1002; the next number for 1001 follows
            // its own highest, 07, giving 08.
            File.WriteAllText(Globals.sImageFolder + "0000100107120000.jpg", "");
            File.WriteAllText(Globals.sImageFolder + "0000100212120000.jpg", "");
            Ui.Field<TabControl>(fe, "tabEntry").SelectedIndex = 3;

            Ui.Call(fe, "btnSnap_Click_1");
            Assert.Single(Directory.GetFiles(Globals.sImageFolder, "0000100108*.jpg"));

            // With 99 taken no further number exists: the snap shows a message and writes nothing,
            // leaving the three files placed here plus the one snapped.
            File.WriteAllText(Globals.sImageFolder + "0000100199120000.jpg", "");
            Ui ui;
            using (ui = new Ui(Ui.Answer(DialogResult.OK)))
                Ui.Call(fe, "btnSnap_Click_1");
            Assert.Equal("Only 99 images per install permitted.  Image not saved.", ui.asMessages[0]);
            Assert.Equal(4, Directory.GetFiles(Globals.sImageFolder).Length);
        }

        // Built-in GPS (App.config GPSBuiltIn true, GPS enabled): Enter Installs, Enter, then the GPS button
        static string[] BuiltInGps(string sFix, List<string> asMessages, params Action<Form>[] aAfterGps)
        {
            Env.NewDatabase();
            Env.AddInstalls();
            Env.Sql("update Setting set Code = '1' where SettingID = 1025");
            // The GPS stub reports this fix when Open is called; left null, it reports none.
            Environment.SetEnvironmentVariable("GPS_FIX", sFix);
            Globals.bGPSBuiltIn = true;
            frmMain f = new frmMain();
            Globals.bGPSBuiltIn = true;   // RefreshSettings read the test host's config
            // Stays null if the entry step never runs, in which case the Ui fails on its unused
            // steps.
            string[] asShown = null;
            List<Action<Form>> aSteps = new List<Action<Form>>();
            aSteps.Add(fi =>
            {
                Ui.Field<ListBox>(fi, "lstInstalls").SelectedValue = 1001;
                Ui.Menu(fi, "Enter");
                Ui.Menu(fi, "Back");
            });
            aSteps.Add(fe =>
            {
                Ui.Call(fe, "btnSetLatLong_Click");
                asShown = new[] { Text(fe, "txtLatitude").Text, Text(fe, "txtLongitude").Text, Text(fe, "txtSatellites").Text };
                Ui.Menu(fe, "Back");
            });
            // Extra steps answer the windows the GPS button opens, such as a message box.
            aSteps.AddRange(aAfterGps);
            Ui ui;
            using (ui = new Ui(aSteps.ToArray()))
                Ui.Call(f, "btnEnterInstalls_Click");
            // Messages are appended, so a caller passing the same list twice collects both runs.
            asMessages.AddRange(ui.asMessages);
            return asShown;
        }

        [Fact]
        public void BuiltInGps_FillsLatitudeLongitudeAndSatellites()
        {
            List<string> asMessages = new List<string>();
            // The stub parses the fix with the invariant culture; the form shows latitude and
            // longitude as given and the satellites as in solution/in view, 5/8.
            Assert.Equal(new[] { "43.6532", "-79.3832", "5/8" }, BuiltInGps("43.6532,-79.3832,5,8", asMessages));
            // Checked only after the first run, since the same list also gathers the second.
            Assert.Empty(asMessages);

            // with a decimal comma on the device, too
            Env.WithDecimalComma(() => Assert.Equal(new[] { "43.6532", "-79.3832", "5/8" }, BuiltInGps("43.6532,-79.3832,5,8", asMessages)));
        }

        [Fact]
        public void BuiltInGps_WithFewerThan3SatellitesInSolution_SaysSo()
        {
            List<string> asMessages = new List<string>();
            string[] asShown = BuiltInGps("43.6532,-79.3832,2,6", asMessages, Ui.Answer(DialogResult.OK));
            // With 2 of 6 satellites in solution the position is not filled in, but the counts
            // still show.
            Assert.Equal(new[] { "", "", "2/6" }, asShown);
            Assert.Equal(new[] { "3 GPS satellites must be used in the calculation." }, asMessages);
        }

        [Fact]
        public void SerialGps_GPGGASentenceIsParsed_AndTheGpsButtonShowsIt()
        {
            IonCE_CS_Common.IonGPS gps = new IonCE_CS_Common.IonGPS("COM1:", false, 4800);
            // ParseLatLongGPGGA is private and returns a bool; these assertions pin which
            // sentences it accepts under each culture.
            Assert.False((bool)Ui.Call(gps, "ParseLatLongGPGGA", "$GPGGA,231439,3153.32,S,11548.00,E,1,06,1.8,-9.9,M,-9.9,M"));
            Assert.False((bool)Ui.Call(gps, "ParseLatLongGPGGA", "$GPGGA,231439,,,,,0,00,,,M,,M,,"));
            // a device with a decimal comma reads the sentence alike
            Env.WithDecimalComma(() => Assert.True((bool)Ui.Call(gps, "ParseLatLongGPGGA", "$GPGGA,231439,3153.32,S,11548.00,W,1,06,1.8,-9.9,M,-9.9,M,0.0,0000*6D")));
            // one with no longitude, or a garbled satellite count, is not used
            Assert.False((bool)Ui.Call(gps, "ParseLatLongGPGGA", "$GPGGA,231440,3153.40,S,,W,1,06,1.8,-9.9,M,-9.9,M,0.0,0000*6D"));
            // Neither of the last two sentences replaces the one accepted under the decimal comma,
            // which the GPS button shows below.
            Assert.False((bool)Ui.Call(gps, "ParseLatLongGPGGA", "$GPGGA,231440,3153.40,S,11548.10,W,1,0?,1.8,-9.9,M,-9.9,M,0.0,0000*6D"));

            frmEntry fe = OpenEntry();
            // A serial GPS object in Globals.gps, in place of the built-in one.
            Globals.gps = gps;
            Ui.Call(fe, "btnSetLatLong_Click");
            // From the accepted sentence: 3153.32 S is 31 + 53.32/60 = 31.88867 degrees, negative
            // for south, giving -31.88867; 11548.00 W is 115 + 48/60, negative for west, giving
            // -115.80000; the satellite field "06" shows as 6.
            Assert.Equal("-31.88867", Text(fe, "txtLatitude").Text);
            Assert.Equal("-115.80000", Text(fe, "txtLongitude").Text);
            Assert.Equal("6", Text(fe, "txtSatellites").Text);
        }
    }
}
