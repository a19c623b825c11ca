// Shared by the stand-in sensor libraries (a device that can't be had here): supplies the power
// levels the made-up sensors report, taken from environment variables read at each call.
//   USBPM_STUB_DBM      comma-separated dBm levels (invariant culture), cycled one per reading;
//                       -20 dBm when unset, empty or unparsable.
//   USBPM_STUB_NODEVICE "1" means no device is present.
using System;
using System.Globalization;

namespace UsbpmStubs
{
    internal static class StubLevels
    {
        private const double DefaultLevel = -20.0;
        private static readonly object sync = new object();
        private static long counter;

        public static bool NoDevice
        {
            get
            {
                return Environment.GetEnvironmentVariable("USBPM_STUB_NODEVICE") == "1";
            }
        }

        /// <summary>
        /// Returns the next level in dBm, cycling through the list currently in the environment.
        /// </summary>
        public static double Next()
        {
            double[] levels = Levels();
            lock (sync)
            {
                double level = levels[counter % levels.Length];
                counter++;
                return level;
            }
        }

        private static double[] Levels()
        {
            string text = Environment.GetEnvironmentVariable("USBPM_STUB_DBM");
            if (string.IsNullOrWhiteSpace(text))
            {
                return new double[] { DefaultLevel };
            }
            string[] parts = text.Split(',');
            double[] levels = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out levels[i]))
                {
                    return new double[] { DefaultLevel };
                }
            }
            return levels;
        }
    }
}
