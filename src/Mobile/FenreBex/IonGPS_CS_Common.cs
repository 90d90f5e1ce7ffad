using System;
using System.Globalization;
using System.Text;
using System.IO.Ports;

namespace IonCE_CS_Common
{
    /// <summary>
    /// Reads NMEA text from a serial port and keeps the latest $GPGGA fix as formatted strings.
    /// SerialPort raises DataReceived on its own thread, which writes these fields, while the Get
    /// methods read them on the caller's thread.
    /// </summary>
    class IonGPS
    {
        string sComPortName;
        int iPortBaud;
        bool bBluetoothPort;
        SerialPort serport;

        public bool bPortOpen;

        string sLat, sLong, sLastSentence;
        DateTime dtLastTimeStamp;

        public int iNoSatellites;
        public int iQuality;

        /// <summary>
        /// Construct the Gps class with port number
        /// </summary>
        /// <param name="sPort">The name of the port on the device, use like "COM1"</param>
        /// <param name="bPortIsBluetooth"></param>
        /// <param name="iBaud">The aud rate of the attached device, must be in legal baud lists, see SerialPort.Open()</param>
        public IonGPS(string sPort, bool bPortIsBluetooth, int iBaud)
        {
            sComPortName = sPort;
            bBluetoothPort = bPortIsBluetooth;
            bPortOpen = false;
            sLong = "";
            sLat = "";
            sLastSentence = "";
            iNoSatellites = 0;
            iQuality = 0;
            iPortBaud = iBaud;
        }


        /// <summary>
        /// Opens the Comm port with the needed settings for communicating with the device.
        /// </summary>
        /// <returns>returns true is port opened ok.</returns>
        public bool OpenGPSPort(ref string sErrMessage)
        {
            bool bResult=true;
            serport = new SerialPort(sComPortName, iPortBaud,
                                    Parity.None ,8,
                                    StopBits.One);
            // The event fires only once 512 bytes are waiting. Each event takes a single line with
            // ReadLine, so the other lines stay buffered for later events.
            serport.ReadBufferSize = 512;
            serport.ReceivedBytesThreshold = 512;
            serport.DtrEnable = true;
            serport.RtsEnable = true;

            // Now Attatch an event to the Serial Object.
            serport.DataReceived += new SerialDataReceivedEventHandler(serport_DataReceived);

            // The handler is attached before Open, so events from the first bytes after opening
            // are not missed.
            try
            {
                serport.Open();
                // Set before DiscardInBuffer so that, if the discard throws, the catch knows the
                // port is open and closes it.
                bPortOpen = true;
                serport.DiscardInBuffer(); // dump the first few sentences, without waiting for one.
            }
            catch (Exception ex)
            {
                // A failed Open leaves bPortOpen false, so only a port that actually opened is
                // closed here.
                if (bPortOpen) serport.Close();
                bPortOpen = false;
                sErrMessage = ex.Message;
                bResult=false;
            }
            return bResult;
        }

        /// <summary>
        /// The event attached to the Serial object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void serport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            String sInputData;

            // ReadLine waits for NewLine, "\n" by default. NMEA lines end in CR LF, so a trailing
            // "\r" stays in the last field, which is never parsed.
            String sData = serport.ReadLine();

            // Yes, some devices do send Ascii NULs down the wire from time to time.
            sInputData = sData.Replace("\0", "");  // remove nulls if any

            // Under 7 characters cannot hold "$GPGGA" plus a field, and the check keeps
            // Substring(0, 6) in range.
            if (sInputData.Length < 7)
                return;

            if (sInputData.Substring(0, 6) != "$GPGGA")
                return;

            // Stored before parsing, so GetRawText returns the latest GGA sentence even when it
            // held no usable fix.
            sLastSentence = sInputData;

            ParseLatLongGPGGA(sInputData);
        }

       
        /// <summary>
        /// Closes a comm port and resets it
        /// </summary>
        /// <returns></returns>
        public bool CloseGPSPort(ref string sErrMessage)
        {
            bool bResult=true;

            // Closing a port that was never opened does nothing and reports success.
            if (bPortOpen == false) return true;

            // Discard failures are ignored so that Close is still attempted.
            try
            {
                serport.DiscardInBuffer();
                serport.DiscardOutBuffer();
            }
            catch
            { }

            try
            {
                serport.Close();
            }
            catch (Exception ex)
            {
                bPortOpen = false;
                sErrMessage = ex.Message;
                bResult=false;
            }

            // Cleared even when Close threw, so a later call returns true at once.
            bPortOpen = false;
            return bResult;
        }




