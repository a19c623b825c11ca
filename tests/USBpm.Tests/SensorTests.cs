/*
 * Checks that readings reach the labels and the scrolling trace, and that the USB power meter is
 * found, identified and streamed. Losing that meter right after it opens must show the error
 * label. The rig's readings alternate between the listed values, so the newest trace points can be
 * checked exactly.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace USBpm.Tests
{
    public class SensorTests
    {
        [Fact]
        public void StartShowsReadingUnitsSensorAndScrollingTrace()
        {
            using (FormRig rig = new FormRig("-12.5,-7"))
            {
                rig.WaitFor(() => rig.Text("lblPower") == "-12.50" || rig.Text("lblPower") == "-7.00", "a reading");
                Assert.Equal("dBm", rig.Text("lblUnits"));
                Assert.Contains("STUB-PM-4G", rig.Text("lblSensor"));
                Assert.Equal("Frequency|3000.000MHz", rig.SoftText(1));
                double[] y = rig.Plot<double[]>("Ydata");
                // Alternating values make the last two points -12.5 then -7 once the trace has
                // scrolled.
                rig.WaitFor(() => y[y.Length - 1] == -7 && y[y.Length - 2] == -12.5, "trace scrolled");
            }
        }

        [Fact]
        public void UsbPowerMeterUnpluggedRightAfterOpeningShowsErrorAndCloses()
        {
            // The form is not shown yet, so the thread below is running before the meter is
            // opened.
            using (FormRig rig = new FormRig(settingsXml: FormRig.Settings("Language", "ENG", "PMselect", "1"), show: false))
            {
                // The thread spins until myFtdiDevice is open, then sets the variable that makes
                // the device vanish. Being a background thread, it does not keep the process
                // alive.
                Thread unplug = new Thread(() =>
                {
                    FTD2XX_NET.FTDI device = null;
                    while (device == null || !device.IsOpen)
                    {
                        device = rig.Get<FTD2XX_NET.FTDI>("myFtdiDevice");
                    }
                    Environment.SetEnvironmentVariable("USBPM_STUB_NODEVICE", "1");
                });
                unplug.IsBackground = true;
                unplug.Start();
                rig.Form.Show();
                rig.WaitFor(() => rig.Get<Label>("lblError").Visible, "error label");
                rig.Close();
            }
        }

        [Fact]
        public void UsbPowerMeterIsFoundIdentifiedAndStreamed()
        {
            using (FormRig rig = new FormRig("-30,-10"))
            {
                int received = 0;
                // Counts DataReceived events to prove that data arrived.
                rig.Form.DataReceived += (s, e) => received++;
                rig.Key(Keys.F4);
                rig.Soft(2);
                rig.Soft(1);
                rig.WaitFor(() => rig.Text("lblSensor") == "Rensara Sensor:EL3012000001", "USB power meter opened");
                rig.WaitFor(() => rig.Text("lblMinPower") == "-30.00" && rig.Text("lblMaxPower") == "-10.00", "min and max");
                Assert.True(rig.Get<Label>("lblMinPower").Visible);
                Assert.False(rig.Get<Label>("lblAVGPower").Visible);
                Assert.Contains("STUB-UPM-6G", rig.Get<string>("SensModel"));
                Assert.Equal("1.02.03", rig.Get<string>("VerFW"));
                double[] y = rig.Plot<double[]>("Ydata");
                // The mean of -30 and -10 is -20 in either order.
                Assert.Equal(-20.0, (y[y.Length - 1] + y[y.Length - 2]) / 2);
                Assert.True(received > 0);
            }
        }
    }
}
