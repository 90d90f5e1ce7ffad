/*
 * Test support for driving the program's forms with no one at the device. Env points the program's
 * static Globals, GlobalVars and Definitions at a fresh temporary folder, builds the database
 * through the Settings form and seeds sections, skip reasons and accounts; NewFolder or
 * NewDatabase must come first, since they replace the GlobalVars.dbi that the other helpers write
 * through. Ui answers each modal window as it appears by polling Application.OpenForms from a
 * timer, and reaches private fields and handlers by reflection. SyncServer runs the sync server as
 * a Python process on a free port and points the program's sync URLs at it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Globals and GlobalVars are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenreBex.Tests
{
    static class Env
    {
        // A fresh database folder, with no database in it; the program's Definitions point at it.
        public static string NewFolder()
        {
            // The Guid in "N" form is 32 hex digits without hyphens, so each call gets its own
            // folder; the trailing separator lets callers append file names directly, as with
            // sFolder + "Images".
            string sFolder = Path.Combine(Path.GetTempPath(), "fenrebex-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sFolder);
            Definitions.defDatabaseFolder = sFolder;
            GlobalVars.dbi = new db(sFolder, Definitions.defDatabaseName);
            // Every global a test may change is reset here, so one test's login, GPS flags,
            // section or account does not leak into the next.
            Globals.sLogin = Globals.sSiteID = Globals.sPassword = Globals.sGPSCommPort = "";
            Globals.bGPSEnabled = Globals.bGPSIsBluetooth = Globals.bGPSBuiltIn = Globals.bGPSOpenDeclined = false;
            Globals.bRtoLReading = Globals.bShowAllSections = Globals.bDefaultNewReadingToZero = false;
            Globals.gps = null;
            Globals.position = null;
            Globals.sImageFolder = sFolder + "Images" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Globals.sImageFolder);
            GlobalVars.iCurrentSectionID = GlobalVars.iCurrentAccountID = 0;
            // The scanner and GPS stubs read these variables, so clearing them means no scan input
            // and no GPS fix until a test sets one.
            Environment.SetEnvironmentVariable("SCANNER_INPUT", null);
            Environment.SetEnvironmentVariable("GPS_FIX", null);
            return sFolder;
        }

        // A database made as the program makes it: Settings saved with the sync stand-in's login
        public static string NewDatabase(string sPassword = "meson")
        {
            string sFolder = NewFolder();
            // The fields and the save handler are found by name through reflection; if a name in
            // frmSettings changes, Field throws NullReferenceException instead of failing an
            // assertion.
            frmSettings f = new frmSettings();
            Ui.Field<TextBox>(f, "txtLogin").Text = "installer";
            Ui.Field<TextBox>(f, "txtSiteID").Text = "1001";
            Ui.Field<TextBox>(f, "txtPassword").Text = sPassword;
            Ui.Call(f, "menuItemSave_Click");
            return sFolder;
        }

        // Runs a step as on a device whose culture writes a decimal comma
        public static void WithDecimalComma(Action step)
        {
            System.Globalization.CultureInfo ciDevice = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, e.g. 43,6532, which is what the GPS tests run
            // under.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                step();
            }
            finally
            {
                // Restored in finally so that a failing assertion inside the step does not leave
                // later tests on the German culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = ciDevice;
            }
        }

        public static void Sql(string sCmd)
        {
            string sErr = "";
            int iErr = 0;
            // The database's error text becomes the assertion message.
            Assert.True(GlobalVars.dbi.ExecuteNonQuery(sCmd, ref sErr, ref iErr), sErr);
        }

        public static string Value(string sTable, string sWhere, string sColumn)
        {
            string sValue = "", sErr = "";
            int iErr = 0;
            // The success flag is not checked; the result is whatever the call left in sValue, ""
            // if it set nothing.
            GlobalVars.dbi.SelectReturnStringCol(sTable, sWhere, sColumn, ref sValue, ref sErr, ref iErr);
            return sValue;
        }

        public static void AddConfig(int iUniqueID, int iConfigID, string sCode, string sDescr)
        {
            ConfigItemClass ci = new ConfigItemClass();
            ci.iUniqueID = iUniqueID;
            ci.iConfigID = iConfigID;
            ci.sCode = sCode;
            ci.sDescr = sDescr;
            ci.sStampUpdated = "2026-11-02 08:00:00";
            string sErr = "";
            int iErr = 0, iUpdated = 0, iAdded = 0;
            Assert.True(GlobalVars.dbi.ConfigItemAddorUpdate(ci, ref sErr, ref iErr, ref iUpdated, ref iAdded), sErr);
        }

        public static void AddAccount(int iUniqueID, int iSectionID, string sName)
        {
            AccountItemClass ai = new AccountItemClass();
            ai.iUniqueID = iUniqueID;
            ai.iSectionID = iSectionID;
            ai.iServiceNo = 1;
            // The derived values follow the ID: 1001 gives code A-1001, address 1001 Elm St, meter
            // M1001 and AMR R1001, which the entry-form tests check.
            ai.sAccountCode = "A-" + iUniqueID;
            ai.sName = sName;
            ai.sAddress1 = iUniqueID + " Elm St";
            ai.sMeterSN = "M" + iUniqueID;
            ai.sAMRSN = "R" + iUniqueID;
            ai.sRouteID = "N1";
            ai.sStampUpdated = "2026-11-03 09:00:00";
            string sErr = "";
            int iErr = 0, iUpdated = 0, iAdded = 0;
            Assert.True(GlobalVars.dbi.AccountItemAddorUpdate(ai, ref sErr, ref iErr, ref iUpdated, ref iAdded), sErr);
        }

        // Sections 101 (the current one) and 102, a meter resolution, two skip reasons, an extra item,
        // accounts 1001 (with a note), 1002 (section 101) and 1003 (102)
        public static void AddInstalls()
        {
            AddConfig(101, Globals.iConfigIDSection, "North", "North section");
            AddConfig(102, Globals.iConfigIDSection, "South", "South section");
            AddConfig(201, Globals.iConfigIDMeterResolution, "1", "1 Gallon");
            AddConfig(301, Globals.iConfigIDSkipReason, "DOG", "Dog in yard");
            AddConfig(302, Globals.iConfigIDSkipReason, "LOCK", "Gate locked");
            AddConfig(401, Globals.iConfigIDXtraItems, "LID", "Meter box lid");
            AddAccount(1001, 101, "Ada Park");
            AddAccount(1002, 101, "Ben Oak");
            AddAccount(1003, 102, "Cy Birch");
            string sErr = "";
            int iErr = 0, iUpdated = 0, iAdded = 0;
            GlobalVars.dbi.AccountNoteAddorUpdate("A-1001", 1, "Meter behind the garage.", ref sErr, ref iErr, ref iUpdated, ref iAdded);
            Sql("insert into Setting (SettingID, Code) values (1024, '101')");
            // With section 101 current and bShowAllSections left false, frmInstalls lists 1001 and
            // 1002 but not 1003.
            GlobalVars.iCurrentSectionID = 101;
        }
    }

    // Drives the program's modal dialogs and message boxes: each step gets the next window that opens.
    // A step is posted to the window's own loop, so that a dialog it opens in turn is driven as well.
    // An exception that an event handler throws (Windows Forms would report it in a window) is an error.
    class Ui : IDisposable
    {
        public readonly List<string> asMessages = new List<string>();
        readonly List<string> asErrors = new List<string>();
        /// <summary>
        /// One step per expected window, used in the order the windows open.
        /// </summary>
        readonly Queue<Action<Form>> qSteps;
        /// <summary>
        /// Forms already open or already handed a step; a window is driven only the first time it
        /// is seen.
        /// </summary>
        readonly HashSet<Form> hsSeen = new HashSet<Form>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread and is dispatched by any message loop,
        /// including the nested one that ShowDialog runs, which is how a step reaches a modal
        /// dialog while the test's own call is still blocked in it.
        /// </summary>
        readonly Timer timer = new Timer();

        public Ui(params Action<Form>[] aSteps)
        {
            qSteps = new Queue<Action<Form>>(aSteps);
            // Forms open before this Ui exists, such as a non-modal entry form, are marked seen so
            // they are never taken for new windows.
            foreach (Form f in Application.OpenForms)
                hsSeen.Add(f);
            timer.Interval = 50;
            timer.Tick += delegate { Step(); };
            timer.Start();
            Application.ThreadException += OnThreadException;
        }

        void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            asErrors.Add(e.Exception.ToString());
        }

        void Step()
        {
            // Copied first because a step or handler may open or close forms, and changing
            // OpenForms during the foreach would throw.
            List<Form> aForms = new List<Form>();
            foreach (Form f in Application.OpenForms)
                aForms.Add(f);
            foreach (Form f in aForms)
            {
                // A form that is not visible has not been shown yet, or is hidden; it is picked up
                // on a later tick once visible.
                if (!f.Visible || !hsSeen.Add(f))
                    continue;
                string sText = Message(f);
                if (sText != null)
                    asMessages.Add(sText);
                if (qSteps.Count == 0)
                {
                    asErrors.Add("unexpected window: " + f.Text + " " + sText);
                    // Setting DialogResult on a modal form closes it, so an unexpected window is
                    // dismissed and the call under test can return instead of hanging.
                    f.DialogResult = DialogResult.Cancel;
                    return;
                }
                Action<Form> step = qSteps.Dequeue();
                // Posted rather than run inside the tick, so a dialog the step opens in turn
                // (Enter opening frmEntry) runs its own loop, in which this timer keeps handing
                // out the later steps.
                f.BeginInvoke(new Action(delegate
                {
                    try { step(f); }
                    catch (Exception ex) { asErrors.Add(ex.ToString()); f.Close(); }
                }));
                // At most one new window is handled per tick; any other waits 50 ms for the next
                // one.
                return;
            }
        }

        static string Message(Form f)
        {
            // Only forms with a private instance field of this name count as message boxes and
            // give their text; every other form gives null.
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return fi == null ? null : (string)fi.GetValue(f);
        }

        // Steps
        public static Action<Form> Answer(DialogResult result)
        {
            return f => f.DialogResult = result;
        }

        public static void Menu(Form f, string sItem)
        {
            // Only top-level menu items are searched, and every item whose text matches is
            // clicked.
            foreach (MenuItem mi in f.Menu.MenuItems)
                if (mi.Text == sItem)
                    mi.PerformClick();
        }

        public void Dispose()
        {
            // The timer and the handler are released before the asserts, since a failing Assert
            // throws and would otherwise leave them running into the next test.
            timer.Dispose();
            Application.ThreadException -= OnThreadException;
            Assert.True(asErrors.Count == 0, string.Join("\n", asErrors));
            Assert.True(qSteps.Count == 0, qSteps.Count + " expected windows did not open; messages: " + string.Join(" | ", asMessages));
        }

        public static T Field<T>(object o, string sName)
        {
            return (T)o.GetType().GetField(sName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        // Calls a handler or private method of the program's own code (a handler gets (o, EventArgs.Empty))
        public static object Call(object o, string sName, params object[] aArgs)
        {
            MethodInfo mi = o.GetType().GetMethod(sName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            // With no arguments, a method of two parameters is taken as an event handler: Call(f,
            // "btnEnterInstalls_Click") invokes it with (f, EventArgs.Empty). A passed array
            // receives the values written to ref or out parameters, which the ValidateFields test
            // reads back from aArgs[0].
            if (aArgs.Length == 0 && mi.GetParameters().Length == 2)
                aArgs = new object[] { o, EventArgs.Empty };
            try
            {
                return mi.Invoke(o, aArgs);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception so tests and Ui see it instead of the
                // reflection wrapper.
                throw ex.InnerException;
            }
        }
    }

    // The Meson sync stand-in (stubs/syncserver) on a free port, over a copy of its data
    class SyncServer : IDisposable
    {
        public readonly string sDataFile;
        public readonly string sUploads;
        readonly Process proc;

        public SyncServer(string sFolder)
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries' folder until the server script is found; at the
            // file-system root GetDirectoryName gives null and Path.Combine throws.
            while (!File.Exists(Path.Combine(sDir, "stubs", "syncserver", "syncserver.py")))
                sDir = Path.GetDirectoryName(sDir.TrimEnd(Path.DirectorySeparatorChar));
            string sServer = Path.Combine(sDir, "stubs", "syncserver");
            sDataFile = sFolder + "data.json";
            sUploads = sFolder + "uploads";
            // The server works on a per-test copy in the test folder, so the shared data.json is
            // never changed.
            File.Copy(Path.Combine(sServer, "data.json"), sDataFile);

            // Binding port 0 lets the system pick a free port, whose number is read back before
            // the listener is stopped and then passed to the server.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + Path.Combine(sServer, "syncserver.py") + "\" " + iPort + " --data \"" + sDataFile + "\" --uploads \"" + sUploads + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            proc = Process.Start(psi);
            proc.StandardOutput.ReadLine();   // it is listening
            // The program's sync requests are built from these globals, so every later sync in the
            // test reaches this server.
            Globals.sBaseSyncURL = "http://localhost:" + iPort + "/mobilesync.php?";
            Globals.sBaseSyncImageURL = "http://localhost:" + iPort + "/mobileimage.php";
        }

        public string[] Installs()
        {
            string sFile = Path.Combine(sUploads, "installs.jsonl");
            // No upload file yet means nothing has been uploaded, given as an empty array.
            return File.Exists(sFile) ? File.ReadAllLines(sFile) : new string[0];
        }

        public void Dispose()
        {
            proc.Kill();
            // Waits for the exit so the port and the data files are released before the next test.
            proc.WaitForExit();
        }
    }
}
