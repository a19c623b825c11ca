/*
 * Drives the main form through its function keys F1 to F6 and its numbered soft keys by way of
 * FormRig, then checks labels, soft-key captions and private fields read back by name. Each test
 * builds its own rig, so menu state and settings start fresh. A rig built with a comma-separated
 * list gets those dBm values as its readings, and FormRig.UsbPowerMeter starts on the USB power
 * meter. Key presses and entries take effect at once, so their checks follow directly. Readings
 * and traces come from the acquisition thread, so those checks poll with WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace USBpm.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The frequency editor accepts a unit suffix, refuses a value above the active family's
        /// top and a bare unit, and steps by 1 MHz with the arrows. Switching sensor family resets
        /// the value and narrows the accepted range.
        /// </summary>
        [Fact]
        public void TypedFrequencyReachesSensorAndLimitsFollowTheFamily()
        {
            using (FormRig rig = new FormRig())
            {
                rig.Key(Keys.F1);
                // "3500MHz" is parsed together with its suffix, and the label shows three
                // decimals.
                rig.Enter("3500MHz");
                Assert.Equal("3500.000", rig.Text("lblFreq"));
                // The label changes at once, but the sensor gets the value on the acquisition
                // thread, so this is polled.
                rig.WaitFor(() => rig.Get<mcl_pm64.usb_pm>("PowerMeter").Freq == 3500, "frequency sent to the sensor");
                // 4000.5 is above this family's 4000 MHz top, since a stored 99999 comes back as
                // 4000.000 in SettingsTests. It is refused, the bare "MHz" is refused too, and Up
                // then steps 3500 to 3501.
                rig.Enter("4000.5");
                rig.Enter("MHz");
                rig.Arrow(Keys.Up);
                Assert.Equal("3501.000", rig.Text("lblFreq"));

                // Setup menu, soft key 1: switching to the USB power meter puts the frequency back
                // to 3000.
                rig.Key(Keys.F4);
                rig.Soft(1);
                Assert.Equal("3000.000", rig.Text("lblFreq"));
                // Waiting until the meter is identified and reading power makes the entries below
                // meet its limits rather than the previous family's.
                rig.WaitFor(() => rig.Text("lblSensor") == "Rensara Sensor:EL3012000001" && rig.Get<object>("PMThreadCurrentStatus").ToString() == "ReadPower", "USB power meter reading");
                rig.Key(Keys.F1);
                // 3400 is outside this family's range, so UiVal keeps 3000.
                rig.Enter("3400");
                Assert.Equal(3000.0, rig.Get<DoubleParameter>("MeasuringFrequency").UiVal);
                rig.Enter("0.009");
                Assert.Equal("0.009", rig.Text("lblFreq"));
                // 0.009 is accepted, and Down from it still leaves 0.009, so it is the lowest
                // value allowed.
                rig.Arrow(Keys.Down);
                Assert.Equal(0.009, rig.Get<DoubleParameter>("MeasuringFrequency").UiVal);
            }
        }

        /// <summary>
        /// A single capture holds both alternating values. Zoom in on the 501-point plot gives 251
        /// points, and zoom out restores 501. A Shift-held left drag zooms to the dragged slice,
        /// and a right click restores the full plot.
        /// </summary>
        [Fact]
        public void SingleCaptureFillsPlotThenZoomAndRubberBand()
        {
            using (FormRig rig = FormRig.UsbPowerMeter("-40,-10"))
            {
                rig.Key(Keys.F1);
                // Frequency menu, soft key 3 arms a single capture. The trigger label stays
                // visible until a capture arrives.
                rig.Soft(3);
                Assert.True(rig.Get<Label>("lblTrigOn").Visible);
                rig.WaitFor(() => rig.Get<bool>("TrigEvent"), "a trigger capture", 15000);
                // Pump lets the form handle the end of the capture before the label and the thread
                // status are read.
                rig.Pump(200);
                Assert.False(rig.Get<Label>("lblTrigOn").Visible);
                Assert.Equal("AnalyzeTrig", rig.Get<object>("PMThreadCurrentStatus").ToString());
                double[] y = rig.Plot<double[]>("Ydata");
                Assert.Contains(-40.0, y);
                Assert.Contains(-10.0, y);

                // Soft key 6 opens the zoom keys, whose first caption is Zoom In.
                rig.Soft(6);
                Assert.Equal("Zoom In|", rig.SoftText(1));
                rig.Soft(1);
                Assert.Equal(251, rig.Get<int>("PlotPointN"));
                rig.Soft(5);
                Assert.Equal(501, rig.Get<int>("PlotPointN"));

                // A drag from a quarter to half of the plot width spans about 125 of the 501
                // points and starts near point 125, hence 123 to 127 for both.
                int left = rig.Plot<int>("BorderLeft");
                int width = rig.Plot<int>("bound_right") - left;
                object plot = rig.Get<object>("plotterPM");
                // Holding Shift through KeyDown turns the next left drag into a rubber-band zoom.
                rig.Call("plotterPM_KeyDown", plot, new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
                rig.Call("plotterPM_MouseDown", plot, new MouseEventArgs(MouseButtons.Left, 1, left + width / 4, 50, 0));
                rig.Call("plotterPM_MouseUp", plot, new MouseEventArgs(MouseButtons.Left, 1, left + width / 2, 60, 0));
                int n = rig.Get<int>("PlotPointN");
                int start = rig.Get<int>("StartPointZoom");
                Assert.InRange(n, 123, 127);
                Assert.InRange(start, 123, 127);
                double[][] capture = rig.Get<double[][]>("TrigPlotBuffer");
                // The zoomed trace must equal exactly that slice of channel 0 of the stored
                // capture.
                Assert.Equal(capture[0].Skip(start).Take(n), rig.Plot<double[]>("Ydata"));

                rig.Call("plotterPM_MouseDown", plot, new MouseEventArgs(MouseButtons.Right, 1, left, 50, 0));
                Assert.Equal(501, rig.Get<int>("PlotPointN"));

                // Counts message boxes while open. A drag that starts 40 pixels left of the plot
                // border must be handled without showing any.
                using (FormRig.MessageBoxes boxes = new FormRig.MessageBoxes())
                {
                    rig.Call("plotterPM_KeyDown", plot, new KeyEventArgs(Keys.ShiftKey | Keys.Shift));
                    rig.Call("plotterPM_MouseDown", plot, new MouseEventArgs(MouseButtons.Left, 1, left - 40, 50, 0));
                    rig.Call("plotterPM_MouseUp", plot, new MouseEventArgs(MouseButtons.Left, 1, left + width / 4, 60, 0));
                    rig.Pump(300);
                    Assert.Equal(0, boxes.Count);
                }
                n = rig.Get<int>("PlotPointN");
                Assert.InRange(n, 140, 160);
                // The start left of the border is clamped to point 0, so the trace is the first n
                // captured points.
                Assert.Equal(0, rig.Get<int>("StartPointZoom"));
                Assert.Equal(capture[0].Take(n), rig.Plot<double[]>("Ydata"));
            }
        }

        /// <summary>
        /// In normal trigger mode the meter re-arms after each capture, so the status is back to
        /// ReadPower. Stop holds the capture in AnalyzeTrig and relabels soft key 5 Start. Soft key
        /// 2 returns to continuous mode, ModeWork 0, and the trace scrolls again.
        /// </summary>
        [Fact]
        public void NormalModeRearmsUntilStoppedAndContinueScrollsAgain()
        {
            using (FormRig rig = FormRig.UsbPowerMeter("-40,-10"))
            {
                rig.Key(Keys.F1);
                rig.Soft(4);
                rig.WaitFor(() => rig.Get<bool>("TrigEvent"), "a trigger capture", 15000);
                Assert.Equal("ReadPower", rig.Get<object>("PMThreadCurrentStatus").ToString());
                Assert.Equal("Stop|", rig.SoftText(5));
                rig.Soft(5);
                Assert.Equal("AnalyzeTrig", rig.Get<object>("PMThreadCurrentStatus").ToString());
                Assert.Equal("Start|", rig.SoftText(5));
                rig.Soft(2);
                Assert.Equal(0, rig.Get<int>("ModeWork"));
                // y is fetched once and the wait reads its last element, so the check relies on
                // the plot updating this array in place.
                double[] y = rig.Plot<double[]>("Ydata");
                rig.WaitFor(() => y[y.Length - 1] == -40 || y[y.Length - 1] == -10, "scrolling trace");
            }
        }

        /// <summary>
        /// 30 dBm is 1000 mW, or 1 W. Reading, unit label, trace, menu caption and marker ordinate
        /// all follow the chosen unit.
        /// </summary>
        [Fact]
        public void UnitsChangeReadingAndTrace()
        {
            using (FormRig rig = new FormRig("30"))
            {
                rig.WaitFor(() => rig.Text("lblPower") == "+30.00", "dBm reading");
                rig.Key(Keys.F2);
                rig.Soft(1);
                rig.Soft(2);
                Assert.Equal("mW", rig.Text("lblUnits"));
                rig.WaitFor(() => rig.Text("lblPower") == "1000.00", "mW reading");
                rig.Soft(3);
                rig.WaitFor(() => rig.Text("lblPower") == "1.0", "W reading");
                double[] y = rig.Plot<double[]>("Ydata");
                rig.WaitFor(() => y[y.Length - 1] == 1.0, "trace in W");
                Assert.Equal("F2 Trace [W]", rig.Get<ToolStripMenuItem>("traceToolStripMenuItem").Text);
                Assert.Equal("W", rig.Get<Marker[]>("markers")[0].OrdinateUnit);
                Environment.SetEnvironmentVariable("USBPM_STUB_DBM", "-20");
                // -20 dBm is 0.01 mW, or 1e-5 W. The 1e-9 tolerance absorbs floating-point error
                // in the conversion.
                rig.WaitFor(() => Math.Abs(y[y.Length - 1] - 1e-5) < 1e-9, "LOW reading plotted in W");

                // These two keys select the auto W/mW choice checked below. At 30 dBm, which is 1
                // W, it settles on W.
                rig.Soft(2);
                rig.Soft(4);
                Environment.SetEnvironmentVariable("USBPM_STUB_DBM", "30");
                rig.WaitFor(() => rig.Text("lblUnits") == "W", "Auto W/mW switched to W");
                rig.WaitFor(() => rig.Get<ToolStripMenuItem>("traceToolStripMenuItem").Text == "F2 Trace [W]", "trace entry in W");
            }
        }

        /// <summary>
        /// Entering 500 as reference level is refused, which leaves 10, so Up gives 11. Soft key 5
        /// puts back the default scale: level 20, position 10, 5 per division.
        /// </summary>
        [Fact]
        public void ScaleMenuSetsPlotAndRefusesOutOfRange()
        {
            using (FormRig rig = new FormRig())
            {
                rig.Key(Keys.F2);
                rig.Soft(2);
                rig.Enter("10");
                Assert.Equal(10.0, rig.Plot<double>("RefLevel"));
                // The caption is "name|value", and the part after '|' shows the level with its
                // unit.
                Assert.Equal("10[dBm]", rig.SoftText(1).Split('|')[1]);
                rig.Enter("500");
                rig.Arrow(Keys.Up);
                Assert.Equal(11.0, rig.Plot<double>("RefLevel"));
                rig.Soft(2);
                rig.Enter("3");
                Assert.Equal(3.0, rig.Plot<double>("RefPosition"));
                rig.Soft(3);
                rig.Enter("2");
                Assert.Equal(2.0, rig.Plot<double>("PointPerDiv"));
                rig.Soft(5);
                Assert.Equal(20.0, rig.Plot<double>("RefLevel"));
                Assert.Equal(10.0, rig.Plot<double>("RefPosition"));
                Assert.Equal(5.0, rig.Plot<double>("PointPerDiv"));
            }
        }

        /// <summary>
        /// An offset of 5 turns -20 into -15. Up makes it 6, so the reading is -14. A relative
        /// reference of -4 then shows -14 - (-4) = -10 in dB, and the second press of soft key 6
        /// returns to absolute dBm.
        /// </summary>
        [Fact]
        public void OffsetRelativeMemToRefAndAbsRel()
        {
            using (FormRig rig = FormRig.UsbPowerMeter("-20"))
            {
                rig.Key(Keys.F2);
                rig.Soft(3);
                rig.Enter("5");
                rig.WaitFor(() => rig.Text("lblPower") == "-15.00", "offset applied");
                rig.Arrow(Keys.Up);
                Assert.Equal(6.0, rig.Get<DoubleParameter>("OffsetPWR").UiVal);
                // Soft key 5 copies the latest trace point into Relative.
                rig.Soft(5);
                double[] y = rig.Plot<double[]>("Ydata");
                Assert.Equal(y[y.Length - 1], rig.Get<DoubleParameter>("Relative").UiVal);
                rig.Soft(4);
                rig.Enter("-4");
                rig.Soft(6);
                Assert.Equal("dB", rig.Text("lblUnits"));
                rig.WaitFor(() => rig.Text("lblPower") == "-10.00", "relative reading");
                Assert.Equal("Offset: 6.00dB, REL -4.00dBm", rig.Text("lblTxt"));
                rig.Soft(6);
                Assert.Equal("dBm", rig.Text("lblUnits"));
            }
        }

        /// <summary>
        /// Pump gives 1500 ms for the trace to fill with the three cycling values before the
        /// markers act on it.
        /// </summary>
        [Fact]
        public void MarkersSwitchMoveFindAndShowReadouts()
        {
            using (FormRig rig = new FormRig("-20,-10,-30"))
            {
                rig.Pump(1500);
                Marker[] mk = rig.Get<Marker[]>("markers");
                rig.Key(Keys.F5);
                rig.Soft(1);
                Assert.True(mk[0].Enabled && mk[0].Selected);
                Assert.Equal("Mk1|ON", rig.SoftText(1));
                // 100 ms at 2 ms per trace point is index 50, and Up moves one point to 51.
                rig.Enter("100ms");
                Assert.Equal(50, mk[0].FreqVectorIdx.UiVal);
                rig.Arrow(Keys.Up);
                Assert.Equal(51, mk[0].FreqVectorIdx.UiVal);
                // Soft keys 5 then 2 open the search keys and put the selected marker on the
                // lowest trace value.
                rig.Soft(5);
                rig.Soft(2);
                double[] y = rig.Plot<double[]>("Ydata");
                Assert.Equal(y.Min(), y[mk[0].FreqVectorIdx.UiVal]);
                rig.Soft(6);

                // Soft key 2 selects marker 2 and deselects marker 1.
                rig.Soft(2);
                Assert.True(mk[1].Selected && !mk[0].Selected);
                rig.Soft(5);
                rig.Soft(1);
                // Once marker 2 is made relative, its readout shows a "D:" delta.
                rig.WaitFor(() => mk[1].DisplayString.Contains("D:"), "delta readout");
                rig.Arrow(Keys.Down);
                Assert.Equal("MARKER 1", rig.Text("labelMM"));

                // These keys lead to the readout layout choices. Soft key 5 changes page, and the
                // last step switches every marker off.
                rig.Key(Keys.F5);
                rig.Soft(6);
                rig.Soft(1);
                rig.Soft(2);
                Assert.Equal("OneColumnTopRight", rig.Plot<object>("MarkerLayout").ToString());
                rig.Soft(5);
                rig.Soft(2);
                Assert.Equal("TwoColumnsBottom", rig.Plot<object>("MarkerLayout").ToString());
                rig.Soft(6);
                rig.Soft(2);
                Assert.DoesNotContain(mk, m => m.Enabled);
            }
        }

        /// <summary>
        /// Soft key 5 leaves the first soft-key caption as it was. In the marker function keys,
        /// Down moves the selection from marker 1 to marker 2.
        /// </summary>
        [Fact]
        public void MkFunctionsAndNextMarkerFollowTheSelectedMarker()
        {
            using (FormRig rig = new FormRig())
            {
                Marker[] mk = rig.Get<Marker[]>("markers");
                rig.Key(Keys.F5);
                string page1 = rig.SoftText(1);
                rig.Soft(5);
                Assert.Equal(page1, rig.SoftText(1));
                rig.Soft(1);
                rig.Soft(2);
                rig.Soft(3);
                rig.Soft(3);
                rig.Soft(5);
                Assert.Equal("MARKER 1", rig.Text("labelMM"));
                rig.Arrow(Keys.Down);
                Assert.Equal("MARKER 2", rig.Text("labelMM"));
                Assert.True(mk[1].Selected && !mk[0].Selected);
            }
        }

        /// <summary>
        /// The second preset sets 100 kHz sampling with 500 samples, a 5 ms period. 500 points at 5
        /// ms span 2.5 s, which over ten divisions gives 250 ms each. The next preset page starts
        /// at 20 ms.
        /// </summary>
        [Fact]
        public void PresetChangesSamplingAndTimeAxis()
        {
            using (FormRig rig = FormRig.UsbPowerMeter("-20"))
            {
                rig.Key(Keys.F3);
                rig.Soft(1);
                Assert.Equal("2ms|", rig.SoftText(1));
                rig.Soft(2);
                Assert.Equal(100000, rig.Get<int>("Freq_Sampling_Continue"));
                Assert.Equal(500, rig.Get<int>("NSample_Continue"));
                Assert.Equal("2.5s", rig.Plot<string>("stopFreqString"));
                Assert.Equal("250ms/div", rig.Plot<string>("PointDivString"));
                rig.WaitFor(() => rig.Text("lblInfoSampling") == "5", "period shown");
                rig.Soft(5);
                Assert.Equal("20ms|", rig.SoftText(1));
                Assert.Equal("Next page|2/3", rig.SoftText(5));
            }
        }

        /// <summary>
        /// A default point is 2 ms, 200 samples at 100 kHz. The file has five header lines, then
        /// one line per point of the 501.
        /// </summary>
        [Fact]
        public void SaveTraceWritesS1pFile()
        {
            using (FormRig rig = new FormRig("-20"))
            {
                rig.Pump(500);
                string file = Path.Combine(rig.Home, "trace.s1p");
                rig.Key(Keys.F3);
                rig.Soft(2);
                // The dialog answer is set up before the soft-key press that saves.
                FormRig.AcceptSaveDialog(file);
                rig.Soft(1);
                string[] lines = File.ReadAllLines(file);
                Assert.Equal("# 2ms 501point", lines[2]);
                Assert.Equal("# 100.0KHz 200pnt", lines[3]);
                Assert.Equal("# 3000.000MHz", lines[4]);
                Assert.Equal(5 + 501, lines.Length);
                // The last point is written with two trailing spaces.
                Assert.Equal("-20  ", lines[lines.Length - 1]);
            }
        }

        /// <summary>
        /// Turning AVG on shows the average label. The refresh time takes 50, refuses "x", and Up
        /// steps it to 51.
        /// </summary>
        [Fact]
        public void SetupSwitchesViewsAndRefreshTime()
        {
            using (FormRig rig = new FormRig())
            {
                rig.Key(Keys.F4);
                Assert.Equal("Sensor|Mini-Circuits", rig.SoftText(1));
                rig.Soft(3);
                Assert.True(rig.Get<Label>("lblAVGPower").Visible);
                Assert.Equal("AVG|ON", rig.SoftText(3));
                rig.Soft(5);
                rig.Enter("50");
                Assert.Equal(50, rig.Get<int>("UIResfreshTime"));
                Assert.Equal("Refresh ms|50ms", rig.SoftText(1));
                rig.Enter("x");
                rig.Arrow(Keys.Up);
                Assert.Equal(51, rig.Get<int>("UIResfreshTime"));
                Assert.Equal("Refresh ms|51ms", rig.SoftText(1));
            }
        }

        /// <summary>
        /// Italian is chosen with F6 soft key 2, and German through its menu item. The F2 heading
        /// must differ from the Italian one and from the English "TRACE".
        /// </summary>
        [Fact]
        public void LanguageMenusRelabelTheKeys()
        {
            using (FormRig rig = new FormRig())
            {
                rig.Key(Keys.F6);
                rig.Soft(2);
                Assert.Equal("ITA", rig.Get<string>("language"));
                Assert.Equal("Italiano|" + rig.Get<System.Resources.ResourceManager>("resourceManager").GetString("Active"), rig.SoftText(2));
                rig.Key(Keys.F2);
                string italian = rig.Text("labelMM");
                rig.Get<ToolStripMenuItem>("gERToolStripMenuItem").PerformClick();
                Assert.Equal("GER", rig.Get<string>("language"));
                rig.Key(Keys.F2);
                Assert.NotEqual(italian, rig.Text("labelMM"));
                Assert.NotEqual("TRACE", rig.Text("labelMM"));
            }
        }

        /// <summary>
        /// A character typed on the form while the plot has focus still lands in the parameter edit
        /// box, and the CPU label fills within 5 s.
        /// </summary>
        [Fact]
        public void TypedCharactersReachEditBoxAndCpuLabelFills()
        {
            using (FormRig rig = new FormRig())
            {
                rig.Key(Keys.F3);
                rig.Get<Control>("plotterPM").Focus();
                rig.Call("FormPlotter_KeyPress", rig.Form, new KeyPressEventArgs('7'));
                Assert.Equal("7", rig.Text("txtParamEdit"));
                rig.WaitFor(() => rig.Text("lblCpu").StartsWith("CPU: "), "CPU label", 5000);
            }
        }
    }
}
