/*
 * Holds fixed prompt texts and plain data records for accounts, install updates and config rows.
 * The record classes are mutable field bags. Each constructor calls Init, which zeroes the numeric
 * fields it names and sets the strings it names to empty, so those strings' Length can be read
 * without null checks. SyncClass.ParseXMLAccount and ParseXMLConfig fill one reused
 * AccountItemClass or ConfigItemClass per downloaded XML entry. SyncClass.AssemblePost turns an
 * UpdateInstall into query parameters.
 */
using System.Windows.Forms;

namespace FenreBex
{
    /// <summary>
    /// Caption and message constants share a stem, e.g. cFailedGPSLatLongCaption goes with
    /// cFailedGPSLatLong. cWaitForGPSConnection and cRetryGPSConnection are worded as yes/no
    /// questions, and cFailedGPSConnection has no caption constant of its own.
    /// </summary>
    class ConstString
    {
        public const string cWaitForConnectionCaption = "Connection needed";
        public const string cWaitForConnection = "Connect the device to the computer and wait for a connection.";
        public const string cWaitForGPSConnectionCaption = "GPS Connection";
        public const string cWaitForGPSConnection = "Connect to Bluetooth GPS?";
        public const string cFailedGPSConnection = "Failed to Connect to Bluetooth GPS.  GPS Disabled.";
        public const string cFailedGPSLatLongCaption = "GPS Failed";
        public const string cFailedGPSLatLong = "Failed to determine Lat/Long values.";
        public const string cFailedGPSQualityCaption = "GPS Satellites";
        public const string cFailedGPSQuality = "Insufficient Number of Satellites";
        public const string cRetryGPSConnectionCaption = "Retry GPS Connection";
        public const string cRetryGPSConnection = "Retry connection to GPS?";
    }
    #region Account Item Class
    /// <summary>
    /// Flat record of one account row. ParseXMLAccount fills the fields it reads from an account
    /// element and passes the whole object to GlobalVars.dbi.
    /// </summary>
    class AccountItemClass
    {
        public int  
            iUniqueID,
            iServiceNo,
            iSectionID,
            iMeterTypeID,
            iReadTypeID,
            iMeterResolutionID,
            iNewMeterResolutionID,
            iStatus,
            iInstallerID,
            iPrvReading,
            iOldReading,
            iNewReading,
            iDeviceTypeID,
            iVersion;

        public string
            sAccountCode,
            sName,
            sAddress1,
            sAddress2,
            sMeterSN,
            sNewMeterSN,
            sAMRSN,
            sNewAMRSN,
            sRouteID,
            sNewRouteID,
            sStampUpdated,
            sStampStatusChange,
            sLatitude,
            sLongitude,
            sExtraItems,
            sExtraServices,
            sSkipNotes;

        public int  
            iSkipReasonID;

        /// <summary>
        /// Short because ParseXMLAccount reads the deleted flag with Convert.ToInt16.
        /// </summary>
        public short
            iDeleted;


        public AccountItemClass()
        {
            this.Init();
        }

        /// <summary>
        /// Resets the record for reuse: the numeric fields named here become 0 and the strings
        /// named here become empty rather than null.
        /// </summary>
        public void Init()
        {
            this.iUniqueID = this.iServiceNo = this.iSectionID =
                this.iMeterTypeID = this.iReadTypeID = this.iMeterResolutionID =
                this.iNewMeterResolutionID = this.iStatus = this.iInstallerID =
                this.iPrvReading = this.iOldReading = this.iNewReading =
                this.iDeviceTypeID = this.iVersion = 0;

            this.iDeleted = 0;

            this.sAccountCode = this.sName = this.sAddress1 = this.sAddress2 =
                this.sMeterSN = this.sNewMeterSN = this.sAMRSN = this.sNewAMRSN =
                this.sRouteID = this.sNewRouteID = this.sStampUpdated =
                this.sStampStatusChange = this.sLatitude = this.sLongitude = this.sExtraServices = "";


        }
    }
    #endregion

    #region Update Install Item Class
    /// <summary>
    /// Input record for SyncClass.AssemblePost; which of its fields reach the URL depends on their
    /// values and on iStatus.
    /// </summary>
    class UpdateInstall
    {
        public int
            iUniqueID,
            iInstallerID;

        public string sNewMeterSN,
            sOldMeterSN,
            sNewAMRSN,
            sOldAMRSN,
            sNewRouteID,
            sOldRouteID;

        public int
            iNewMeterResolutionID,
            iNewReading,
            iOldReading,
            iStatus,
            iDeviceType;

        public string
            sLatitude,
            sLongitude,
            sExtraItems,
            sExtraServices,
            sSkipNotes;

        public int
            iSkipReasonID;

        public string
            sStampStatusChange;


        public UpdateInstall()
        {
            this.Init();
        }
        /// <summary>
        /// AssemblePost reads the Length of sOldMeterSN, sOldAMRSN and sOldRouteID, which Init does
        /// not set, so a caller must assign them before building a post; iInstallerID and
        /// iOldReading also keep whatever they held, 0 for a new object.
        /// </summary>
        public void Init()
        {
            // With these at 0, AssemblePost's > -1 tests still send them, e.g. a fresh object on a
            // non-skipped job adds "ResolID=0&" and "Device=0&".
            this.iUniqueID = this.iNewMeterResolutionID = this.iStatus = this.iNewReading = this.iDeviceType = this.iSkipReasonID = 0;

            this.sNewMeterSN = this.sNewAMRSN = this.sNewRouteID = this.sStampStatusChange = this.sLatitude = this.sLongitude = this.sExtraItems = this.sExtraServices = this.sSkipNotes = "";
        }
    }
    #endregion

    #region Config Item Class
    /// <summary>
    /// Flat record of one config row; ParseXMLConfig fills it from each config element, storing the
    /// three qualifier/text pairs and three integers as received.
    /// </summary>
    class ConfigItemClass
    {
        public int 
            iUniqueID,
            iConfigID;
        public string
            sCode,
            sDescr,
            sText1Qual,
            sText1,
            sText2Qual,
            sText2,
            sText3Qual,
            sText3;
        public int
            iLong1,
            iLong2,
            iLong3;
        public string
            sStampUpdated;
        public short
            iDeleted;
        public int
            iVersion;

        public ConfigItemClass()
        {
            this.Init();
        }

        public void Init()
        {
            this.iUniqueID = this.iLong1 = this.iLong2 = this.iLong3 = this.iVersion = 0;
            this.iDeleted = 0;
            this.sCode = this.sDescr = this.sText1Qual = this.sText1 = this.sText2Qual =
                this.sText2 = this.sText3Qual = this.sText3 = this.sStampUpdated = "";

        }
    }
    #endregion
}
