/*
 * Covers the settings kept on disk. Values changed in the menus come back after a restart in the
 * same home folder, and out-of-range stored values are clamped. Broken files and missing folders
 * fall back to defaults, an unusable preset file gives a single message box, and a saved report
 * holds its header, min, average and max, and marker rows.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace USBpm.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The first rig changes the settings through the menus, and the second rig reuses the same
        /// home folder and must read them back.
        /// </summary>
        [Fact]
        public void SettingsChangedInMenusComeBackAfterRestart()
        {
            string home;
            using (FormRig rig = new FormRig())
            {
                home = rig.Home;
                rig.Key(Keys.F6);
                rig.Soft(3);
                rig.Key(Keys.F4);
                // Setup soft key 1 selects the USB power meter, stored as PMselect 1.
                rig.Soft(1);
                rig.Soft(5);
                rig.Enter("40");
                rig.Key(Keys.F1);
                rig.Enter("1234");
                rig.Key(Keys.F2);
                rig.Soft(1);
                rig.Soft(3);
                rig.Key(Keys.F2);
                rig.Soft(2);
                rig.Enter("5");
                rig.Key(Keys.F2);
                rig.Soft(3);
                rig.Enter("2");
                rig.Soft(4);
                rig.Enter("-3");
                rig.Key(Keys.F5);
                rig.Soft(1);
                // Marker 1 at 20 ms is index 10 at 2 ms per point.
                rig.Enter("20");
                rig.Key(Keys.F3);
                rig.Soft(1);
                // The second preset is stored as 500 samples with a 5 ms period.
                rig.Soft(2);
            }
            using (FormRig rig = new FormRig(home: home))
            {
                Assert.Equal("FRA", rig.Get<string>("language"));
                Assert.Equal(1, rig.Get<int>("PMselect"));
                Assert.Equal(40, rig.Get<int>("UIResfreshTime"));
                Assert.Equal("1234.000", rig.Text("lblFreq"));
                Assert.Equal("W", rig.Text("lblUnits"));
                Assert.Equal(5.0, rig.Plot<double>("RefLevel"));
                Assert.Equal(2.0, rig.Get<DoubleParameter>("OffsetPWR").UiVal);
                Assert.Equal(-3.0, rig.Get<DoubleParameter>("Relative").UiVal);
                Marker mk = rig.Get<Marker[]>("markers")[0];
                Assert.True(mk.Enabled && mk.Selected);
                Assert.Equal(10, mk.FreqVectorIdx.UiVal);
                Assert.Equal(1, rig.Get<int>("SelectedMarker"));
                Assert.Equal(500, rig.Get<int>("NSample_Continue"));
                Assert.Equal(5.0, rig.Get<double>("Period_Continue"));
            }
        }

        [Fact]
        public void OutOfRangeSettingsAreClamped()
        {
            // Each value is out of range, and the results are: XXX to ENG, PMselect 7 to 0,
            // ModeWork 2 to 0, frequency 99999 to the 4000 MHz top, offset -500 to -100, and
            // RefLevel 500 to 100.
            string xml = FormRig.Settings("Language", "XXX", "PMselect", "7", "SerialNumber", "", "ModeWork", "2", "Units", "0",
                "AutoWmW", "0", "RelativeEnabled", "0", "Frequency", "99999", "Offset", "-500", "Relative", "0", "RefLevel0", "500");
            using (FormRig rig = new FormRig(settingsXml: xml))
            {
                Assert.Equal("ENG", rig.Get<string>("language"));
                Assert.Equal(0, rig.Get<int>("PMselect"));
                Assert.Equal(0, rig.Get<int>("ModeWork"));
                Assert.Equal("4000.000", rig.Text("lblFreq"));
                Assert.Equal(-100.0, rig.Get<DoubleParameter>("OffsetPWR").UiVal);
                Assert.Equal(100.0, rig.Plot<double>("RefLevel"));
            }
        }

        [Fact]
        public void MissingFoldersAndBrokenFilesStartFromDefaults()
        {
            string home = Path.Combine(Path.GetTempPath(), "usbpm-test-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(home, "Rensara", "USBpm");
            Directory.CreateDirectory(dir);
            // Both the preset file and the settings XML are cut off mid-element, so neither
            // parses.
            File.WriteAllText(Path.Combine(dir, "PresetPM.xml"), "<Settings><Setting Name=\"NPreset\">");
            using (FormRig rig = new FormRig(settingsXml: "<Settings><Setting", home: home))
            {
                Assert.Equal("3000.000", rig.Text("lblFreq"));
                Assert.Equal("ENG", rig.Get<string>("language"));
                // The built-in presets are nine, and the ninth is named "1s".
                Assert.Equal(9, rig.Get<int>("NPreset"));
                Assert.Equal("1s", rig.Get<string[]>("PresetNAME")[8]);
                Assert.True(Directory.Exists(Path.Combine(dir, "Report")));
                Assert.True(Directory.Exists(Path.Combine(dir, "Trace")));
                // Closing writes Settings.xml again with the default frequency of 3000.
                rig.Close();
                Assert.Contains("<Setting Name=\"Frequency\">3000</Setting>", File.ReadAllText(Path.Combine(dir, "Settings.xml")));
            }
        }

        [Fact]
        public void PresetFileThatCanNeitherBeReadNorWrittenGivesOneErrorAndStarts()
        {
            string home = Path.Combine(Path.GetTempPath(), "usbpm-test-" + Guid.NewGuid().ToString("N"));
            string preset = Path.Combine(home, "Rensara", "USBpm", "PresetPM.xml");
            // A folder takes the preset file's name, so that file can be neither read nor written.
            Directory.CreateDirectory(preset);
            // A second box means the defaults are being saved again; the folder is then removed so
            // that a load that keeps retrying can end.
            using (FormRig.MessageBoxes boxes = new FormRig.MessageBoxes(n => { if (n == 2) Directory.Delete(preset); }))
            using (FormRig rig = new FormRig(home: home))
            {
                // Exactly one box means the failed load showed a single error, yet the form still
                // starts and reads power.
                Assert.Equal(1, boxes.Count);
                rig.WaitFor(() => rig.Text("lblPower") == "-20.00", "a reading");
            }
        }

        [Fact]
        public void ReportHoldsHeaderMinAvgMaxAndOneRowPerMarker()
        {
            // Min view on, marker 1 at 10 ms and marker 3 on. The report must list Mk1 and Mk3 but
            // not the disabled Mk2, with WaitReport cleared after saving. Sampling must then
            // resume, which CntAddPwr above 0 shows.
            using (FormRig rig = FormRig.UsbPowerMeter("-20"))
            {
                rig.Key(Keys.F4);
                rig.Soft(2);
                rig.WaitFor(() => rig.Text("lblMinPower") == "-20.00", "min reading");
                rig.Key(Keys.F5);
                rig.Soft(1);
                rig.Enter("10");
                rig.Soft(3);
                string file = Path.Combine(rig.Home, "report.txt");
                rig.Key(Keys.F3);
                rig.Soft(2);
                FormRig.AcceptSaveDialog(file);
                rig.Soft(2);
                Assert.False(rig.Get<bool>("WaitReport"));
                string report = File.ReadAllText(file);
                Assert.Contains("ReportTitle=USB Power Meter Report", report);
                Assert.Contains("Viewmin=True\tViewmax=False\tViewavg=False\tMinval=-20.00dBm", report);
                Assert.Matches("MkId=Mk1\tMkFrequency=3000.000MHz\tMeas=[-+][0-9]+\\.[0-9]{2}dBm\tMkDist=10ms", report);
                Assert.Contains("MkId=Mk3", report);
                Assert.DoesNotContain("MkId=Mk2", report);
                double[] y = rig.Plot<double[]>("Ydata");
                rig.WaitFor(() => y[y.Length - 1] == -20 && rig.Get<int>("CntAddPwr") > 0, "sampling resumed");
            }
        }
    }
}
