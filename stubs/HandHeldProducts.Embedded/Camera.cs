// Stand-in for the Hand Held Products imager camera (HandHeldProducts.Embedded.Camera), a device that can't
// be had here. SnapPicture writes a real JPEG (a plain grey picture) of the size GetResolutionDimensions
// gives; GetProperty returns what SetProperty set. Once disposed, it can't be stopped, connected or
// disconnected.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace HandHeldProducts.Embedded.Camera
{
    public enum CameraProperty
    {
        ColorCaptureEnable,
        IlluminationMode
    }

    public enum PropertyMode
    {
        Manual
    }

    public enum JPGQuality
    {
        Medium
    }

    public class CameraException : Exception
    {
        public CameraException(string sMessage) : base(sMessage)
        {
        }
    }

    public class CameraAssembly : IDisposable
    {
        public enum TaskCodes
        {
            CameraEventUserCancel,
            CameraEventExit
        }

        public class CameraEventArgs : EventArgs
        {
            public TaskCodes TaskCode;
        }

        public delegate void CameraEventHandler(object sender, CameraEventArgs e);
        public delegate void StillImageCallback(IntPtr pData, long len, int height, int width, int stride);

        public event CameraEventHandler CameraEvent;

        const int iWidth = 640, iHeight = 480;
        bool bConnected, bDisposed;
        Dictionary<CameraProperty, int[]> dProperties = new Dictionary<CameraProperty, int[]>();

        public void Connect(IntPtr hPreviewWindow, object oReserved1, object oReserved2)
        {
            CheckDisposed();
            bConnected = true;
        }

        public void Disconnect()
        {
            CheckDisposed();
            bConnected = false;
        }

        public void GetCameraID(out long iCameraID)
        {
            CheckConnected();
            iCameraID = 1;
        }

        public void SetProperty(CameraProperty property, int iValue, PropertyMode mode)
        {
            CheckConnected();
            dProperties[property] = new int[] { iValue, (int)mode };
        }

        public void GetProperty(CameraProperty property, out int iValue, out int iMode)
        {
            CheckConnected();
            int[] aValue;
            if (!dProperties.TryGetValue(property, out aValue))
                aValue = new int[] { 0, (int)PropertyMode.Manual };
            iValue = aValue[0];
            iMode = aValue[1];
        }

        public void StartPreview()
        {
            CheckConnected();
        }

        public void StopPreview()
        {
            CheckDisposed();
        }

        public void GetResolutionDimensions(out int x, out int y, int iResolution)
        {
            CheckConnected();
            x = iWidth;
            y = iHeight;
        }

        public void SnapPicture(string sFileName, JPGQuality quality)
        {
            CheckConnected();
            using (Bitmap bmp = new Bitmap(iWidth, iHeight))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.Gray);
                bmp.Save(sFileName, ImageFormat.Jpeg);
            }
        }

        public void Dispose()
        {
            bConnected = false;
            bDisposed = true;
        }

        void CheckDisposed()
        {
            if (bDisposed)
                throw new ObjectDisposedException("CameraAssembly");
        }

        void CheckConnected()
        {
            if (!bConnected)
                throw new CameraException("Camera is not connected.");
        }
    }
}
