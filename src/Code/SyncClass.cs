/*
 * Builds sync requests against a web service, sends them, and turns the XML replies into local
 * records. AssembleRequest (or AssemblePost for an install update) writes the query URL into
 * sWebRequest. MakeRequest sends it as a GET and saves the body to a download file. ParseXML loads
 * that file and keeps its root in nodRoot, and ParseXMLConfig or ParseXMLAccount then walk nodRoot
 * and hand each entry to GlobalVars.dbi. MakePost is a separate path that uploads an image file as
 * a form POST and reads a short status reply. Because sWebRequest and nodRoot are instance state,
 * these calls must run in that order on one instance.
 */
using System;
using System.Text;
using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace FenreBex
{
    class SyncClass
    {
        /// <summary>
        /// Shared by MakeRequest and MakePost; each call overwrites them, so they hold only the
        /// latest exchange.
        /// </summary>
        HttpWebResponse response;
        HttpWebRequest request;
        string responseString;

        /// <summary>
        /// Full GET URL built by AssembleRequest or AssemblePost and read by MakeRequest; each
        /// Assemble call restarts it from Globals.sBaseSyncURL, so only the last assembled request
        /// is sent.
        /// </summary>
        string sWebRequest;
        string sWebImagePost;
        public StringBuilder sb;

        /// <summary>
        /// Root of the last document ParseXML loaded; ParseXMLConfig and ParseXMLAccount
        /// dereference it, so ParseXML must succeed before either is called.
        /// </summary>
        System.Xml.XmlElement nodRoot;
        XmlNodeList nodErrors;

        /// <summary>
        /// Numbering starts at 1, giving ConfigList=1, SectionList=2, AccountList=3,
        /// UpdateInstall=4; the methods below switch on the names to pick the action code.
        /// </summary>
        public enum eSyncActions
        {
            eSAConfigList = 1,
            eSASectionList,
            eSAAccountList,
            eSAUpdateInstall,
        };

        /// <summary>
        /// Builds the install-update URL into sWebRequest without sending it; MakeRequest sends it
        /// afterwards. Each parameter is written as name=value&amp; straight after
        /// Globals.sBaseSyncURL, so the URL ends with a trailing '&amp;'. Whether a field is sent
        /// depends on its value and on whether iStatus equals eStatusMarkSkipped: skipped jobs drop
        /// meter, AMR, route, resolution, reading and device fields and gain the skip code and
        /// note. The result is always true.
        /// </summary>
        public bool AssemblePost(eSyncActions action, UpdateInstall ui)
        {
            bool bRet = true;

            sWebRequest = Globals.sBaseSyncURL;

            sWebRequest += "action=";
            // Only eSAUpdateInstall adds an action code here; any other action leaves the value
            // empty, giving "action=&".
            switch (action)
            {
                case eSyncActions.eSAUpdateInstall:
                    sWebRequest += "hi";
                    break;
            }
            sWebRequest += "&";


            // Site, login and password are appended as given, without escaping, so they must
            // already be URL-safe.
            sWebRequest += "siteid=" + Globals.sSiteID + "&";
            sWebRequest += "login=" + Globals.sLogin + "&";
            sWebRequest += "password=" + Globals.sPassword + "&";

            // Installer and ID use > 0, so a zero value leaves the parameter out entirely.
            if (ui.iInstallerID > 0)
            {
                sWebRequest += "Installer=";
                sWebRequest += ui.iInstallerID.ToString();
                sWebRequest += "&";
            }

            if (ui.iUniqueID > 0)
            {
                sWebRequest += "ID=";
                sWebRequest += ui.iUniqueID.ToString();
                sWebRequest += "&";
            }

            // Text fields go through Uri.EscapeDataString and are left out when empty, e.g.
            // sNewMeterSN "A 1" on a non-skipped job adds "nSN=A%201&".
            if (ui.sNewMeterSN.Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped) // skipped jobs, omit MeterSN as moving is used instead.
            {
                sWebRequest += "nSN=";
                sWebRequest += Uri.EscapeDataString(ui.sNewMeterSN);
                sWebRequest += "&";
            }
            if (ui.sOldMeterSN.Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "oSN=";
                sWebRequest += Uri.EscapeDataString(ui.sOldMeterSN);
                sWebRequest += "&";
            }
            if (ui.sNewAMRSN.Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "nAMR=";
                sWebRequest += Uri.EscapeDataString(ui.sNewAMRSN);
                sWebRequest += "&";
            }
            if (ui.sOldAMRSN.Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "oAMR=";
                sWebRequest += Uri.EscapeDataString(ui.sOldAMRSN);
                sWebRequest += "&";
            }
            if (ui.sNewRouteID.Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "nRouteID=";
                sWebRequest += Uri.EscapeDataString(ui.sNewRouteID);
                sWebRequest += "&";
            }
            if (ui.sOldRouteID.Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "oRouteID=";
                sWebRequest += Uri.EscapeDataString(ui.sOldRouteID);
                sWebRequest += "&";
            }

            // The > -1 test lets 0 through, e.g. iNewMeterResolutionID 0 adds "ResolID=0&"; only
            // negative values are left out.
            if (ui.iNewMeterResolutionID > -1 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped) // skipped jobs, omit ResolID
            {
                sWebRequest += "ResolID=";
                sWebRequest += ui.iNewMeterResolutionID.ToString();
                sWebRequest += "&";
            }
            // An int's string form is never empty, so on every non-skipped job both readings are
            // sent, 0 included, as in "oReading=0&".
            if (ui.iOldReading.ToString().Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "oReading=";
                sWebRequest += ui.iOldReading.ToString();
                sWebRequest += "&";
            }
            if (ui.iNewReading.ToString().Length > 0 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "nReading=";
                sWebRequest += ui.iNewReading.ToString();
                sWebRequest += "&";
            }

            // Status is sent for any positive value, the skipped status included.
            if (ui.iStatus > 0)
            {
                sWebRequest += "Status=";
                sWebRequest += ui.iStatus.ToString();
                sWebRequest += "&";
            }

            if (ui.iDeviceType > -1 && ui.iStatus != (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "Device=";
                sWebRequest += ui.iDeviceType.ToString();
                sWebRequest += "&";
            }

            // Location is sent for skipped and non-skipped jobs alike whenever the text is
            // non-empty.
            if (ui.sLatitude.Length > 0)
            {
                sWebRequest += "Lat=";
                sWebRequest += Uri.EscapeDataString(ui.sLatitude);
                sWebRequest += "&";
            }

            if (ui.sLongitude.Length > 0)
            {
                sWebRequest += "Long=";
                sWebRequest += Uri.EscapeDataString(ui.sLongitude);
                sWebRequest += "&";
            }

            // The skip fields mirror the ones above: they are sent only when iStatus is the
            // skipped status, and a SkipCodeID of 0 is still included because the test is > -1.
            if (ui.iSkipReasonID > -1 && ui.iStatus == (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "SkipCodeID=";
                sWebRequest += ui.iSkipReasonID.ToString();
                sWebRequest += "&";
            }

            if (ui.sSkipNotes.Length > 0 && ui.iStatus == (int)db.eStatusID.eStatusMarkSkipped)
            {
                sWebRequest += "SkipNote=";
                sWebRequest += Uri.EscapeDataString(ui.sSkipNotes);
                sWebRequest += "&";
            }

            // ExtraItem and ExtraService are always appended, even when empty, which yields
            // "ExtraItem=&".
            sWebRequest += "ExtraItem=";
            sWebRequest += Uri.EscapeDataString(ui.sExtraItems);
            sWebRequest += "&";
            sWebRequest += "ExtraService=";
            sWebRequest += Uri.EscapeDataString(ui.sExtraServices);
            sWebRequest += "&";

            if (ui.sStampStatusChange.Length > 0)
            {
                sWebRequest += "Stamp=";
                sWebRequest += Uri.EscapeDataString(ui.sStampStatusChange);
                sWebRequest += "&";
            }

            return bRet;
        }

        /// <summary>
        /// Builds a download URL into sWebRequest for the given action, timestamp and up to three
        /// optional arguments; it sends nothing and always returns true. Unlike AssemblePost,
        /// eSAUpdateInstall maps to the code "ui" here.
        /// </summary>
        public bool AssembleRequest(eSyncActions action, string sTimeStamp, string sArg1, string sArg2, string sArg3)
        {
            sWebRequest = Globals.sBaseSyncURL;

            sWebRequest += "action=";
            switch (action)
            {
                case eSyncActions.eSAConfigList:
                    sWebRequest += "cl";
                    break;
                case eSyncActions.eSASectionList:
                    sWebRequest += "sl";
                    break;
                case eSyncActions.eSAAccountList:
                    sWebRequest += "al";
                    break;
                case eSyncActions.eSAUpdateInstall:
                    sWebRequest += "ui";
                    break;
            }
            sWebRequest += "&";

            sWebRequest += "siteid=" + Globals.sSiteID + "&";
            sWebRequest += "login=" + Globals.sLogin + "&";
            sWebRequest += "password=" + Globals.sPassword + "&";

            // The timestamp and args are appended unescaped, so callers pass them already
            // URL-encoded. An empty stamp still sends ts, using a fixed value whose space is
            // already written as %20.
            if (sTimeStamp.Length > 0)
            {
                sWebRequest += "ts=";
                sWebRequest += sTimeStamp;
                sWebRequest += "&";
            }
            else
            {
                sWebRequest += "ts=1970-01-01%2000:00:00&";
            }

            // Each arg is included only when non-empty, so passing "" for arg1 and "5" for arg2
            // yields just "arg2=5&".
            if (sArg1.Length > 0)
            {
                sWebRequest += "arg1=";
                sWebRequest += sArg1;
                sWebRequest += "&";
            }

            if (sArg2.Length > 0)
            {
                sWebRequest += "arg2=";
                sWebRequest += sArg2;
                sWebRequest += "&";
            }

            if (sArg3.Length > 0)
            {
                sWebRequest += "arg3=";
                sWebRequest += sArg3;
                sWebRequest += "&";
            }
            return true;
        }


        /// <summary>
        /// Sends sWebRequest as a GET and writes the whole response body to the download file that
        /// ParseXML and GetResponse read later. On network or file errors it returns false with a
        /// short text in sErrMessage; iErrCode is cleared and stays 0. The body is not inspected
        /// here, so a server-reported error still returns true and surfaces only in ParseXML.
        /// </summary>
        public bool MakeRequest(ref string sErrMessage, ref int iErrCode)
        {
            bool bRet = true;
            sErrMessage = ""; iErrCode = 0;
            sb = new StringBuilder();

            try
            {
                request = (HttpWebRequest)WebRequest.Create(sWebRequest);
                request.Method = "GET";
                // ReadWriteTimeout is in milliseconds, so stream reads or writes give up after 30
                // seconds.
                request.ReadWriteTimeout = 30000;
                request.AllowWriteStreamBuffering = true;
                request.UserAgent = "";
                request.KeepAlive = false;
                request.ContentType = "application/x-www-form-urlencoded";

                //Get response
                response = (HttpWebResponse)request.GetResponse();
                System.IO.Stream databuf = response.GetResponseStream();
                using (System.IO.StreamReader sr = new System.IO.StreamReader(databuf))
                {
                    databuf.Flush();

                    // File.CreateText truncates an existing file, so each call leaves only this
                    // response on disk.
                    using (TextWriter tw = File.CreateText(Definitions.defDatabaseFolder + Definitions.defXMLDownloadFileName))
                    {
                        tw.Write(sr.ReadToEnd());
                        tw.Close();
                    }
                }

                response.Close();
            }
            catch (WebException e)
            {
                sErrMessage = "";
                // Three common failures get plain text; any other status is formatted by its enum
                // name, e.g. a timeout gives "Error No:Timeout".
                switch (e.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        sErrMessage = "Name Resolution Failure";
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        sErrMessage = "Connection Failure";
                        break;
                    case WebExceptionStatus.ReceiveFailure:
                        sErrMessage = "Receive Failure";
                        break;
                    default:
                        sErrMessage = String.Format("Error No:{0}",e.Status);
                        break;
                }
                bRet = false;
            }
            catch (IOException e)
            {
                sErrMessage = e.Message;
                response.Close();
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Reads a whole file into a byte array sized to its length with one Read call. Open or
        /// read errors are not caught here and reach the caller; the stream is closed in finally
        /// either way.
        /// </summary>
        public static byte[] GetBytesFromFile(string fullFilePath)
        {
            FileStream fs = null;
            try
            {
                fs = File.OpenRead(fullFilePath);
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                return bytes;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }

        }

        /// <summary>
        /// Deletes the file and reports any exception as its full text, stack trace included.
        /// File.Delete does not throw when the file is already gone, so that case returns true.
        /// </summary>
        public bool RemoveImageFile(string sImagePath, ref string sErrMessage)
        {
            bool bRet = true;

            try
            {
                File.Delete(sImagePath);
            }
            catch (Exception e)
            {
                sErrMessage = e.ToString();
                bRet = false;
            }
            return bRet;
        }


        /// <summary>
        /// Maps a two-character server error code to text. An unknown code leaves sDescr as passed
        /// in, and the method returns true in every case.
        /// </summary>
        public bool LookupMobileSyncErr(string sErrCode, ref string sDescr)
        {
            bool bRet = true;

            switch (sErrCode)
            {
                case "e1":
                    sDescr = "Failed to create database object.";
                    break;
                case "e2":
                    sDescr = "Failed to Connect to database.";
                    break;
                case "e3":
                    sDescr = "SiteID, login, password are required.";
                    break;
                case "e4":
                    sDescr = "MySQL select failure in auth_validate";
                    break;
                case "e5":
                    sDescr = "Access Denied - invalid login credentials.";
                    break;
                case "e6":
                    sDescr = "Empty Resultset.";
                    break;
                case "e7":
                    sDescr = "Timestamp (ts) argument is required.";
                    break;
                case "e8":
                    sDescr = "Invalid Action value.";
                    break;
                case "e9":
                    sDescr = "No Row to Update Status, UniqueID invalid.";
                    break;
                case "ea":
                    sDescr = "Image is empty.";
                    break;
                case "eb":
                    sDescr = "Duplicate entry.";
                    break;
                case "ec":
                    sDescr = "Invalid SiteID.";
                    break;
                case "ed":
                    sDescr = "Descr is empty.";
                    break;
                case "ee":
                    sDescr = "Duplicate Image Filename.";
                    break;
            }
            return bRet;
        }


        /// <summary>
        /// Uploads one image as a URL-encoded form POST to Globals.sBaseSyncImageURL, together with
        /// the account ID, file name and description. The reply counts as an error only when it is
        /// longer than one character and starts with '!'; any other reply, including an empty one,
        /// counts as success. iErrCode is never set to anything but 0.
        /// </summary>
        public bool MakePost(int iAccountID, string sImagePath, string sImageFN, string sDescr, ref string sErrMessage, ref int iErrCode)
        {
            bool bRet = true;
            string sStatus = "";
            string sErrorCode = "";
            string sDescription = "";
            string sTempBase64 = "";
            string sBase64;

            sErrMessage = ""; iErrCode = 0;
            // D8 pads to eight digits, e.g. account 42 is sent as "00000042".
            string sAcctID = iAccountID.ToString("D8");


            sWebImagePost = Globals.sBaseSyncImageURL;
            responseString = "";
            

            try
            {
                request = (HttpWebRequest)WebRequest.Create(sWebImagePost);

                string sPost = "action=imgupload";
                sPost += "&siteid=" + Globals.sSiteID;
                sPost += "&login=" + Globals.sLogin;
                sPost += "&password=" + Globals.sPassword;
                sPost += "&accountid=" + sAcctID;

                // A missing or unreadable image raises an IOException subtype, which the catch
                // below turns into sErrMessage.
                byte[] fileContent = GetBytesFromFile(sImagePath);
                sBase64 = Convert.ToBase64String(fileContent);

                //Need to deal convert the + sign prior to posting to PHP.
                sTempBase64 = sBase64.Replace("+", "%2B");

                // In form encoding a '+' decodes to a space, so the Base64 pluses were escaped as
                // %2B just before this; other Base64 characters are sent as they are.
                sPost = sPost + "&image=" + sTempBase64;
                sPost = sPost + "&imageFN=" + Uri.EscapeDataString(sImageFN);
                sPost = sPost + "&descr=" + Uri.EscapeDataString(sDescr);

                // The body is encoded as ASCII and ContentLength is set from this same byte array,
                // so the two agree.
                byte[] bytedata = System.Text.Encoding.ASCII.GetBytes(sPost);

                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = bytedata.Length;
                request.Method = "POST";
                // A 10-second read/write limit, shorter than the 30 seconds MakeRequest allows.
                request.ReadWriteTimeout = 10000;
                request.UserAgent = "";
                request.KeepAlive = true;

                //Grab POST stream and send our form data
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytedata, 0, bytedata.Length);
                }

                //Get response
                response = (HttpWebResponse)request.GetResponse();
                StreamReader reader = new StreamReader(response.GetResponseStream());
                responseString = reader.ReadToEnd();
                reader.Close();

                // Worked replies: "!e5" gives code "e5" and the message "e5Access Denied - invalid
                // login credentials." with no separator. "!zz" gives just "zz", because the lookup
                // leaves the description empty. "!x" fails with an empty message, since a code
                // needs at least three characters.
                if (responseString.Length > 1)
                {
                    sStatus = responseString.Substring(0, 1);
                    if (sStatus == "!")
                    {
                        bRet = false;
                        if (responseString.Length >= 3)
                        {
                            sErrorCode = responseString.Substring(1, 2);
                            iErrCode = 0;
                            if (LookupMobileSyncErr(sErrorCode, ref sDescription))
                                sErrMessage = sErrorCode + sDescription;
                            else
                                sErrMessage = "Error: " + sErrorCode;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                sErrMessage = "";
                switch (e.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        sErrMessage = "Name Resolution Failure";
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        sErrMessage = "Connection Failure";
                        break;
                    case WebExceptionStatus.ReceiveFailure:
                        sErrMessage = "Receive Failure";
                        break;
                    default:
                        sErrMessage = String.Format("Error No:{0}", e.Status);
                        break;
                }
                // Closes the error response, when there is one, so its connection is released.
                if (e.Response != null) e.Response.Close();
                bRet = false;
            }
            catch (IOException e)
            {
                sErrMessage = e.Message;
                bRet = false;
            }

            if (bRet)
                response.Close();

            return bRet;
        }

        /// <summary>
        /// Loads the download file written by MakeRequest and stores its root in nodRoot for the
        /// ParseXMLConfig or ParseXMLAccount call that follows. A malformed file is shown in a
        /// message box and returns false; only XmlException is caught, so other load errors reach
        /// the caller. Any errcode element marks a server error, except e6, which the lookup table
        /// calls an empty result set and which still returns true.
        /// </summary>
        public bool ParseXML(ref string sErrCode, ref string sErrMessage, ref int iErrCode)
        {
            bool bRet = true;

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched.
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.Load(Definitions.defDatabaseFolder + Definitions.defXMLDownloadFileName);
            }
            catch (System.Xml.XmlException ex)
            {
                sErrMessage = ex.Message;
                MessageBox.Show(sErrMessage);
                bRet = false;
            }

            if (!bRet)
                return bRet;
   
            nodRoot = xmlDoc.DocumentElement;
            // errcode is searched anywhere in the document; if several are present, the loop keeps
            // the code and descr of the last one.
            nodErrors = nodRoot.GetElementsByTagName("errcode");
            if (nodErrors.Count > 0)
            {
                foreach (XmlNode nodEntry in nodErrors)
                {
                    sErrCode = nodEntry.InnerText;
                    sErrMessage = nodEntry.Attributes["descr"].InnerText;
                }

                // Even for e6 the code and description remain in sErrCode and sErrMessage, though
                // the result is true.
                if (sErrCode != "e6")
                    bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Returns the raw text of the last download file without XML parsing; an error while
        /// opening or reading comes back as the full exception text.
        /// </summary>
        public bool GetResponse(ref string sResponse, ref string sErrMessage)
        {
            bool bRet = true;
            sErrMessage = "";

            try
            {
                using (TextReader tr = File.OpenText(Definitions.defDatabaseFolder + Definitions.defXMLDownloadFileName))
                {
                    sResponse = tr.ReadToEnd();
                }
            }
            catch (IOException e)
            {
                sErrMessage = e.ToString();
                bRet = false;
            }

            return bRet;
        }


        //
        // Config Handling
        //
        public bool ParseXMLConfig(ref string sErrMessage, ref int iErrCode, ref int iCountUpdated, ref int iCountAdded)
        {
            XmlNodeList nodEntries = nodRoot.GetElementsByTagName("config");
            // One instance is reused for every entry; each field parsed below is overwritten per
            // entry, while iVersion is not touched by this loop.
            ConfigItemClass cfgItem = new ConfigItemClass();
            bool bRet = true;

            // Both counters are zeroed here and then passed by ref to every ConfigItemAddorUpdate
            // call, so they cover this whole parse.
            iCountUpdated = iCountAdded = 0;

            foreach (XmlNode nodEntry in nodEntries)
            {
                // Extract attributes
                try
                {
                    // The unique ID is the element's text content, not an attribute; a missing,
                    // non-numeric or out-of-range value becomes 0.
                    cfgItem.iUniqueID = Convert.ToInt32(nodEntry.InnerText);
                }
                catch (Exception)
                {
                    cfgItem.iUniqueID = 0;
                }

                try
                {
                    cfgItem.iConfigID = Convert.ToInt32(nodEntry.Attributes["configid"].InnerText);
                }
                catch (Exception)
                {
                    cfgItem.iConfigID = 0;
                }

                try
                {
                    cfgItem.iLong1 = Convert.ToInt32(nodEntry.Attributes["long1"].InnerText);
                }
                catch (Exception)
                {
                    cfgItem.iLong1 = 0;
                }
                
                try
                {
                    cfgItem.iLong2 = Convert.ToInt32(nodEntry.Attributes["long2"].InnerText);
                }
                catch (Exception)
                {
                    cfgItem.iLong2 = 0;
                }
                
                try
                {
                    cfgItem.iLong3 = Convert.ToInt32(nodEntry.Attributes["long3"].InnerText);
                }
                catch (Exception)
                {
                    cfgItem.iLong3 = 0;
                }
                
                try
                {
                    // Parsed as a 16-bit value to fit the short field. A missing attribute raises
                    // NullReferenceException and bad text raises FormatException or
                    // OverflowException; all of these are caught and give 0.
                    cfgItem.iDeleted = Convert.ToInt16(nodEntry.Attributes["deleted"].InnerText);
                }
                catch (Exception)
                {
                    cfgItem.iDeleted = 0;
                }

                try
                {
                    // String attributes catch only NullReferenceException, which is what a missing
                    // attribute produces here; that case gives an empty string.
                    cfgItem.sCode = nodEntry.Attributes["code"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sCode = "";
                }

                try
                {
                    cfgItem.sDescr = nodEntry.Attributes["descr"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sDescr = "";
                }

                try
                {
                    cfgItem.sText1Qual = nodEntry.Attributes["text1qual"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sText1Qual = "";
                }

                try
                {
                    cfgItem.sText1 = nodEntry.Attributes["text1"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sText1 = "";
                }

                try
                {
                    cfgItem.sText2Qual = nodEntry.Attributes["text2qual"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sText2Qual = "";
                }

                try
                {
                    cfgItem.sText2 = nodEntry.Attributes["text2"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sText2 = "";
                }

                try
                {
                    cfgItem.sText3Qual = nodEntry.Attributes["text3qual"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sText3Qual = "";
                }

                try
                {
                    cfgItem.sText3 = nodEntry.Attributes["text3"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sText3 = "";
                }

                try
                {
                    cfgItem.sStampUpdated = nodEntry.Attributes["stamp_updated"].InnerText;
                }
                catch (NullReferenceException)
                {
                    cfgItem.sStampUpdated = "";
                }

                // Config ItemAdd
                bRet = GlobalVars.dbi.ConfigItemAddorUpdate(cfgItem, ref sErrMessage, ref iErrCode, ref iCountUpdated, ref iCountAdded);

                // Abort if something went terribly wrong
                if (!bRet)
                    break;
            }

            // False means ConfigItemAddorUpdate failed on some entry; the loop stopped there,
            // leaving later entries unprocessed and the error fields as that call left them.
            return bRet;
        }

        //
        // Account Handling
        //
        public bool ParseXMLAccount(ref string sErrMessage, ref int iErrCode, ref int iCountUpdated, ref int iCountAdded)
        {
            // Walks every account element in document order. Each is written through
            // AccountItemAddorUpdate and, when it has a note attribute, through
            // AccountNoteAddorUpdate as well.
            XmlNodeList nodEntries = nodRoot.GetElementsByTagName("account");
            // One instance is reused for all entries; fields this loop does not assign, such as
            // the new-meter, location, extras and skip fields, are left untouched by it.
            AccountItemClass acctItem = new AccountItemClass();
            bool bRet = true;
            // Note counts are kept apart from the account counters and are not returned. Unlike
            // ParseXMLConfig, this method does not zero iCountUpdated and iCountAdded, so they
            // continue from the caller's values.
            int iNoteUpdated = 0, iNoteAdded = 0;

            foreach (XmlNode nodEntry in nodEntries)
            {
                // Extract attributes
                try
                {
                    acctItem.iUniqueID = Convert.ToInt32(nodEntry.InnerText);
                }
                catch (Exception)
                {
                    acctItem.iUniqueID = 0;
                }


                try
                {
                    acctItem.sAccountCode = nodEntry.Attributes["accountcode"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sAccountCode = "";
                }


                try
                {
                    acctItem.iServiceNo = Convert.ToInt32(nodEntry.Attributes["serviceno"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iServiceNo = 0;
                }


                try
                {
                    acctItem.sName = nodEntry.Attributes["name"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sName = "";
                }

                try
                {
                    acctItem.sAddress1 = nodEntry.Attributes["address1"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sAddress1 = "";
                }

                try
                {
                    acctItem.sAddress2 = nodEntry.Attributes["address2"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sAddress2 = "";
                }

                try
                {
                    acctItem.sMeterSN = nodEntry.Attributes["metersn"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sMeterSN = "";
                }

                try
                {
                    acctItem.sAMRSN = nodEntry.Attributes["amrsn"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sAMRSN = "";
                }

                try
                {
                    acctItem.sRouteID = nodEntry.Attributes["routeid"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sRouteID = "";
                }

                try
                {
                    acctItem.iSectionID = Convert.ToInt32(nodEntry.Attributes["sectionid"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iSectionID = 0;
                }

                try
                {
                    acctItem.iMeterTypeID = Convert.ToInt32(nodEntry.Attributes["metertypeid"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iMeterTypeID = 0;
                }

                try
                {
                    acctItem.iReadTypeID = Convert.ToInt32(nodEntry.Attributes["readtypeid"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iReadTypeID = 0;
                }

                try
                {
                    acctItem.iMeterResolutionID = Convert.ToInt32(nodEntry.Attributes["meterresolutionid"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iMeterResolutionID = 0;
                }

                try
                {
                    acctItem.iStatus = Convert.ToInt32(nodEntry.Attributes["status"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iStatus = 0;
                }

                // The installer is always cleared for downloaded accounts rather than read from
                // the XML.
                acctItem.iInstallerID = 0;

                try
                {
                    // The server's curreading attribute becomes the previous reading, iPrvReading.
                    acctItem.iPrvReading = Convert.ToInt32(nodEntry.Attributes["curreading"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iPrvReading = 0;
                }

                try
                {
                    acctItem.iDeleted = Convert.ToInt16(nodEntry.Attributes["deleted"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iDeleted = 0;
                }

                try
                {
                    // Version is parsed as 16-bit, so text outside -32768..32767 lands in the
                    // catch and becomes 0, e.g. "40000" gives 0.
                    acctItem.iVersion = Convert.ToInt16(nodEntry.Attributes["version"].InnerText);
                }
                catch (Exception)
                {
                    acctItem.iVersion = 0;
                }

                try
                {
                    acctItem.sStampUpdated = nodEntry.Attributes["stamp_updated"].InnerText;
                }
                catch (NullReferenceException)
                {
                    acctItem.sStampUpdated = "";
                }

                // Account ItemAdd
                bRet = GlobalVars.dbi.AccountItemAddorUpdate(acctItem, ref sErrMessage, ref iErrCode, ref iCountUpdated, ref iCountAdded);

                // The account's note, kept in table Note
                if (bRet && nodEntry.Attributes["note"] != null)
                    bRet = GlobalVars.dbi.AccountNoteAddorUpdate(acctItem.sAccountCode, acctItem.iServiceNo, nodEntry.Attributes["note"].InnerText, ref sErrMessage, ref iErrCode, ref iNoteUpdated, ref iNoteAdded);

                // Abort if something went terribly wrong
                if (!bRet)
                    break;
            }

            // False means an account or note write failed and the loop stopped at that entry.
            return bRet;
        }
    }
}
