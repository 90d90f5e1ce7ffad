/*
 * Wraps a SQL Server Compact database file whose path is the folder and the name joined with
 * nothing between them. Callers check DoesDatabaseExist, call CreateDB if needed, and then call
 * ConnectDB to open the one connection that every query method draws commands from. Queries are
 * built as SQL text from a table, a where clause and column names, and results come back through
 * ref parameters with a bool. The add-or-update methods probe for a row first, then build an
 * update or an insert with text escaped by SqlText and run it through
 * GlobalVars.dbi.ExecuteNonQuery.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace FenreBex
{
    class db
    {

        /// <summary>
        /// Joined directly to sDBName to form the file path, so it must end with a path separator.
        /// For example, a folder ending in a backslash followed by "data.sdf" gives the full file
        /// path.
        /// </summary>
        string sDBFolder;
        string sDBName;

        /// <summary>
        /// The single connection shared by every command built in this class. It is null until
        /// ConnectDB succeeds and becomes null again after DisconnectDB.
        /// </summary>
        SqlCeConnection cesqlConn;
        /// <summary>
        /// Caches only a positive result from DoesDatabaseExist; once set, the file is no longer
        /// checked.
        /// </summary>
        bool bDatabaseExists;

        /// <summary>
        /// Explicit numeric values, so each member keeps its number whatever the order of
        /// declaration.
        /// </summary>
        public enum eSettingID
        {
            eSettingLogin = 1021,
            eSettingIDSiteID = 1022,
            eSettingPassword = 1023,
            eSettingCurrentSection = 1024, 
            eSettingGPSEnabled = 1025,
            eSettingGPSCommPort = 1026,
            eSettingGPSGPSisBluetooth = 1027,
            eSettingGPSBaud = 1028,
            eSettingRtoLReading = 1029,
            eSettingShowAllSections = 1030,
            eSettingDefaultNewReadtoZero = 1031
        }

        /// <summary>
        /// Explicit values from 0 to 7, held as integers.
        /// </summary>
        public enum eStatusID
        {
	        eStatusNotComplete  =0,
	        eStatusMarkComplete =1,
	        eStatusUploadedOK   =2,
	        eStatusUploadedErr  =3,
	        eStatusAppointSet   =4,
	        eStatusMarkSkipped  =5,
	        eStatusUploadedSkipOK =6,
	        eStatusUploadedSkipErr =7
        }

        /// <summary>
        /// db constructor
        /// </summary>
        /// <param name="sDatabaseFolder"></param>
        /// <param name="sDatabaseName"></param>
        public db(string sDatabaseFolder, string sDatabaseName)
        {
            sDBFolder = sDatabaseFolder;
            sDBName = sDatabaseName;
            cesqlConn = null;
            bDatabaseExists = false;
        }

        /// <summary>
        /// Escapes a text value for use inside a quoted SQL literal.
        /// </summary>
        private static string SqlText(string s)
        {
            // A null input comes back null. When a caller concatenates the result, C# turns it
            // into an empty string, so the SQL literal becomes ''.
            if (s == null) return s;
            // Doubles each single quote so the text stays inside its quoted literal. For example,
            // it's becomes it''s, which the database reads back as it's.
            return s.Replace("'", "''");
        }

        /// <summary>
        /// does db exist in Flash???
        /// </summary>
        /// <returns></returns>
        public bool DoesDatabaseExist()
        {
            bool bResult=true;
            // A cached true skips the file check. A false result is not cached, so later calls
            // check the file again.
            if (bDatabaseExists==true)
            {
                return true; // we now assume that this just works... but it might disappear because of a file error...
            }
            else
            {
                // Only tests that the file exists; it does not open the file or check its
                // contents.
                if (File.Exists(sDBFolder + sDBName))
                {
                    bDatabaseExists = true;
                    bResult = true;
                }
                else
                {
                    bDatabaseExists = false;
                    bResult = false;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Create the db in Flash
        /// </summary>
        /// <returns></returns>
        public bool CreateDB(ref string sErrMessage, ref int iErrCode)
        {
            bool bResult=true;
            try
            {
                // Uses the same Data Source string as ConnectDB, so both refer to the same file.
                SqlCeEngine cese = new SqlCeEngine("Data Source = " + sDBFolder + sDBName);
                // Does not set bDatabaseExists; the next DoesDatabaseExist call finds the new file
                // on disk.
                cese.CreateDatabase();  // we now assume this is left open...
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iErrCode = ceErr.HResult;
                bResult=false;
            }
            return bResult;
        }


        /// <summary>
        /// Connect to previously created db
        /// </summary>
        /// <returns></returns>
        public bool ConnectDB(ref string sErrMessage, ref int iErrCode)
        {
            bool bResult=true;
            try
            {
                // The field is cleared before the attempt, so a failed open leaves IsDBOpen
                // returning false.
                cesqlConn = null;
                cesqlConn = new SqlCeConnection("Data Source = " + sDBFolder + sDBName);
                cesqlConn.Open();
            }
            catch (SqlCeException ceerr)
            {
                // Cleared again on failure so a half-built connection is never used by the query
                // methods.
                cesqlConn = null;
                sErrMessage = ceerr.ToString();
                iErrCode = ceerr.HResult;
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// disconnect from an opened db
        /// </summary>
        /// <returns></returns>
        public bool DisconnectDB(ref string sErrMessage, ref int iResult)
        {
            bool bResult = true;
            try
            {
                // Requires a connection from a successful ConnectDB, since it is called on the
                // field directly.
                cesqlConn.Close();
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iResult = ceErr.HResult;
                bResult = false;
            }

            // Cleared whether or not Close threw, so IsDBOpen reports false after any disconnect
            // attempt.
            cesqlConn = null;

            return bResult;
        }

        /// <summary>
        /// Reports only whether a connection object is held, not the connection's own state.
        /// </summary>
        public bool IsDBOpen()
        {
            if (cesqlConn == null)
                return false;
            else
                return true;
        }
        


        /// <summary>
        /// SELECT: Create and execute a command which returns an integer from a query. This will only retrieve the first row.
        /// </summary>
        /// <param name="sTable">Table to search in</param>
        /// <param name="sWhereClause">fields to search by</param>
        /// <param name="sColName">Name of the column we want to return</param>
        /// <param name="iResult">return value of the search</param>
        /// <param name="sErrMessage">Standard Error Messages</param>
        /// <param name="iErrCode">Error number if err.</param>
        /// <returns></returns>
        public bool SelectReturnIntCol(string sTable, string sWhereClause, string sColName, 
                                       ref int iResult, ref string sErrMessage, ref int iErrCode)
        {
            // Cleared on entry, so an empty message after a false return means no row matched,
            // while a non-empty one means the query failed.
            sErrMessage = "";
            bool bResult = true;
            // Created outside the try block, so a connection from ConnectDB must already be in
            // place.
            SqlCeCommand cesqlcmd = cesqlConn.CreateCommand();
            try
            {
                SqlCeDataReader sqlRead = null;
                // For example, table "Config", clause "UniqueID = 5" and column "Long1" give
                // "select Long1 from Config where UniqueID = 5". The clause is inserted as
                // written.
                cesqlcmd.CommandText = "select " + sColName + " from " + sTable + " where " + sWhereClause;
                sqlRead = cesqlcmd.ExecuteReader();
                // Only the first row is read; any further rows are ignored.
                if (sqlRead.Read() == true)
                {
                    iResult = Convert.ToInt32(sqlRead[sColName]);
                    bResult = true;
                }
                else
                {
                    // No matching row yields 0 with a false return. A caller that uses the value
                    // must check the bool to tell this apart from a stored 0.
                    iResult = 0;
                    bResult = false;
                }
                sqlRead.Close();
                sqlRead.Dispose();
                cesqlcmd.Dispose();
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iErrCode = ceErr.HResult;
                bResult = false;
            }
            return bResult;
        }


        public bool SelectReturnStringCol(string sTable, string sWhereClause, string sColName,
                                       ref string sResult, ref string sErrMessage, ref int iErrCode)
        {
            // Cleared on entry so the add-or-update methods can tell "no row" (empty message) from
            // "query failed" (message set).
            sErrMessage = "";
            bool bResult = true;
            SqlCeCommand cesqlcmd = cesqlConn.CreateCommand();
            try
            {
                SqlCeDataReader sqlRead = null;
                cesqlcmd.CommandText = "select " + sColName + " from " + sTable + " where " + sWhereClause;
                sqlRead = cesqlcmd.ExecuteReader();
                if (sqlRead.Read() == true)
                {
                    // A NULL column becomes an empty string through DBNull's ToString, but the
                    // return is still true because a row exists.
                    sResult = sqlRead[sColName].ToString();
                    bResult = true;
                }
                else
                {
                    // A missing row also gives an empty string, so only the bool tells a NULL
                    // value apart from an absent row.
                    sResult = "";
                    bResult = false;
                }
                sqlRead.Close();
                sqlRead.Dispose();
                cesqlcmd.Dispose();
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iErrCode = ceErr.HResult;
                bResult = false;
            }
            return bResult;
        }

        

        public bool SelectMaxStampUpdate(string sTable, string sWhereClause, 
                                       ref string sResult, ref string sErrMessage, ref int iErrCode)
        {
            sErrMessage = "";
            bool bResult = true;
            SqlCeCommand cesqlcmd = cesqlConn.CreateCommand();
            try
            {
                SqlCeDataReader sqlRead = null;
                // Style 120 formats the newest stamp_updated as yyyy-mm-dd hh:mi:ss. MAX always
                // produces exactly one row, so when nothing matches, Read still succeeds and the
                // value is NULL.
                cesqlcmd.CommandText = "select convert(nvarchar, max(stamp_updated),120) as maxstamp from " + sTable + " where " + sWhereClause;
                sqlRead = cesqlcmd.ExecuteReader();
                if (sqlRead.Read() == true)
                {
                    // With no matching rows, the NULL maximum gives an empty string with a true
                    // return. So an empty string plus true means the filter matched nothing.
                    sResult = sqlRead["maxstamp"].ToString();
                    bResult = true;
                }
                else
                {
                    sResult = "";
                    bResult = false;
                }
                sqlRead.Close();
                sqlRead.Dispose();
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iErrCode = ceErr.HResult;
                bResult = false;
            }
            // Disposed after the try block so the command is released on both the success path and
            // the SqlCeException path.
            cesqlcmd.Dispose();
            return bResult;
        }


        /// <summary>
        /// Returns a DataReader for us to run with for whatever we want 
        /// </summary>
        /// <param name="sTable">Table to search in</param>
        /// <param name="sWhereClause">fields to search by</param>
        /// <param name="sColumnList">The list of columns we want to return</param>
        /// <param name="sqlRead">the reader, set only when the search returned rows</param>
        /// <param name="sErrMessage">Standard Error Messages</param>
        /// <param name="iErrCode">Error number if err.</param>
        /// <returns></returns>
        public bool SelectReturnReader(string sTable, string sWhereClause, string sColumnList,
                                       ref SqlCeDataReader sqlRead, ref string sErrMessage, ref int iErrCode)
        {
            // Requires an open connection from ConnectDB.
            SqlCeCommand cesqlcmd = cesqlConn.CreateCommand();
            sErrMessage = "";
            SqlCeDataReader sqlResult;
            bool bResult = true;
            try
            {
                sqlResult = null;
                cesqlcmd.CommandText = "select " + sColumnList + " from " + sTable + " where " + sWhereClause;
                // A scrollable result set is requested, and HasRows decides whether the reader is
                // handed back.
                sqlResult = cesqlcmd.ExecuteResultSet(ResultSetOptions.Scrollable);
                if (sqlResult.HasRows == true)
                {
                    // On true, the caller owns the open reader and must close and dispose it.
                    sqlRead = sqlResult;
                    bResult = true;
                }
                else
                {
                    // On false, the empty reader is closed here and the sqlRead argument is left
                    // as it was passed in.
                    sqlResult.Close();
                    sqlResult.Dispose();
                    bResult = false;
                }
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iErrCode = ceErr.HResult;
                bResult = false;
            }
            cesqlcmd.Dispose();
            return bResult;
        }


        
        /// <summary>
        /// Create and execute Insert, Update or Delete statement
        /// </summary>
        /// <param name="sCmd"></param>
        /// <returns></returns>
        public bool ExecuteNonQuery(string sCmd, ref string sErrMessage, ref int iErrCode)
        {
            // Runs any statement text unchanged, so callers must build and escape it themselves.
            SqlCeCommand cesqlcmd = cesqlConn.CreateCommand();
            sErrMessage = "";
            bool bResult = true;
            try
            {
                cesqlcmd.CommandText = sCmd;
                // The affected-row count is discarded. An update that matches no rows still
                // returns true.
                cesqlcmd.ExecuteNonQuery();
            }
            catch (SqlCeException ceErr)
            {
                sErrMessage = ceErr.ToString();
                iErrCode=ceErr.HResult;
                bResult = false;
            }

            cesqlcmd.Dispose();
            return bResult;
        }
        


        /// <summary>
        /// This routine adds or updates a config item to the db. 
        /// The update is based on the UniqueID which should be specified correctly in the calling routine.
        /// </summary>
        /// <param name="ci"> the item.</param>
        /// <param name="sErrMessage"> the error message variable</param>
        /// <param name="iErrCode"> error code from </param>
        /// <param name="iCountUpdated"> number updated </param>
        /// <param name="iCountAdded"> number added </param>
        /// <returns></returns>
        public bool ConfigItemAddorUpdate(ConfigItemClass ci, ref string sErrMessage,
                                          ref int iErrCode, ref int iCountUpdated, ref int iCountAdded)
        {

            bool bResult = true;
            string sTableName = "Config";
            string sWhere;
            string sColumn = "Code";
            string sUICode = "";
            // Error outputs are reset on entry so the emptiness test on sErrMessage below reflects
            // only this call.
            iErrCode = 0;
            sErrMessage = "";

            // Existence is decided by UniqueID alone. For example, UniqueID 42 gives the clause
            // "UniqueID = 42".
            sWhere = "UniqueID = " + ci.iUniqueID.ToString();
            // Succeeds when a row is read, whatever its Code value. An empty or NULL Code still
            // counts as an existing record.
            if (SelectReturnStringCol (sTableName, sWhere, sColumn, ref sUICode, ref sErrMessage, ref iErrCode) == true)
            {   // record exists so we are updating it.
                // Every column of the item is written except Long1, so a value already stored in
                // Long1 (which SetSectionState writes) survives a refresh of the same record.
                string sSQL = "update " + sTableName + " set ConfigID = " + ci.iConfigID.ToString() +
                               ", Code = '" + SqlText(ci.sCode) + "', Descr = '" + SqlText(ci.sDescr) +
                               "', Text1Qual = '" + SqlText(ci.sText1Qual) + "', Text1 = '" + SqlText(ci.sText1) +
                               "', Text2Qual = '" + SqlText(ci.sText2Qual) + "', Text2 = '" + SqlText(ci.sText2) +
                               "', Text3Qual = '" + SqlText(ci.sText3Qual) + "', Text3 = '" + SqlText(ci.sText3) +
                               "', Long2 = " + ci.iLong2.ToString() + 
                               ", Long3 = " + ci.iLong3.ToString() +
                               ", stamp_updated = '" + SqlText(ci.sStampUpdated) + "', Version = " + ci.iVersion.ToString() +
                               ", Deleted = " + ci.iDeleted.ToString() + " where UniqueID = " + ci.iUniqueID.ToString();
                try
                {
                    // The catch below covers any exception from this call. The SqlCeException path
                    // inside ExecuteNonQuery instead returns false with the message filled in.
                    bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
                }
                catch
                {
                    bResult = false;
                    return bResult;
                }
                
                // finally update the count
                if (bResult == true) iCountUpdated = iCountUpdated + 1; 
            }
            else
            {
                // A false probe with a message set means the lookup itself failed. Returning here
                // stops an insert that could duplicate an existing UniqueID.
                if (sErrMessage.Length > 0) { return false; }
                // Unlike the update, the insert also sets Long1 from the item, giving a new record
                // its first value for that column.
                string sSQL = "insert into " + sTableName + " (UniqueID, ConfigID, Code, Descr, "+
                                    "Text1Qual, Text1, Text2Qual, Text2, Text3Qual, Text3, "+
                                    " Long1, Long2, Long3, stamp_updated, Deleted, Version) values (" +
                                    ci.iUniqueID.ToString() + ", " +
                                    ci.iConfigID.ToString() + ", '" +
                                    SqlText(ci.sCode) + "', '" + SqlText(ci.sDescr) + 
                                    "', '" + SqlText(ci.sText1Qual) + "', '" + SqlText(ci.sText1) + 
                                    "', '" + SqlText(ci.sText2Qual) + "', '" + SqlText(ci.sText2) +
                                    "', '" + SqlText(ci.sText3Qual) + "', '" + SqlText(ci.sText3) + 
                                    "', " + ci.iLong1.ToString() + ", " + ci.iLong2.ToString() + ", " + ci.iLong3.ToString() +
                                    ", '" + SqlText(ci.sStampUpdated) + 
                                    "', " + ci.iDeleted.ToString() + ", " + ci.iVersion.ToString() + 
                                    " ) ";
                try
                {
                    bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
                }
                catch
                {
                    bResult = false;
                    return bResult;
                }
                // finally update the count
                if (bResult == true) iCountAdded = iCountAdded + 1; 
            }

            return bResult;
        }

        /// <summary>
        /// This routine adds or updates an account item to the db. 
        /// The update is based on the UniqueID which should be specified correctly in the calling routine.
        /// </summary>
        /// <param name="ai">the item</param>
        /// <param name="sErrMessage">Standard Error message</param>
        /// <param name="iErrCode">error code</param>
        /// <param name="iCountUpdated">count of positions updated</param>
        /// <param name="iCountAdded">count of positions added</param>
        /// <returns></returns>
        public bool AccountItemAddorUpdate(AccountItemClass ai, ref string sErrMessage,
                                          ref int iErrCode, ref int iCountUpdated, ref int iCountAdded)
        {
            bool bResult = true;
            string sTableName = "Account";
            string sWhere;
            // Only the existence of a row matters here; the value read from AccountCode is not
            // used.
            string sColumn = "AccountCode";  // we could have done serviceno here as well.
            string sTemp = "";
            iErrCode = 0;
            sErrMessage = "";

            sWhere = "UniqueID = " + ai.iUniqueID.ToString();
            if (SelectReturnStringCol(sTableName, sWhere, sColumn, ref sTemp, ref sErrMessage, ref iErrCode) == true)
            {   // record exists so we are updating it.
                // The update leaves NewMeterSN, NewAMRSN, NewRouteID, NewMeterResolutionID, the
                // three readings, DeviceTypeID, Latitude, Longitude and stamp_status_change alone,
                // so values saved by AccountUpdateEditedFields are kept. It does overwrite Status,
                // InstallerID, SkipReasonID, SkipNotes, AMRSN, ExtraItems and ExtraServices.
                string sSQL = "update " + sTableName + 
                           " set AccountCode = '" + SqlText(ai.sAccountCode) + "', ServiceNo = " + ai.iServiceNo.ToString() + 
                            ", Name = '" + SqlText(ai.sName) + "', Address1 = '" + SqlText(ai.sAddress1) + 
                            "', Address2 = '" + SqlText(ai.sAddress2) + "', MeterSN = '" + SqlText(ai.sMeterSN) + 
                            "', AMRSN = '" + SqlText(ai.sAMRSN) + "', RouteID = '" + SqlText(ai.sRouteID) + "', SectionID = " + ai.iSectionID.ToString() + 
                            ", MeterTypeID = " + ai.iMeterTypeID.ToString() + ", ReadTypeID = " + ai.iReadTypeID.ToString() + 
                            ", MeterResolutionID = " + ai.iMeterResolutionID.ToString() + ", Status = " + ai.iStatus.ToString() + 
                            ", InstallerID = " + ai.iInstallerID.ToString() + ", ExtraItems = '" + SqlText(ai.sExtraItems) +
                            "', ExtraServices = '" + SqlText(ai.sExtraServices) +
                            "', SkipReasonID =  " + ai.iSkipReasonID.ToString() + ", SkipNotes = '" + SqlText(ai.sSkipNotes) + 
                            "', stamp_updated = '" + SqlText(ai.sStampUpdated) + 
                            "', Deleted = " + ai.iDeleted.ToString() + ", Version = " + ai.iVersion.ToString() + 
                            " where UniqueID = " + ai.iUniqueID.ToString(); 
                try
                {
                    bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
                }
                catch
                {
                    bResult = false;
                    return bResult;
                }

                // finally update the count
                if (bResult == true) iCountUpdated = iCountUpdated + 1; 
            }
            else
            {
                // A lookup failure returns false without inserting. Only a clean "no row" result
                // leads on to the insert.
                if (sErrMessage.Length > 0) { return false; }
                // The insert fills every column, including the New fields and readings from the
                // item, and writes stamp_status_change as NULL.
                string sSQL = "insert into " + sTableName +
                              " (UniqueID, AccountCode, ServiceNo, Name, Address1, Address2, MeterSN, NewMeterSN, AMRSN, NewAMRSN, "+
                              "RouteID, NewRouteID, SectionID, MeterTypeID, ReadTypeID, MeterResolutionID, NewMeterResolutionID, Status, InstallerID, "+
                              "PrvReading, OldReading, NewReading, DeviceTypeID, Latitude, Longitude, ExtraItems, ExtraServices, SkipReasonID, SkipNotes, "+
                              "stamp_updated, stamp_status_change, Deleted, Version) values (" +
                                ai.iUniqueID.ToString() + ", '" + SqlText(ai.sAccountCode) + "', '" + ai.iServiceNo + "', '" + SqlText(ai.sName) + 
                                "', '" + SqlText(ai.sAddress1) + "', '" + SqlText(ai.sAddress2) + "', '" + SqlText(ai.sMeterSN) + "', '" + SqlText(ai.sNewMeterSN) +
                                "', '" + SqlText(ai.sAMRSN) + "', '" + SqlText(ai.sNewAMRSN) +
                                "', '" + SqlText(ai.sRouteID) + "', '" + SqlText(ai.sNewRouteID) + "', " + ai.iSectionID.ToString() + 
                                ", " + ai.iMeterTypeID.ToString() + ", " + ai.iReadTypeID.ToString() + 
                                ", " + ai.iMeterResolutionID.ToString() + ", " + ai.iNewMeterResolutionID.ToString() +
                                ", " + ai.iStatus.ToString() + ", " + ai.iInstallerID.ToString() + 
                                ", " + ai.iPrvReading.ToString() + ", " + ai.iOldReading.ToString() + ", " + ai.iNewReading.ToString() + 
                                ", " + ai.iDeviceTypeID.ToString() + 
                                ", '" + SqlText(ai.sLatitude) + "', '" + SqlText(ai.sLongitude) + "', '" + SqlText(ai.sExtraItems) + "', '" + SqlText(ai.sExtraServices) + 
                                "', " + ai.iSkipReasonID.ToString() +
                                ", '" + SqlText(ai.sSkipNotes) + "', '" + SqlText(ai.sStampUpdated) + "', null, " +
                                ai.iDeleted.ToString() + ", " + ai.iVersion.ToString() + 
                                " ) ";
                try
                {
                    bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
                }
                catch
                {
                    bResult = false;
                    return bResult;
                }
                // finally update the count
                if (bResult == true) iCountAdded = iCountAdded + 1; 
            }

            return bResult;
        }


        /// <summary>
        /// We save the fields the user edited in a record 
        /// </summary>
        /// <param name="ai"></param>
        /// <returns></returns>
        public bool AccountUpdateEditedFields(AccountItemClass ai, ref string sErrMessage, ref int iErrCode)
        {
            bool bResult = true;
            string sTableName = "Account";
            iErrCode = 0;
            sErrMessage = "";
             
            // String.Concat turns the integer fields into text, so no explicit ToString calls are
            // needed. Only the fields that can be edited are written; stamp_updated, Version and
            // Deleted are left as stored.
            string sSQL = String.Concat("update ", sTableName,
                        " set NewMeterSN = '", SqlText(ai.sNewMeterSN),"', NewAMRSN = '", SqlText(ai.sNewAMRSN),
                        "', AMRSN = '", SqlText(ai.sAMRSN), "', NewRouteID = '", SqlText(ai.sNewRouteID),
                        "', NewMeterResolutionID = ", ai.iNewMeterResolutionID, ", Status = ", ai.iStatus,
                        ", InstallerID = ", ai.iInstallerID, ", OldReading = ", ai.iOldReading,
                        ", NewReading = ", ai.iNewReading, ", DeviceTypeID = ", ai.iDeviceTypeID,
                        ", SkipReasonID = ", ai.iSkipReasonID, ", SkipNotes = '", SqlText(ai.sSkipNotes),
                        "', Latitude = '", SqlText(ai.sLatitude), "', Longitude = '", SqlText(ai.sLongitude),
                        "', ExtraServices = '", SqlText(ai.sExtraServices), "', ExtraItems = '", SqlText(ai.sExtraItems),
                        "', stamp_status_change = '", SqlText(ai.sStampStatusChange), "' where UniqueID = ", ai.iUniqueID.ToString());

            try
            {
                // There is no existence check first. An unknown UniqueID updates no rows and still
                // returns true.
                bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
            }
            catch
            {
                bResult = false;
                return bResult;
            }

            return bResult;
        }

        /// <summary>
        /// We set a status when the user makes changes to a record 
        /// </summary>
        /// <param name="iUniqueID"></param>
        /// <param name="iStatus"></param>
        /// <returns></returns>
        public bool AccountUpdateStatus(int iUniqueID, int iStatus, ref string sErrMessage, ref int iErrCode)
        {
            bool bResult = true;
            sErrMessage = "";
            iErrCode = 0;
            string sTableName = "Account";

            // Changes only the Status column. As with the other updates, a UniqueID with no row
            // still returns true.
            string sSQL = "update " + sTableName + " set Status = " + iStatus.ToString() +
               " where UniqueID = " + iUniqueID.ToString();

            try
            {
                bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
            }
            catch
            {
                bResult = false;
                return bResult;
            }

            return bResult;
        }


        /// <summary>
        /// This routine adds or updates a note to the db. 
        /// </summary>
        /// <param name="s_Account_ID"> the account id.</param>
        /// <param name="i_ServiceNo"> the service no.</param>
        /// <param name="s_Note"> note to write.</param>
        /// <param name="sErrMessage"> the error message variable</param>
        /// <param name="iErrCode"> error code from </param>
        /// <param name="iCountUpdated"> number updated </param>
        /// <param name="iCountAdded"> number added </param>
        /// <returns></returns>
        public bool AccountNoteAddorUpdate(string s_Account_ID, int i_ServiceNo,  string s_Note, ref string sErrMessage,
                                          ref int iErrCode, ref int iCountUpdated, ref int iCountAdded)
        {
            bool bResult = true;
            string sTableName = "Note";
            string sWhere;
            string sColumn = "AccountCode";
            string sUICode = "";
            iErrCode = 0;
            sErrMessage = "";

            // The note is keyed on account code plus service number. For example, account ab'c
            // with service 3 gives "AccountCode = 'ab''c' and ServiceNo = 3".
            sWhere = "AccountCode = '" + SqlText(s_Account_ID) + "' and ServiceNo = " + i_ServiceNo.ToString();
            if (SelectReturnStringCol(sTableName, sWhere, sColumn, ref sUICode, ref sErrMessage, ref iErrCode) == true)
            {   // record exists so we are updating it.
                // The same clause is reused, so every Note row matching both keys receives the new
                // text.
                string sSQL = "update " + sTableName +
                               " set Note = '" + SqlText(s_Note) +
                                "' where " + sWhere;
                try
                {
                    bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
                }
                catch
                {
                    bResult = false;
                    return bResult;
                }

                // finally update the count
                if (bResult == true) iCountUpdated = iCountUpdated + 1;
            }
            else
            {
                // A failed lookup stops here, so no second note is inserted for a key whose lookup
                // failed.
                if (sErrMessage.Length > 0) { return false; }
                // New notes start with Deleted 0 and Version 1; the update branch changes neither
                // of these columns.
                string sSQL = "insert into " + sTableName + " (AccountCode, ServiceNo, Note, Deleted, Version)"+
                              " values ('" + SqlText(s_Account_ID) + "'," + i_ServiceNo + ",'" + SqlText(s_Note) + "',0,1)";
                try
                {
                    bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sErrMessage, ref iErrCode);
                }
                catch
                {
                    bResult = false;
                    return bResult;
                }
                // finally update the count
                if (bResult == true) iCountAdded = iCountAdded + 1;
            }
            return bResult;
        }

        /// <summary>
        /// Set the selected flag in a section
        /// </summary>
        /// <param name="iUniqueID"></param>
        /// <param name="iSelected"></param>
        /// <returns></returns>
        public bool SetSectionState(int iUniqueID, Int16 iSelected)
        {
            bool bResult = true;

            string sTableName = "Config";

            // The error details are collected locally and then dropped, so callers learn only
            // success or failure.
            string sError = "";
            int iCode = 0;

            // Writes the Int16 flag into Config.Long1. This is the column that
            // ConfigItemAddorUpdate leaves unchanged on update, so the stored flag survives later
            // config refreshes.
            string sSQL = "update " + sTableName + " set Long1 = " + iSelected.ToString() +
                " where UniqueID = " + iUniqueID.ToString();

            try
            {
                bResult = GlobalVars.dbi.ExecuteNonQuery(sSQL, ref sError, ref iCode);
            }
            catch
            {
                bResult = false;
                return bResult;
            }

            return bResult;
        }

                
    }
}
