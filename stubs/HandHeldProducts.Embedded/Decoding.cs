// Stand-in for the Hand Held Products scanner (HandHeldProducts.Embedded.Decoding), a device that can't be
// had here. ScanBarcode takes the next line of the text file that the environment variable SCANNER_INPUT
// names as the scanned barcode; with no file or no line left the scan times out. Once disposed, it can't be
// connected again.
using System;
using System.Collections.Generic;
using System.IO;

namespace HandHeldProducts.Embedded.Decoding
{
    public class SymbologyConfigurator
    {
        public enum Symbologies
        {
            Code128EAN128
        }
    }

    public class DecodeException : Exception
    {
        public DecodeAssembly.ResultCodes ResultCode;

        public DecodeException(DecodeAssembly.ResultCodes code, string sMessage) : base(sMessage)
        {
            ResultCode = code;
        }
    }

    public class DecodeAssembly : IDisposable
    {
        public enum ResultCodes
        {
            Success,
            WarningTimeoutExceeded,
            WarningCancelled
        }

        public class DecodeEventArgs : EventArgs
        {
            public ResultCodes ResultCode;
            public string Message;
            public DecodeException DecodeException;
            public Exception Exception;

            public DecodeEventArgs(ResultCodes code, string sMessage, DecodeException decodeErr)
            {
                ResultCode = code;
                Message = sMessage;
                DecodeException = decodeErr;
                Exception = decodeErr;
            }
        }

        public delegate void DecodeEventHandler(object sender, DecodeEventArgs e);

        public event DecodeEventHandler DecodeEvent;

        public HandHeldProducts.Embedded.Hardware.Sound Sound = new HandHeldProducts.Embedded.Hardware.Sound();
        bool bDisposed;

        public void EnableSymbology(SymbologyConfigurator.Symbologies symbology, bool bEnable)
        {
        }

        public void ScanBarcode()
        {
            string sFile = Environment.GetEnvironmentVariable("SCANNER_INPUT");
            List<string> aLines = new List<string>();
            if (!String.IsNullOrEmpty(sFile) && File.Exists(sFile))
                aLines.AddRange(File.ReadAllLines(sFile));

            DecodeEventArgs args;
            if (aLines.Count == 0)
            {
                args = new DecodeEventArgs(ResultCodes.WarningTimeoutExceeded, "",
                    new DecodeException(ResultCodes.WarningTimeoutExceeded, "Scan timeout exceeded"));
            }
            else
            {
                args = new DecodeEventArgs(ResultCodes.Success, aLines[0], null);
                aLines.RemoveAt(0);
                File.WriteAllLines(sFile, aLines.ToArray());
            }
            if (DecodeEvent != null)
                DecodeEvent(this, args);
        }

        public void CancelScanBarcode()
        {
        }

        public void Connect()
        {
            if (bDisposed)
                throw new ObjectDisposedException("DecodeAssembly");
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
            bDisposed = true;
        }
    }
}

namespace HandHeldProducts.Embedded.Hardware
{
    // Stand-in for the device's beeper: it plays nothing.
    public class Sound
    {
        public enum SoundTypes
        {
            Successful
        }

        public void Play(SoundTypes sound)
        {
        }
    }
}
