/*
 * Moves readouts from the worker threads onto the UI thread, converts between dBm, mW and W,
 * drives the two sensor families and exports a PDF report. The PM and reader threads call the *Cb
 * helpers, and each helper either writes its control directly or posts itself back through
 * InvokeCb. For the FTDI meter, SearchSerial_UPM fills SN_USBPM and CheckSerialPortUPM picks
 * SerialPortName from it. OpenSerial then opens that device and starts ReadSerialLoop, and StopCOM
 * ends the loop through the shared _done flag and evHandle. SetSubCommandPM turns GO_command into
 * text commands sent by SendWrCommand, which reports a failed write through PMThreadCurrentStatus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FTD2XX_NET;
using Microsoft.Reporting.WinForms;

namespace USBpm
{
    public partial class Form1
    {
        #region DISPLAY CALLBACKS

        /// <summary>
        /// The *Cb helpers can be called from the PM and reader threads: the call is posted to the
        /// UI thread without waiting, so those threads never stall while the UI thread sleeps in
        /// Load or CloseConn (a stalled PM thread would overwrite the close request when it
        /// resumes). A failure while the form is closing is ignored.
        /// </summary>
        private void InvokeCb(Delegate d, params object[] args)
        {
            try
            {
                // BeginInvoke queues d with args on the form's message loop and returns at once,
                // so the caller never waits for the UI thread to run it.
                this.BeginInvoke(d, args);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each *Cb helper follows one pattern: called off the UI thread, it re-posts itself with
        /// the same arguments, and the posted call then finds InvokeRequired false and writes the
        /// control.
        /// </summary>
        private void DisplayMeasCb(string txt)
        {
            if (lblPower.InvokeRequired)
            {
                InvokeCb(new SetTxtDel(DisplayMeasCb), txt);
            }
            else
            {
                lblPower.Text = txt;
            }
        }

        private void DisplayMeasUnitsCb(string txt)
        {
            if (lblUnits.InvokeRequired)
            {
                InvokeCb(new SetTxtDel(DisplayMeasUnitsCb), txt);
            }
            else
            {
                lblUnits.Text = txt;
            }
        }

        private void DisplayFreqCb(string txt)
        {
            if (lblFreq.InvokeRequired)
            {
                InvokeCb(new SetTxtDel(DisplayFreqCb), txt);
            }
            else
            {
                lblFreq.Text = txt;
            }
        }

        private void DisplaySensorModelCb(string txt)
        {
            if (lblSensor.InvokeRequired)
            {
                InvokeCb(new SetTxtDel(DisplaySensorModelCb), txt);
            }
            else
            {
                lblSensor.Text = txt;
            }
        }

        private void DisplayInfosampling(string txt)
        {
            if (lblInfoSampling.InvokeRequired)
            {
                InvokeCb(new SetTxtDel(DisplayInfosampling), txt);
            }
            else
            {
                lblInfoSampling.Text = txt;
            }
        }

        private void LblErrorVisibleCb(bool val)
        {
            if (lblError.InvokeRequired)
            {
                InvokeCb(new SetLblVisibleDel(LblErrorVisibleCb), val);
            }
            else
            {
                lblError.Visible = val;
            }
        }

        private void LblTrigVisibleCb(bool val)
        {
            if (lblTrigOn.InvokeRequired)
            {
                InvokeCb(new SetLblVisibleDel(LblTrigVisibleCb), val);
            }
            else
            {
                lblTrigOn.Visible = val;
            }
        }

        /// <summary>
        /// The value goes into lblMinPower and the text passed as format into lblMinPower1;
        /// WriteReport later joins the two Text values into one string.
        /// </summary>
        private void DisplaylblMinCb(string txt, string format)
        {
            if (lblMinPower.InvokeRequired)
            {
                InvokeCb(new SetTxtDel2(DisplaylblMinCb), txt, format);
            }
            else
            {
                lblMinPower.Text = txt;
                lblMinPower1.Text = format;
            }
        }

        private void DisplaylblAVGCb(string txt, string format)
        {
            if (lblAVGPower.InvokeRequired)
            {
                InvokeCb(new SetTxtDel2(DisplaylblAVGCb), txt, format);
            }
            else
            {
                lblAVGPower.Text = txt;
                lblAVGPower1.Text = format;
            }
        }

        private void DisplaylblMaxCb(string txt, string format)
        {
            if (lblMaxPower.InvokeRequired)
            {
                InvokeCb(new SetTxtDel2(DisplaylblMaxCb), txt, format);
            }
            else
            {
                lblMaxPower.Text = txt;
                lblMaxPower1.Text = format;
            }
        }

        /// <summary>
        /// Shows or hides the Min, AVG and Max readouts as ViewMin, ViewAVG and ViewMax say.
        /// </summary>
        private void UpdateMinAvgMaxVisible()
        {
            // Chained assignment sets all three labels of a row from one flag, so a row is either
            // fully shown or fully hidden.
            lblMinPower.Visible = lblMinPower1.Visible = lblMinPower2.Visible = ViewMin;
            lblAVGPower.Visible = lblAVGPower1.Visible = lblAVGPower2.Visible = ViewAVG;
            lblMaxPower.Visible = lblMaxPower1.Visible = lblMaxPower2.Visible = ViewMax;
        }

        private void LoadMenuFreqCb(int val)
        {
            // Any control created on the form's thread answers InvokeRequired the same way, so
            // btn1 is tested even though the whole menu is reloaded.
            if (btn1.InvokeRequired)
            {
                InvokeCb(new ReloadMenuDel(LoadMenuFreqCb), val);
            }
            else
            {
                LoadMenuFreq(val);
            }
        }

        private void LoadMkMenuCb(int val)
        {
            if (btn1.InvokeRequired)
            {
                InvokeCb(new ReloadMenuDel(LoadMkMenuCb), val);
            }
            else
            {
                LoadMenuSingleMarker(val);
            }
        }

        private void LoadMkSelFreqCb(int val)
        {
            // val is passed along when the call is re-posted, but DisplaySelMarkerFreq takes no
            // argument.
            if (txtParamEdit.InvokeRequired)
            {
                InvokeCb(new ReloadMenuDel(LoadMkSelFreqCb), val);
            }
            else
            {
                DisplaySelMarkerFreq();
            }
        }

        private void UpdateTraceButtonTextCb()
        {
            if (this.InvokeRequired)
            {
                InvokeCb(new PlotDel(UpdateTraceButtonTextCb));
            }
            else
            {
                UpdateTraceButtonText();
            }
        }

        #endregion

        #region POWER UNITS

        private void AddPowerdBm(double Pwr)
        {
            // Pwr is shown as it comes, formatted with AMPL_DB_FORMAT; no unit conversion happens
            // here.
            DisplayMeasCb(Pwr.ToString(AMPL_DB_FORMAT));
        }

        private static double ConvertTomW(double dBm)
        {
            // Example: 0 dBm gives 10^0 = 1 mW, 20 dBm gives 100 mW and -30 dBm gives 0.001 mW.
            return Math.Pow(10.0, dBm / 10.0);
        }

        private static double ConvertToW(double dBm)
        {
            // Example: 30 dBm gives 1000 mW, which is 1 W.
            return ConvertTomW(dBm) / 1000.0;
        }

        private static double ConvertTodBm(double W)
        {
            // Inverse of ConvertToW: 1 W gives 10 * log10(1000) = 30 dBm. A W of zero gives
            // negative infinity and a negative W gives NaN, as Math.Log10 returns.
            return 10.0 * Math.Log10(W * 1000.0);
        }

        private string GetFormat()
        {
            // GetFormat supplies the unit text for the readout label, the marker ordinates, the
            // report and the F2 menu item.
            return GetFormatName(TracePwrUnitsVector);
        }

        /// <summary>
        /// Row of RefLevel, RefPosition and PointPerDiv for a unit: dBm and dB 0, mW 1, W 2.
        /// </summary>
        private int GetTraceMeasId(TracePwrUnits units)
        {
            switch (units)
            {
                case TracePwrUnits.mWatt:
                    return 1;
                case TracePwrUnits.Watt:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// With Auto W/mW on, a reading above Change_mW switches the trace to W and one below it
        /// back to mW.
        /// </summary>
        private void VerifyAutoscale(double mW)
        {
            // The comparison is strict, so a reading exactly equal to Change_mW stays in mW.
            TracePwrUnits units = (mW > Change_mW) ? TracePwrUnits.Watt : TracePwrUnits.mWatt;
            // The refresh runs only when the unit changes, so readings that stay on the same side
            // of the threshold don't re-init the plot.
            if (units != TracePwrUnitsVector)
            {
                // The unit is stored before the refresh calls, because each of them reads
                // TracePwrUnitsVector, directly or through GetFormat.
                TracePwrUnitsVector = units;
                DisplayMeasUnitsCb(GetFormat());
                AssignTraceMkYlabel(GetFormat(), Marker.FormatTypeEnum.PHASE);
                InitPlotCb();
                UpdateTraceButtonTextCb();
            }
        }

        #endregion

        #region MINI-CIRCUITS SENSOR

        private void CmdSetMeasFreq(mcl_pm64.usb_pm pm, double freqMHz)
        {
            // pm.Freq takes MHz as given, whereas the FTDI meter is sent kHz in SetSubCommandPM.
            pm.Freq = freqMHz;
        }

        /// <summary>
        /// mW and W both read the sensor in mW: AddPowerWatt scales the reading to W itself.
        /// </summary>
        private void CmdSetMeasUnits(mcl_pm64.usb_pm pm, TracePwrUnits units)
        {
            // Any other unit, dBm or dB, turns Format_mW off.
            pm.Format_mW = (units == TracePwrUnits.mWatt || units == TracePwrUnits.Watt);
        }

        #endregion

        #region USB POWER METER (FTDI)

        /// <summary>
        /// Lists the connected power meters: FTDI devices whose serial starts with SNBASE and is
        /// LEN_SN or LEN_SN1 characters long.
        /// </summary>
        private void SearchSerial_UPM()
        {
            List<string> found = new List<string>();
            uint count = 0;
            // The FTDI object is created once and kept in myFtdiDevice; OpenSerial, SendWrCommand
            // and StopCOM all use this same instance.
            if (myFtdiDevice == null)
            {
                myFtdiDevice = new FTDI();
            }
            // When counting fails or finds no device, the list stays empty and NumberDeviceUSBPM
            // ends at 0.
            if (myFtdiDevice.GetNumberOfDevices(ref count) == FTDI.FT_STATUS.FT_OK && count > 0)
            {
                FTDI.FT_DEVICE_INFO_NODE[] list = new FTDI.FT_DEVICE_INFO_NODE[count];
                myFtdiDevice.GetDeviceList(list);
                foreach (FTDI.FT_DEVICE_INFO_NODE node in list)
                {
                    // Entries can be null, so each one is tested before its serial is read.
                    string sn = (node == null) ? null : node.SerialNumber;
                    // Both length values are accepted, so a device is listed if its serial has the
                    // SNBASE prefix and either LEN_SN or LEN_SN1 characters; other FTDI devices
                    // are left out.
                    if (sn != null && sn.StartsWith(SNBASE) && (sn.Length == LEN_SN || sn.Length == LEN_SN1))
                    {
                        found.Add(sn);
                    }
                }
            }
            // Both fields are replaced on every search, so a meter unplugged since the last search
            // drops out of SN_USBPM.
            SN_USBPM = found.ToArray();
            NumberDeviceUSBPM = (uint)found.Count;
        }

        /// <summary>
        /// Keeps SerialPortName when that meter is connected, else takes the first one found.
        /// </summary>
        private bool CheckSerialPortUPM()
        {
            // With no device, SerialPortName is left unchanged and false tells the caller there is
            // nothing to open.
            if (NumberDeviceUSBPM == 0)
            {
                return false;
            }
            // Array.IndexOf compares strings exactly, case included, so a saved serial that
            // differs only in case is replaced by the first listed device.
            if (Array.IndexOf(SN_USBPM, SerialPortName) < 0)
            {
                SerialPortName = SN_USBPM[0];
            }
            return true;
        }

        /// <summary>
        /// Opens the meter and starts the reader thread; 0 when opened, 1 when it failed.
        /// </summary>
        private int OpenSerial(string sn)
        {
            // A failed open returns before any state changes, so the current reader thread and
            // evHandle stay as they were.
            if (myFtdiDevice.OpenBySerialNumber(sn) != FTDI.FT_STATUS.FT_OK)
            {
                return 1;
            }
            myFtdiDevice.SetBaudRate(115200);
            // Each open gets a fresh AutoReset handle, which the driver sets on received
            // characters and each WaitOne consumes. Replacing the field also makes an older
            // ReadSerialLoop exit, because that loop compares its own copy with evHandle.
            evHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            myFtdiDevice.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, evHandle);
            // _done must be cleared before the thread starts; after a StopCOM it is still true,
            // and the new loop would exit at once.
            _done = false;
            datalast = "";
            Thread reader = new Thread(new ThreadStart(ReadSerialLoop));
            // A background thread doesn't keep the process alive once the form has closed.
            reader.IsBackground = true;
            reader.Start();
            return 0;
        }

        /// <summary>
        /// Reader thread: woken by the driver when characters arrive, hands them to
        /// DecodeSerialData and then raises DataReceived. Runs until _done is set, or until a new
        /// OpenSerial has started the next reader.
        /// </summary>
        private void ReadSerialLoop()
        {
            // The device and handle are copied once, so the loop keeps working on the connection
            // it was started for and can tell when OpenSerial has swapped evHandle.
            FTDI device = myFtdiDevice;
            EventWaitHandle wait = evHandle;
            while (!_done && wait == evHandle)
            {
                // The 100 ms timeout makes the loop recheck _done and evHandle even when nothing
                // signals; after a timeout the byte count is usually 0 and the pass is skipped.
                wait.WaitOne(100);
                uint available = 0;
                uint read = 0;
                string data;
                // The tests stop at the first one that holds, so GetRxBytesAvailable is only
                // called on an open device.
                if (_done || !device.IsOpen || device.GetRxBytesAvailable(ref available) != FTDI.FT_STATUS.FT_OK || available == 0)
                {
                    continue;
                }
                if (device.Read(out data, available, ref read) != FTDI.FT_STATUS.FT_OK)
                {
                    continue;
                }
                try
                {
                    // An exception while decoding is dropped so that the reader thread keeps
                    // running; DataReceived is still raised for that chunk.
                    DecodeSerialData(data);
                }
                catch (Exception)
                {
                }
                // The delegate is copied to a local, so a handler removed on another thread
                // between the null test and the call can't cause a call through null.
                EventHandler handler = dataReceivedHandler;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        private void SendWrCommand(string cmd)
        {
            uint written = 0;
            // A null or closed device is treated as a failed write too, and every failure sets
            // PMThreadCurrentStatus to SerialError; the command isn't retried.
            if (myFtdiDevice == null || !myFtdiDevice.IsOpen || myFtdiDevice.Write(cmd, cmd.Length, ref written) != FTDI.FT_STATUS.FT_OK)
            {
                PMThreadCurrentStatus = PMThreadStatus.SerialError;
            }
        }

        private void StopCOM()
        {
            // _done is set before Set(), so the woken reader sees it on its next test and leaves
            // instead of waiting out its timeout.
            _done = true;
            if (evHandle != null)
            {
                evHandle.Set();
            }
            if (myFtdiDevice != null && myFtdiDevice.IsOpen)
            {
                // The device is closed after the reader is signalled; a reader pass still running
                // sees IsOpen false on its next check and skips the read.
                myFtdiDevice.Close();
            }
        }

        /// <summary>
        /// Sends what GO_command asks: the measuring frequency in kHz (FR), the sampling frequency
        /// in Hz (SF) and the samples per point (NS); Init sends all of them.
        /// </summary>
        private void SetSubCommandPM()
        {
            if (GO_command == SubCommand.Init || GO_command == SubCommand.Freq)
            {
                // MeasuringFrequency is held in MHz and the meter takes kHz. Example: 2450.5 MHz
                // becomes 2450500, sent as FR2450500;
                SendWrCommand(string.Format("FR{0};", (long)Math.Round(MeasuringFrequency.UiVal * 1000.0)));
                // The 10 ms pauses space out commands that are written one after another.
                Thread.Sleep(10);
            }
            if (GO_command == SubCommand.Init || GO_command == SubCommand.Sampling)
            {
                // SF is always followed by NS, so the two sampling values are sent from the same
                // GO_command.
                SendWrCommand(string.Format("SF{0};", Freq_Sampling_Continue));
                Thread.Sleep(10);
                SendWrCommand(string.Format("NS{0};", NSample_Continue));
                Thread.Sleep(10);
            }
        }

        #endregion

        #region REPORT

        private void SaveReport()
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.InitialDirectory = DefaultReportDir;
                dlg.Filter = "pdf files (*.pdf)|*.pdf";
                // DateTime.Now formatted as yyyyMMdd_HHmmss gives each save a new suggested name,
                // down to the second.
                dlg.FileName = "ReportPM_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Cancelling the dialog writes nothing.
                    WriteReport(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Renders ReportPM.rdlc with the header, the plot image, Min/AVG/Max and the enabled
        /// markers, and writes it to fileName. Sampling waits while the report is made.
        /// </summary>
        private void WriteReport(string fileName)
        {
            // WaitReport is cleared in the finally block, so sampling resumes even when drawing,
            // rendering or writing throws.
            WaitReport = true;
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                // The plot image goes to one fixed file in DefaultReportDir, overwritten by each
                // report; the report reads it back through its file URI.
                string plotPath = Path.Combine(DefaultReportDir, "ReportPlot.png");
                using (Bitmap bmp = new Bitmap(plotterPM.Width, plotterPM.Height))
                {
                    // DrawToBitmap copies the control as it is drawn now, at its current size.
                    plotterPM.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                    bmp.Save(plotPath, ImageFormat.Png);
                }
                string unit = GetFormat();
                // The logo and plot paths go in as absolute file URIs, which the local report can
                // only load because EnableExternalImages is set below.
                ReportParamPM param = new ReportParamPM(Version, new Uri(Path.Combine(appDir, "Resources", "Logo.png")).AbsoluteUri,
                    resourceManager.GetString("ReportTitle"), lblSensor.Text, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                    new Uri(plotPath).AbsoluteUri, TraceStateVector == TraceState.ON, "Trace 1 [" + unit + "]",
                    string.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT)), ViewMin, ViewAVG, ViewMax,
                    lblMinPower.Text + lblMinPower1.Text, lblAVGPower.Text + lblAVGPower1.Text, lblMaxPower.Text + lblMaxPower1.Text);

                LocalReport report = new LocalReport();
                report.ReportPath = Path.Combine(appDir, "ReportPM.rdlc");
                report.EnableExternalImages = true;
                // The data source names must match the datasets defined in ReportPM.rdlc, or
                // rendering fails.
                report.DataSources.Add(new ReportDataSource("DataSetPM", GetTraceMkForReport(unit)));
                report.DataSources.Add(new ReportDataSource("DataSetParam", new List<ReportParamPM> { param }));
                string mimeType, encoding, extension;
                string[] streams;
                Warning[] warnings;
                // Rendering to PDF returns the whole file as one byte array, which is then written
                // in a single call.
                byte[] bytes = report.Render("PDF", null, out mimeType, out encoding, out extension, out streams, out warnings);
                File.WriteAllBytes(fileName, bytes);
            }
            catch (Exception e)
            {
                // Any error is shown in a message box; the report is not retried.
                MessageBox.Show(e.Message, "Report", MessageBoxButtons.OK);
            }
            finally
            {
                WaitReport = false;
            }
        }

        #endregion
    }
}