        /// <summary>
        /// Parse GPGGA string to producre Fixed lat / Long positions
        /// </summary>
        /// <returns>Lat and Long are calculated as equivalent to Fixed numbers for easier translation into Longs ie 347.43621 89.46347</returns>
        private bool ParseLatLongGPGGA(string s)
        {
            string[] sa;
            double dbll,dblL;
            string sN, sE;
            bool bok = true;

            dbll = dblL = 0.0;

            // A GGA sentence splits into 15 fields, 0 to 14. The checksum shares field 14 with the
            // last value, so the sample below gives exactly 15.
            sa = s.Split(',');
            if (sa.Length != 15)
                bok = false;

            // $GPGGA,231439,3153.32,S,11548.00,E,1,06,1.8,-9.9,M,-9.9,M,0.0,0000*6D

            if (bok && ((sa[2].Length == 0) || (sa[3].Length == 0)))
                bok = false;

            // Fields used: 2 latitude ddmm.mm, 3 N/S, 4 longitude dddmm.mm, 5 E/W, 6 fix quality,
            // 7 satellites. An empty latitude or hemisphere means no fix, and an empty longitude
            // fails its TryParse.
            int iFixQuality = 0, iSatellites = 0;
            if (bok && !(Double.TryParse(sa[2], NumberStyles.Float, CultureInfo.InvariantCulture, out dbll) && Double.TryParse(sa[4], NumberStyles.Float, CultureInfo.InvariantCulture, out dblL) &&
                         Int32.TryParse(sa[6], out iFixQuality) && Int32.TryParse(sa[7], out iSatellites)))
                bok = false;


            if (bok)
            {
                // here we break out the lat long
                //
                // Something like 20Degrees42.9572minutes = 20.42957

                int iwhole = (int)dbll / 100;
                
                // The hundreds are degrees and the rest is minutes. For 3153.32 that is 31 + 53.32
                // / 60 = 31.88867, and "S" makes it -31.88867.
                dbll = dbll - iwhole * 100;
                dbll /= 60;
                dbll += iwhole;

                sN = sa[3];
                if (sN.ToUpper() == "S")
                    dbll *= -1;


                // Invariant culture keeps '.' as the separator on any device locale, giving
                // "-31.88867".
                sLat = String.Format(CultureInfo.InvariantCulture, "{0:0.00000}", dbll);

                // same for long
                int iwholel = (int)dblL / 100;

                // For 11548.00 that is 115 + 48.00 / 60 = 115.80000, and "W" makes it negative.
                dblL = dblL - iwholel * 100;
                dblL /= 60;
                dblL += iwholel;

                sE = sa[5];
                if (sE.ToUpper() == "W")
                    dblL *= -1;


                sLong = String.Format(CultureInfo.InvariantCulture, "{0:0.00000}", dblL);

                // Quality, satellites and timestamp change only after a full parse. A bad sentence
                // leaves the previous fix and its age in place.
                iQuality = iFixQuality;
                iNoSatellites = iSatellites;

                dtLastTimeStamp = System.DateTime.Now;

            }

            return bok;
        }


        /// <summary>
        /// Parse out the Lat / Long from the $GPGGA string array
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private bool ParseLatLongFromData(string[] a, ref string sLat, ref string sLong, ref int iQuality, ref int iNoSatellites)
        {
            // Each $GPGGA entry overwrites bRes, so the result reflects the last one, but every
            // entry that parses still updates the stored fix. The result is false when there is no
            // GGA entry.
            bool bRes = false;
            bool bOneOfUs = false;
            int i;


            for (i = 0; i < a.Length; ++i)
            {
                if (a[i].Length >= 7)
                {
                    if (a[i].Substring(0, 6) == "$GPGGA")
                    {
                        // got one!!
                        bRes = ParseLatLongGPGGA(a[i]);
                        bOneOfUs = true;
                    }
                }
            }

            if (bRes == false) return bRes;  // false

            bRes = bOneOfUs;  // if we never got a GPGGA sentence then bRes will == false

            return bRes;
        }



        /// <summary>
        /// This function gets the last Raw Text actually received over the wire
        /// </summary>
        /// <param name="sTxt">Retrieves an entire Sentence in GPGGA format. </param>
        /// <returns></returns>
        public bool GetRawText(ref string sTxt)
        {
            bool bRes=true;
            // This is "" until the first GGA sentence arrives. The result is always true.
            sTxt = sLastSentence;
            return bRes;
        }

        /// <summary>
        /// This function retrieves the Lat Long and the span from the these computations.
        /// </summary>
        /// <param name="sLatitude"></param>
        /// <param name="sLongitude"></param>
        /// <param name="iFixQuality"></param>
        /// <param name="iNumberSatellites"></param>
        /// <param name="tmSpan"></param>
        /// <returns></returns>
        public bool GetLatLong(ref string sLatitude, ref string sLongitude, 
                               ref int iFixQuality, ref int iNumberSatellites, ref System.TimeSpan tmSpan)
        {
            DateTime dtNow;
            bool bRes=true;

            // Before the first fix, dtLastTimeStamp is DateTime.MinValue and the strings are "",
            // so the span is very large.
            dtNow = System.DateTime.Now;

            sLatitude = sLat;
            sLongitude = sLong;
            iFixQuality = iQuality;
            iNumberSatellites = iNoSatellites;

            tmSpan = dtNow - dtLastTimeStamp;

            return bRes;
        }



    }
}
