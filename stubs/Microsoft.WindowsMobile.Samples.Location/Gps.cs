// Stand-in for the Windows Mobile built-in GPS (Microsoft.WindowsMobile.Samples.Location), a device that
// can't be had here. Open() reports the device state, then the position that the environment variable
// GPS_FIX gives as "latitude,longitude,satellites in solution,satellites in view"; unset, there is no fix.
using System;
using System.Globalization;

namespace Microsoft.WindowsMobile.Samples.Location
{
    public class Satellite
    {
    }

    public class GpsDeviceState
    {
    }

    public class GpsPosition
    {
        public double Latitude;
        public double Longitude;
        public bool LatitudeValid;
        public bool LongitudeValid;
        public bool SatellitesInSolutionValid;
        public bool SatellitesInViewValid;
        public bool SatelliteCountValid;
        Satellite[] aInSolution = new Satellite[0];
        Satellite[] aInView = new Satellite[0];

        // "latitude,longitude,satellites in solution,satellites in view"
        internal GpsPosition(string sFix)
        {
            string[] sa = sFix.Split(',');
            Latitude = Convert.ToDouble(sa[0], CultureInfo.InvariantCulture);
            Longitude = Convert.ToDouble(sa[1], CultureInfo.InvariantCulture);
            LatitudeValid = LongitudeValid = true;
            aInSolution = Satellites(Convert.ToInt32(sa[2]));
            aInView = Satellites(Convert.ToInt32(sa[3]));
            SatellitesInSolutionValid = SatellitesInViewValid = SatelliteCountValid = true;
        }

        static Satellite[] Satellites(int iCount)
        {
            Satellite[] a = new Satellite[iCount];
            for (int i = 0; i < iCount; i++)
                a[i] = new Satellite();
            return a;
        }

        public Satellite[] GetSatellitesInSolution()
        {
            return aInSolution;
        }

        public Satellite[] GetSatellitesInView()
        {
            return aInView;
        }
    }

    public class DeviceStateChangedEventArgs : EventArgs
    {
        public GpsDeviceState DeviceState;
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public GpsPosition Position;
    }

    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);
    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);

    public class Gps
    {
        public event DeviceStateChangedEventHandler DeviceStateChanged;
        public event LocationChangedEventHandler LocationChanged;

        bool bOpened;

        public bool Opened
        {
            get { return bOpened; }
        }

        /// <summary>
        /// Open raises both events at once on the caller's thread, unlike the Windows Mobile
        /// sample, which raises them later from a background thread that waits on the GPS driver.
        /// </summary>
        public void Open()
        {
            bOpened = true;
            if (DeviceStateChanged != null)
            {
                DeviceStateChangedEventArgs stateArgs = new DeviceStateChangedEventArgs();
                stateArgs.DeviceState = new GpsDeviceState();
                DeviceStateChanged(this, stateArgs);
            }
            string sFix = Environment.GetEnvironmentVariable("GPS_FIX");
            if (!String.IsNullOrEmpty(sFix) && LocationChanged != null)
            {
                LocationChangedEventArgs locationArgs = new LocationChangedEventArgs();
                locationArgs.Position = new GpsPosition(sFix);
                LocationChanged(this, locationArgs);
            }
        }

        public void Close()
        {
            bOpened = false;
        }
    }
}
