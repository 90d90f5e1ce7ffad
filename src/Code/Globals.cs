/*
 * Holds process-wide static state: file locations, the shared database handle, current section and
 * account IDs, user settings stored in the Setting table, values read from App.config, GPS
 * objects, config list IDs and a meter resolution lookup. The static constructor calls
 * RefreshSettings on first use of Globals, so the App.config values are filled before any other
 * member is read. The Setting-table fields keep their initial values until other code assigns
 * them, as frmSettings does after a successful save. dMeterModel stays empty until
 * LoadMeterModelTable is called.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace FenreBex
{
    class Definitions
    {
        /// <summary>
        /// Trims any trailing separator and then appends exactly one, so a base directory given
        /// with or without a final separator yields the same folder path.
        /// </summary>
        public static string defDatabaseFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        public static string defDatabaseName = "FenreBex.sdf";
        public static string defXMLDownloadFileName = "download.xml";
    }

    class GlobalVars
    {
        /// <summary>
        /// frmSettings uses this handle to check for, create and write the database; it stays null
        /// until some code assigns it.
        /// </summary>
        public static db dbi;
        public static int iCurrentSectionID;
        public static int iCurrentAccountID;
    }

    class Globals
    {
        // Settings kept in table Setting (db.eSettingID)
        public static string sSiteID = "";
        public static string sLogin = "";
        public static string sPassword = "";
        public static bool bGPSEnabled;
        public static bool bGPSIsBluetooth;
        public static string sGPSCommPort = "";
        public static int iGPSBaud = 4800;
        public static bool bRtoLReading;
        public static bool bShowAllSections;
        public static bool bDefaultNewReadingToZero;

        // Settings from App.config (RefreshSettings)
        public static string sBaseSyncURL;
        public static string sBaseSyncImageURL;
        public static string sImageFolder;
        public static bool bGPSBuiltIn;

        public static bool bGPSOpenDeclined;
        public static IonCE_CS_Common.IonGPS gps;
        public static Microsoft.WindowsMobile.Samples.Location.Gps msgps;
        public static Microsoft.WindowsMobile.Samples.Location.GpsDeviceState device;
        public static Microsoft.WindowsMobile.Samples.Location.GpsPosition position;

        // Config lists (table Config, column ConfigID)
        public const int iConfigIDSection = 1;
        public const int iConfigIDMeterResolution = 2;
        public const int iConfigIDSkipReason = 3;
        public const int iConfigIDXtraItems = 4;
        public const int iConfigIDXtraServices = 5;

        // Meter resolution code -> description, used when the database holds none
        public static Dictionary<string, string> dMeterModel = new Dictionary<string, string>();

        static Globals()
        {
            RefreshSettings();
        }

        public static void RefreshSettings()
        {
            sBaseSyncURL = ConfigurationManager.AppSettings["SyncURL"];
            sBaseSyncImageURL = ConfigurationManager.AppSettings["SyncImageURL"];
            // A missing ImageFolder key combines with "" and leaves just the database folder.
            sImageFolder = Path.Combine(Definitions.defDatabaseFolder, ConfigurationManager.AppSettings["ImageFolder"] ?? "");
            // Only the exact lowercase text "true" enables this; "True" or a missing key gives
            // false.
            bGPSBuiltIn = ConfigurationManager.AppSettings["GPSBuiltIn"] == "true";
        }

        public static void LoadMeterModelTable()
        {
            dMeterModel.Clear();
            // The table is cleared before the file is read, so a missing MeterModel.txt throws and
            // leaves it empty. Each line splits at its first '=', e.g. "A1 = 1 cu = 10" gives key
            // "A1" and value "1 cu = 10". Lines without '=' or with an empty key (p == 0) are
            // skipped, and a repeated key keeps its last value.
            foreach (string sLine in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MeterModel.txt")))
            {
                int p = sLine.IndexOf('=');
                if (p > 0)
                    dMeterModel[sLine.Substring(0, p).Trim()] = sLine.Substring(p + 1).Trim();
            }
        }
    }
}
