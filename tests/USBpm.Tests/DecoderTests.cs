/*
 * Exercises Form1's private decoding, statistics and trigger-capture code by calling it through
 * FormRig's reflection helpers, feeding sensor replies by hand and checking the plotter's Ydata
 * array and the labels. The first tests build a hidden form and set the thread status and power
 * units directly. The trigger tests arm a single capture and feed a rising ramp, so each expected
 * window is a range of sample numbers. The last two run the shown form with the stub sensors,
 * steered through USBPM_STUB_DBM and USBPM_STUB_NODEVICE.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace USBpm.Tests
{
    public class DecoderTests
    {
        /// <summary>
        /// PMThreadStatus is a private nested enum, so it is found by name and its ReadPower value
        /// is parsed from text; units names a TracePwrUnits member such as dBm or mWatt.
        /// </summary>
        private static FormRig Reading(string units)
        {
            FormRig rig = new FormRig(show: false);
            rig.Call("CreateMarkers");
            Type status = typeof(Form1).GetNestedType("PMThreadStatus");
            rig.Set("PMThreadCurrentStatus", Enum.Parse(status, "ReadPower"));
            rig.Set("TracePwrUnitsVector", Enum.Parse(typeof(TracePwrUnits), units));
            return rig;
        }

        [Fact]
        public void StreamRecordsSplitAcrossChunksOffsetRelativeAndStreamState()
        {
            using (FormRig rig = Reading("dBm"))
            {
                // y is fetched once and read after each call, so the decoder is expected to write
                // into this same array, with the newest point last.
                double[] y = rig.Plot<double[]>("Ydata");
                // The record MP-2000 is cut across two calls, so the decoder must keep the partial
                // text until the next chunk completes it; values are in hundredths of dBm.
                rig.Call("Decode_StreamDati", "MP-1000;MP-2");
                rig.Call("Decode_StreamDati", "000;SM0;");
                Assert.Equal(-10.0, y[y.Length - 2]);
                Assert.Equal(-20.0, y[y.Length - 1]);
                Assert.False(rig.Get<bool>("StreamDatiActive"));
                rig.Call("Decode_StreamDati", "SM2;MP+0512;");
                Assert.True(rig.Get<bool>("StreamDatiActive"));
                Assert.Equal(5.12, y[y.Length - 1]);

                rig.Get<DoubleParameter>("OffsetPWR").UiVal = 1;
                rig.Get<DoubleParameter>("Relative").UiVal = 2;
                rig.Set("RelativeEnabled", true);
                // -11 traces as -10 + offset 1 - relative 2. The last point stays -11, so the
                // malformed MPxx record must not add a point.
                rig.Call("Decode_StreamDati", "MP-1000;MPxx;");
                Assert.Equal(-11.0, y[y.Length - 1]);
                Assert.Equal("-11.00", rig.Text("lblPower"));
            }
        }

        [Fact]
        public void CommandRepliesFillIdentityAndPolledReadingsInMilliwatt()
        {
            using (FormRig rig = Reading("mWatt"))
            {
                // The HI reply holds hardware version, serial padded to 16 and model padded to 32
                // characters, separated by commas, so serial and model are trimmed before
                // comparing.
                string hi = "HI" + "1.02.00" + "," + "EL3012000001".PadRight(16) + "," + "MODEL-X".PadRight(32);
                rig.Call("DecodeUSB_PM_Cmd", hi + ";VSM1.02.03;SM0;");
                Assert.Equal("1.02.00", rig.Get<string>("Versionhw"));
                Assert.Equal("EL3012000001", rig.Get<string>("SensSN").Trim());
                Assert.Equal("MODEL-X", rig.Get<string>("SensModel").Trim());
                Assert.Equal("1.02.03", rig.Get<string>("VerFW"));
                Assert.False(rig.Get<bool>("StreamDatiActive"));

                double[] y = rig.Plot<double[]>("Ydata");
                // In mWatt the second field, 1.00E-002, is plotted as 0.01 and shown with five
                // decimals. y[Length-2] still equals the untouched first point, so only one of the
                // two RP records is expected to add a point.
                rig.Call("DecodeUSB_PM_Cmd", "RP-20.00,1.00E-002;RP-20.0,1.0E-002;");
                Assert.Equal(0.01, y[y.Length - 1], 6);
                Assert.Equal(y[0], y[y.Length - 2]);
                Assert.Equal("0.01000", rig.Text("lblPower"));
            }
        }

        [Theory]
        [InlineData("mWatt", 1.0, 10.0)]
        [InlineData("Watt", 0.001, 0.01)]
        public void MinAvgMaxOfLinearTraceStayInDbm(string units, double low, double high)
        {
            using (FormRig rig = Reading(units))
            {
                // These are the last two of the 501 points. 1 and 10 mW, or 0.001 and 0.01 W, are
                // 0 and 10 dBm, and the average is taken on linear values: 10*log10((1+10)/2).
                rig.Plot<double[]>("Ydata")[499] = low;
                rig.Plot<double[]>("Ydata")[500] = high;
                rig.Set("CntAddPwr", 2);
                rig.Call("CalcMin_AVG_Max");
                Assert.Equal(0.0, rig.Get<double>("PWRmin"), 9);
                Assert.Equal(10.0, rig.Get<double>("PWRmax"), 9);
                Assert.Equal(10 * Math.Log10(5.5), rig.Get<double>("PWRavg"), 9);
            }
        }

        /// <summary>
        /// The USB power meter armed for a single trigger capture, with the stream fed by hand.
        /// </summary>
        private static FormRig Armed(int preTrig, double level)
        {
            FormRig rig = new FormRig(show: false);
            rig.Call("CreateMarkers");
            rig.Call("LoadLanguage");
            rig.Set("PMselect", 1);
            rig.Set("ModeWork", 1);
            rig.Get<IntParameter>("Trig_PreTrigIndex").UiVal = preTrig;
            rig.Get<DoubleParameter>("TrigLevel").UiVal = level;
            rig.Call("StartTrig");
            rig.Set("PMThreadCurrentStatus", Enum.Parse(typeof(Form1).GetNestedType("PMThreadStatus"), "ReadPower"));
            return rig;
        }

        /// <summary>Stream sample n of a rising ramp, in dBm: -60.00, -59.99, ...</summary>
        private static double Ramp(int n)
        {
            return (n - 6000) / 100.0;
        }

        private static void FeedRamp(FormRig rig, int count)
        {
            for (int n = 0; n < count; n += 100)
            {
                string chunk = "";
                for (int k = n; k < Math.Min(count, n + 100); k++)
                {
                    // One record per sample, in hundredths with a forced sign: sample 0 gives
                    // MP-6000; and sample 6012 gives MP+0012;. Up to 100 records are decoded per
                    // call.
                    chunk += "MP" + (k - 6000).ToString("+0000;-0000") + ";";
                }
                rig.Call("Decode_StreamDati", chunk);
            }
        }

        // The ring buffer holds 5009 samples; either capture is taken at sample 5209, so its first
        // 301 samples come from the tail of the ring.
        [Theory]
        [InlineData(5, 4959)]
        [InlineData(10, 5208)]
        public void TriggerCaptureReadsAcrossTheRingEndAtAnyPreTrigger(int preTrig, int triggerSample)
        {
            // The level is 0.005 below the trigger sample and above the one before, so the
            // crossing falls exactly on it. Pre-trigger 5 puts sample 4959 at position 251 and
            // pre-trigger 10 puts 5208 last, yet both windows are 4708 to 5208.
            using (FormRig rig = Armed(preTrig, Ramp(triggerSample) - 0.005))
            {
                FeedRamp(rig, 5400);
                Assert.True(rig.Get<bool>("TrigEvent"));
                Assert.Equal(Enumerable.Range(4708, 501).Select(Ramp), rig.Plot<double[]>("Ydata"));
            }
        }

        [Fact]
        public void PanningACaptureRightReadsEarlierSamplesAcrossTheRingEnd()
        {
            using (FormRig rig = Armed(5, Ramp(5359) - 0.005))
            {
                FeedRamp(rig, 5700);
                Assert.Equal(Enumerable.Range(5108, 501).Select(Ramp), rig.Plot<double[]>("Ydata"));
                // A shift of -150 moves the 501-point window from 5108-5608 to 4958-5458, 150
                // samples earlier.
                rig.Call("MoveGraph", -150);
                Assert.Equal(Enumerable.Range(4958, 501).Select(Ramp), rig.Plot<double[]>("Ydata"));
            }
        }

        [Fact]
        public void PollingModeFromSettingsReadsWithRp()
        {
            using (FormRig rig = FormRig.UsbPowerMeter("-7.5", "3"))
            {
                double[] y = rig.Plot<double[]>("Ydata");
                // Both of the last two points at -7.5 show that at least two readings came in.
                rig.WaitFor(() => y[y.Length - 1] == -7.5 && y[y.Length - 2] == -7.5, "polled readings");
                Assert.Equal("-7.50", rig.Text("lblPower"));
                Assert.Equal(3, rig.Get<int>("ModeWork"));

                // The sensor unplugged, a new frequency asks for the polling set-up again: the
                // error shows and F12 still ends the PM thread.
                Environment.SetEnvironmentVariable("USBPM_STUB_NODEVICE", "1");
                rig.Key(Keys.F1);
                rig.Enter("1000");
                rig.WaitFor(() => rig.Get<Label>("lblError").Visible, "error label");
                rig.Close();
            }
        }

        [Theory]
        [InlineData("0")]
        [InlineData("1")]
        public void NoDeviceShowsErrorAndKeepsRunning(string family)
        {
            using (FormRig rig = new FormRig(settingsXml: FormRig.Settings("Language", "ENG", "PMselect", family), noDevice: "1"))
            {
                // The error must show while the PM thread stays alive and no power is shown. Once
                // the flag is cleared, a later attempt finds the sensor and shows the rig's
                // default level of -20.
                rig.WaitFor(() => rig.Get<Label>("lblError").Visible, "error label");
                rig.Pump(300);
                Assert.True(rig.Get<System.Threading.Thread>("PMThread").IsAlive);
                Assert.Equal("", rig.Text("lblPower"));
                Environment.SetEnvironmentVariable("USBPM_STUB_NODEVICE", null);
                rig.WaitFor(() => !rig.Get<Label>("lblError").Visible && rig.Text("lblPower") == "-20.00", "sensor found after plugging in");
            }
        }
    }
}
