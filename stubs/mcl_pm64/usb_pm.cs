// Stand-in for the Mini-Circuits USB power sensor library (a device that can't be had here).
// It makes up one sensor whose readings come from StubLevels (USBPM_STUB_DBM, USBPM_STUB_NODEVICE).
using System;
using UsbpmStubs;

namespace mcl_pm64
{
    public class usb_pm
    {
        private bool open;

        public usb_pm()
        {
        }

        /// <summary>Measuring frequency in MHz (stored only).</summary>
        public double Freq { get; set; }

        /// <summary>When true, ReadPower returns mW instead of dBm.</summary>
        public bool Format_mW { get; set; }

        /// <summary>Returns 1 when a sensor was opened, 0 when none is present.</summary>
        public short Open_Sensor(ref string SN_Request)
        {
            if (StubLevels.NoDevice)
            {
                this.open = false;
                return 0;
            }
            if (string.IsNullOrEmpty(SN_Request))
            {
                SN_Request = "11401010001";
            }
            this.open = true;
            return 1;
        }

        public string GetSensorModelName()
        {
            return "STUB-PM-4G";
        }

        /// <summary>1 while open and a device is present, else 0.</summary>
        public short GetStatus()
        {
            return (short)(this.open && !StubLevels.NoDevice ? 1 : 0);
        }

        public float ReadPower()
        {
            double dBm = StubLevels.Next();
            if (this.Format_mW)
            {
                return (float)Math.Pow(10.0, dBm / 10.0);
            }
            return (float)dBm;
        }

        public void CloseConnection()
        {
            this.open = false;
        }
    }
}
