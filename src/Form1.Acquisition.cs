/*
 * Acquires and shows readings from a power sensor for the main form. Load restores settings and
 * builds the plot and markers, then starts a background thread. That thread runs a state machine
 * on PMThreadCurrentStatus, either reading a library sensor object directly or sending
 * semicolon-terminated text commands to a serial sensor. Serial text goes through
 * DecodeSerialData, either to the stream decoder (plot samples, trigger capture, min/avg/max) or
 * to the command-reply decoder. timer1 formats PWRmin, PWRavg and PWRmax on the UI thread. The UI
 * thread and the PM thread share fields such as PMThreadCurrentStatus, ModeWork and
 * StreamDatiActive, and the UI closes the sensor only by writing CloseSerialSM and letting the
 * thread act on it.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Resources;
using System.Reflection.Emit;

namespace USBpm
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// A relative path, so .NET resolves it against the process's current working directory.
        /// Load reads it and both closing paths write it.
        /// </summary>
        private const string SettingFilePath = "Settings.xml";

        /// <summary>
        /// Custom accessors keep subscribers in the dataReceivedHandler delegate field, so any
        /// raising code must invoke that field rather than the event name.
        /// </summary>
        public event EventHandler DataReceived
        {
            add { dataReceivedHandler += value; }
            remove { dataReceivedHandler -= value; }
        }

        #region Form1 / UI / form methods and events

        //#####################
        ///<summary>
        /// Standard class constructor to initialize the UI,
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Mono answers the form's InvokeRequired only once its handle exists, and the PM
            // thread started in Load already calls back through this.Invoke.
            CreateHandle();
        }


        #region EVENT HANDLERS

        private void Form1_Load(object sender, EventArgs e)
        {

            this.Text = "Rensara USB POWER METER ver.01.02";
            // The process counter and timer2 start before settings load, so they run with whatever
            // state exists at this point.
            InitProcessCounter();
            timer2.Enabled = true;
            


            // Starting trace state and units, set before SwSettingsLoad runs; the label choices
            // further down read TracePwrUnitsVector only after settings, adjustment and preset
            // calls have run.
            TraceStateVector = TraceState.ON;
            TracePwrUnitsVector = TracePwrUnits.dBm;
            CreateMarkers();
            SetScaleDefaultParameter();


            // Setting the Current Culture
            System.Threading.Thread.CurrentThread.CurrentCulture =
                new System.Globalization.CultureInfo("en-us");

            //--Check Settings Directory 
            CheckSettingsDirectory();




            // The settings file must be read before the language, offset label, marker check and
            // menu calls that follow, because those display values taken from it.
            SwSettingsLoad(Form1.SettingFilePath, true);
            LoadLanguage();
            UpdateOffsetLbl();
            SwSettingsCheck();
            //--attiva il Marker
            ChkActiveMkFreq();
            LoadMenuFreq(1);
            SwSettingsAdjust();
            //--aggiorna linea trace
            UpdateTraceButtonText();
            //--inizializza il plot
            InitPlot();
            //-- disegna la griglia
            plotterPM.RedrawGrid();
            // The preset is loaded and timer1 left disabled before the PM thread starts; the
            // thread enables timer1 itself once a serial connection opens.
            LoadPresetUSB_PM();
            timer1.Enabled = false;

            StartPMThread();
            // Assigns the same array reference, so marker changes made through either field are
            // seen by the plotter and by this form.
            plotterPM.markers = markers;
            AssignTraceMkXlabel("MHz");
            // The four checks are mutually exclusive. dBm and dB get the LOG_MAG marker format; mW
            // and W get PHASE.
            if (TracePwrUnitsVector == TracePwrUnits.dBm)
            {
                AssignTraceMkYlabel("dBm", Marker.FormatTypeEnum.LOG_MAG);
            }

            if (TracePwrUnitsVector == TracePwrUnits.dB)
            {
                AssignTraceMkYlabel("dB", Marker.FormatTypeEnum.LOG_MAG);
            }

            if (TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                AssignTraceMkYlabel("mW", Marker.FormatTypeEnum.PHASE);
            }

            if (TracePwrUnitsVector == TracePwrUnits.Watt)
            {
                AssignTraceMkYlabel("W", Marker.FormatTypeEnum.PHASE);
            }
            // Blocks the UI thread for two seconds while the PM thread, already running, starts
            // its first passes.
            Thread.Sleep(2000); //aggiunto per risolvere problema di comunicazione che si aveva all'avvio del prg
            this.Activate();
        }

        private void FormPlotter_KeyPress(object sender, KeyPressEventArgs e)
        {
            HandlesKeyboardKeystrokes(e.KeyChar);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // CloseConn and this extra sleep give the PM thread about 800 ms to run its
            // CloseSerialSM pass before settings are saved here. CloseUPM on that thread also
            // saves to the same path.
            CloseConn();
            Thread.Sleep(300);
            //---save settings
            SwSettingsSave(Form1.SettingFilePath);
            timer1.Enabled = false;
            this.ResetEnUsCulture();
        }

        /// <summary>
        /// Only signals the PM thread and waits. The thread does the stop commands, the settings
        /// save and StopPMThread in its next pass, so the connection may still be closing when this
        /// returns.
        /// </summary>
        private void CloseConn()
        {
            this.PMThreadCurrentStatus = PMThreadStatus.CloseSerialSM;
            Thread.Sleep(500);
        }

        /// <summary>
        /// Runs on the PM thread from the CloseSerialSM state. StopPMThread only clears
        /// RunPMThread, so the loop finishes its current pass and then releases the device after
        /// the while loop.
        /// </summary>
        private void CloseUPM()
        {
            RiposizionaMK();
            SwSettingsSave(Form1.SettingFilePath);
            StopPMThread();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // The culture is reset while the window is minimized and set again whenever the form
            // is restored or resized.
            if (WindowState == FormWindowState.Minimized)
            {
                this.ResetEnUsCulture();
            }
            else
            {
                this.SetEnUsCulture();
            }
        }

        #endregion

        #endregion

        #region MENU HANDLER

        #region events menu

        private void modeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadMenuFreq(1);
        }

        private void traceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadMenuTrace(0);
        }

        private void utilityToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadMenuUtility(0);
        }

        private void setupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadMenuSetup(0);
        }

        private void mkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadMenuNormalMarker_1();
        }

        private void langToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            LoadMenuLanguage();
        }

        #endregion

        #region override keyboard

        /// <summary>
        /// Masking with Keys.KeyCode strips modifier bits, so Shift+Up or Ctrl+Down still move the
        /// current menu. Returning true consumes the key, so the focused control never sees it.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                    CurrentMenu.UpArrFunction(1);
                    return true;

                case Keys.Down:
                    CurrentMenu.DownArrFunction(1);
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Called for keys ProcessCmdKey did not consume; a shortcut match returns true so the
        /// default dialog handling is skipped.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {

            if (ManageKeyShortcut(keyData))
                return true;
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Matches on the whole keyData, including modifiers, so Shift+F1 is not a shortcut and
        /// returns false. F1 also presses the first menu button, unlike the menu click handler. F12
        /// signals the connection to close before Close raises FormClosing, which calls CloseConn
        /// again.
        /// </summary>
        public bool ManageKeyShortcut(Keys keyData)
        {
            bool ret = false;

            switch (keyData)
            {
                case Keys.F1:
                    LoadMenuFreq(1);
                    CurrentMenu.Btn1Function(1);
                    ret = true;
                    break;
                case Keys.F2:
                    LoadMenuTrace(0);
                    ret = true;
                    break;
                case Keys.F3:
                    LoadMenuUtility(0);
                    ret = true;
                    break;
                case Keys.F4:
                    LoadMenuSetup(0);
                    ret = true;
                    break;
                case Keys.F5:
                    LoadMenuNormalMarker_1();
                    ret = true;
                    break;
                case Keys.F6:
                    LoadMenuLanguage();
                    ret = true;
                    break;
                case Keys.F12:
                    this.CloseConn();
                    this.Close();
                    ret = true;
                    break;
                default:
                    break;
            }
            return ret;
        }

        #endregion

        #region key down enter
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // After the menu handles Enter, focus moves to the parameter box only when it
                // holds text, and the text is selected so typing replaces it.
                CurrentMenu.EnterFunction(1);
                if (txtParamEdit.Text != "")
                {
                    this.ActiveControl = this.txtParamEdit;
                    this.txtParamEdit.SelectAll();
                }
            }
        }
        #endregion
        #endregion

        #region DISPLAY / DATA DECODING

        /// <summary>
        /// Runs on the UI thread and does nothing unless the serial sensor type is selected. Each
        /// of min, average and max is redrawn only when it differs from the value shown last tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (PMselect != USB_POWERMETER)
                return;

            SetMksInMainLoop();
            string valueFormat = GetFormat();
            string valueText;

            // A value at or below RefLevel_dBm_Min shows "---". In mW or W units the stored value
            // is converted with ConvertTomW and formatted by CalculatePowerWatt. Otherwise it is
            // printed with AMPL_DB_FORMAT.
            if (PWRmin != PWRminOld)
            {
                PWRminOld = PWRmin;
                if (PWRmin <= RefLevel_dBm_Min)
                {
                    valueText = "---";
                }
                else if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                {
                    double minMw = ConvertTomW(PWRmin);
                    valueText = CalculatePowerWatt(ref minMw);
                }
                else
                {
                    valueText = PWRmin.ToString(AMPL_DB_FORMAT);
                }
                DisplaylblMinCb(valueText, valueFormat);
            }

            if (PWRavg != PWRavgOld)
            {
                PWRavgOld = PWRavg;
                if (PWRavg <= RefLevel_dBm_Min)
                {
                    valueText = "---";
                }
                else if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                {
                    double avgMw = ConvertTomW(PWRavg);
                    valueText = CalculatePowerWatt(ref avgMw);
                }
                else
                {
                    valueText = PWRavg.ToString(AMPL_DB_FORMAT);
                }
                DisplaylblAVGCb(valueText, valueFormat);
            }

            if (PWRmax != PWRmaxOld)
            {
                PWRmaxOld = PWRmax;
                if (PWRmax <= RefLevel_dBm_Min)
                {
                    valueText = "---";
                }
                else if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                {
                    double maxMw = ConvertTomW(PWRmax);
                    valueText = CalculatePowerWatt(ref maxMw);
                }
                else
                {
                    valueText = PWRmax.ToString(AMPL_DB_FORMAT);
                }
                DisplaylblMaxCb(valueText, valueFormat);
            }

            // In continuous mode the plot is refreshed on every tick; the trigger modes refresh it
            // only when a capture completes.
            if (ModeWork == MODE_CONTINUE)
            {
                RefreshPlotCb();
            }
        }

        /// <summary>
        /// In ReadPower, stream modes go to the stream decoder and polling mode to the command
        /// decoder; any other ModeWork value drops the text. In every other state all text goes to
        /// the command decoder, which is how replies to the setup queries sent in OpenConnection
        /// are parsed.
        /// </summary>
        public void DecodeSerialData(string indata)
        {
            if (PMThreadCurrentStatus == PMThreadStatus.ReadPower)
            {
                switch (ModeWork)
                {
                    case MODE_CONTINUE:
                    case MODE_SINGLE:
                    case MODE_NORMAL:
                        Decode_StreamDati(indata);
                        break;
                    case MODE_READ_PM:
                        DecodeUSB_PM_Cmd(indata);
                        break;
                }
                return;
            }
            DecodeUSB_PM_Cmd(indata);
        }

        /// <summary>
        /// computes min, average and max over the points added to the plot
        /// </summary>
        private void CalcMin_AVG_Max()
        {
            // Nothing has been plotted yet, so the previous min/avg/max stay unchanged.
            if (CntAddPwr <= 0)
                return;

            // Scans the newest CntAddPwr points of Ydata, ending at index PlotPointN - 1. For
            // example, with CntAddPwr = 3 and the last three points -10, -12, -11, min = -12, max
            // = -10 and avg = -33 / 3 = -11.
            double min = plotterPM.Ydata[PlotPointN - 1];
            double avg = plotterPM.Ydata[PlotPointN - 1];
            double max = plotterPM.Ydata[PlotPointN - 1];
            for (int i = PlotPointN - 2; i >= PlotPointN - CntAddPwr; i--)
            {
                double value = plotterPM.Ydata[i];
                if (value < min)
                    min = value;
                if (value > max)
                    max = value;
                avg += value;
            }
            avg /= CntAddPwr;

            // Plotted values in mW units are divided by 1000 and Watt values are not. Both are
            // then passed through ConvertTodBm, so the stored results are on the scale that
            // timer1_Tick tests against RefLevel_dBm_Min.
            if (TracePwrUnitsVector == TracePwrUnits.Watt || TracePwrUnitsVector == TracePwrUnits.mWatt)
            {
                if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                {
                    min /= 1000.0;
                    avg /= 1000.0;
                    max /= 1000.0;
                }
                min = ConvertTodBm(min);
                avg = ConvertTodBm(avg);
                max = ConvertTodBm(max);
            }
            PWRmin = min;
            PWRavg = avg;
            PWRmax = max;
        }

        /// <summary>
        /// While WaitReport is set, the whole chunk is dropped and datalast is left as it was.
        /// </summary>
        private void Decode_StreamDati(string indata)
        {
            if (WaitReport)
                return;

            double pwr;
            string[] fields = indata.Split(';');
            // A leftover from the previous chunk is joined to a short first field. For example, a
            // kept "AB-12" followed by a chunk that starts with "34;" gives the 7-character field
            // "AB-1234".
            if (datalast != "" && fields[0].Length < 8)
            {
                fields[0] = datalast + fields[0];
            }

            for (int i = 0; i < fields.Length; i++)
            {
                // Checked for each field, so a state change made by the UI thread stops decoding
                // partway through a chunk.
                if (PMThreadCurrentStatus != PMThreadStatus.ReadPower)
                    break;

                if (fields[i] != "" && fields[i].Length == 7)
                {
                    try
                    {
                        // The five characters after a 2-character prefix are an integer in
                        // hundredths. A field ending in "-1234" gives -12.34, then the offset is
                        // added and, in relative mode, the reference is subtracted. A field that
                        // does not parse is skipped.
                        pwr = Convert.ToInt32(fields[i].Substring(2, 5)) / 100.0;
                        pwr += OffsetPWR.UiVal;
                        if (RelativeEnabled)
                            pwr -= Relative.UiVal;
                    }
                    catch
                    {
                        continue;
                    }

                    // Statistics are computed before this sample is added, so they cover only
                    // points already on the plot.
                    CalcMin_AVG_Max();

                    if (ModeWork == MODE_NORMAL || ModeWork == MODE_SINGLE)
                    {
                        if (!TriggerFind)
                        {
                            if (WhaitNewTrig)
                            {
                                // arm the trigger once the level is on the opposite side
                                if (TrigDir == IncrDirection.Down)
                                {
                                    if (pwr >= TrigLevel.UiVal)
                                        WhaitNewTrig = false;
                                }
                                else if (pwr <= TrigLevel.UiVal)
                                {
                                    WhaitNewTrig = false;
                                }
                            }
                            else if (TrigDir == IncrDirection.Down ? pwr < TrigLevel.UiVal : pwr > TrigLevel.UiVal)
                            {
                                // Integer division runs first, so the countdown is a whole
                                // multiple of (NbufferGr - pre-trigger). With PlotPointN = 501,
                                // NbufferGr = 10 and pre-trigger 5, this gives 500 / 10 = 50,
                                // times 5 = 250 samples after the trigger.
                                TrigCounterIndex = (PlotPointN - 1) / NbufferGr * (NbufferGr - Trig_PreTrigIndex.UiVal);
                                TriggerFind = true;
                                TrigValue = pwr;
                            }
                        }
                        else
                        {
                            // The countdown decrements once per sample. The capture is plotted
                            // when it reaches zero; a pre-trigger of 10 starts it at zero, so the
                            // capture ends at the trigger sample.
                            TrigCounterIndex--;
                            if (TrigCounterIndex <= 0)
                            {
                                // Records where the write position stood when the capture was
                                // taken.
                                int buf = indexMEMtrigbuff;
                                TrigPnt_event[buf] = TrigPnt_buffer[buf];
                                // Copies the last PlotPointN samples that end at the current write
                                // position of the ring buffer. Samples before index 0 wrap around
                                // to the tail of the buffer, which ends at Length - 2.
                                for (int k = 0; k < PlotPointN; k++)
                                {
                                    // Example: with a 1000-element buffer, write position 3 and
                                    // PlotPointN 5, the sources are -2, -1, 0, 1 and 2, so slots
                                    // 997, 998, 0, 1 and 2 are read.
                                    int src = TrigPnt_buffer[buf] - PlotPointN + k;
                                    double sample;
                                    if (src >= 0)
                                    {
                                        sample = TrigMEMbuffer[buf][src];
                                    }
                                    else
                                    {
                                        sample = TrigMEMbuffer[buf][TrigMEMbuffer[buf].Length - 1 + src];
                                    }

                                    if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                                    {
                                        double plotMw = ConvertTomW(sample);
                                        // Only the by-ref conversion of plotMw is used here; the
                                        // returned text is discarded.
                                        CalculatePowerWatt(ref plotMw);
                                        sample = plotMw;
                                    }
                                    plotterPM.AddData(sample);
                                    if (CntAddPwr < PlotPointN)
                                        CntAddPwr++;
                                    // The bound check skips writing plotted points past the end of
                                    // the plot copy, without stopping the plot itself.
                                    if (k < TrigPlotBuffer[buf].Length)
                                        TrigPlotBuffer[buf][k] = sample;
                                }

                                SetMksInMainLoop();
                                RefreshPlotCb();
                                if (TracePwrUnitsVector == TracePwrUnits.dBm || TracePwrUnitsVector == TracePwrUnits.dB)
                                {
                                    // The trigger sample feeds the power readout once per capture,
                                    // in dB or Watt form depending on units.
                                    AddPowerdBm(TrigValue);
                                }
                                if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                                {
                                    double trigMw = ConvertTomW(TrigValue);
                                    if (AutoSetWscale)
                                        VerifyAutoscale(trigMw);
                                    AddPowerWatt(ref trigMw);
                                }

                                // Normal mode re-arms and moves to the other of the two buffers,
                                // resetting its positions. For example, index 1 becomes (1 + 1) %
                                // 2 = 0. Single mode instead stops the trigger and leaves the
                                // loop, so later fields in this chunk are not decoded.
                                if (ModeWork == MODE_NORMAL)
                                {
                                    WhaitNewTrig = true;
                                    TriggerFind = false;
                                    TrigEvent = true;
                                    indexMEMtrigbuff = (indexMEMtrigbuff + 1) % 2;
                                    TrigPnt_buffer[indexMEMtrigbuff] = 0;
                                    TrigPnt_event[indexMEMtrigbuff] = 0;
                                }
                                else
                                {
                                    LblTrigVisibleCb(false);
                                    TrigEvent = true;
                                    StopTrig();
                                    break;
                                }
                            }
                        }

                        // Every parsed sample in the trigger modes is stored, including the one
                        // that completed a capture, which goes into the newly selected buffer. The
                        // position wraps to 0 on reaching Length - 1, so the last slot is never
                        // written. Buffers still null are skipped.
                        if (TrigMEMbuffer[indexMEMtrigbuff] != null)
                        {
                            TrigMEMbuffer[indexMEMtrigbuff][TrigPnt_buffer[indexMEMtrigbuff]++] = pwr;
                            if (TrigPnt_buffer[indexMEMtrigbuff] >= TrigMEMbuffer[indexMEMtrigbuff].Length - 1)
                                TrigPnt_buffer[indexMEMtrigbuff] = 0;
                        }
                    }

                    if (ModeWork == MODE_CONTINUE)
                    {
                        // dB units feed the readout directly. Watt units convert to mW, may
                        // rescale, and plot the value as left by AddPowerWatt's by-ref update.
                        if (TracePwrUnitsVector == TracePwrUnits.dBm || TracePwrUnitsVector == TracePwrUnits.dB)
                        {
                            AddPowerdBm(pwr);
                        }
                        if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                        {
                            double pwrMw = ConvertTomW(pwr);
                            if (AutoSetWscale)
                                VerifyAutoscale(pwrMw);
                            AddPowerWatt(ref pwrMw);
                            pwr = pwrMw;
                        }
                        plotterPM.AddData(pwr);
                        if (CntAddPwr < PlotPointN)
                            CntAddPwr++;
                    }
                }
                // The last field has no ';' after it yet, so a 3-character one may be the start
                // of a power record: it is kept below for the next chunk.
                else if (fields[i] != "" && fields[i].Length == 3 && i < fields.Length - 1)
                {
                    // The third character sets the stream-active flag that the stop loops in
                    // PMThreadLoop poll.
                    StreamDatiActive = fields[i].Substring(2, 1) != "0";
                }
            }

            // keep an incomplete trailing record for the next chunk
            string lastField = fields[fields.Length - 1];
            // A trailing field of 1 to 6 characters is kept. A complete 7-character field was
            // already decoded, and a chunk ending in ';' leaves an empty last field, so datalast
            // is cleared.
            if (lastField.Length > 0 && lastField.Length < 7)
                datalast = lastField;
            else
                datalast = "";
        }

        /// <summary>
        /// Fields of two characters or fewer are skipped. The rest dispatch on a 2-character
        /// prefix, and each reply is used only at its exact expected length; other lengths are
        /// ignored.
        /// </summary>
        private void DecodeUSB_PM_Cmd(string indata)
        {
            string[] fields = indata.Split(';');
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i];
                if (field.Length <= 2)
                    continue;

                switch (field.Substring(0, 2))
                {
                    case "HI":
                        if (field.Length == 59)
                        {
                            // A 59-character reply is cut by fixed offsets into hardware version
                            // (7 characters from 2), serial number (16 from 10) and model (32 from
                            // 27).
                            Versionhw = field.Substring(2, 7);
                            SensModel = field.Substring(27, 32);
                            SensSN = field.Substring(10, 16);
                        }
                        break;

                    case "VS":
                        if (field.Length == 10)
                        {
                            VerFW = field.Substring(3, 7);
                        }
                        break;

                    // An 18-character reply holds two numbers: characters 2 to 7 are used in dB
                    // units and characters 9 to 17 in Watt units. The parsed value is added to the
                    // readout and plot, and the plot is redrawn.
                    case "RP":
                        if (field.Length == 18)
                        {
                            double pwr = 0;
                            if (TracePwrUnitsVector == TracePwrUnits.dBm || TracePwrUnitsVector == TracePwrUnits.dB)
                            {
                                pwr = Convert.ToDouble(field.Substring(2, 6));
                                AddPowerdBm(pwr);
                            }
                            if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                            {
                                pwr = Convert.ToSingle(field.Substring(9, 9));
                                if (AutoSetWscale)
                                    VerifyAutoscale(pwr);
                                AddPowerWatt(ref pwr);
                            }
                            plotterPM.AddData(pwr);
                            SetMksInMainLoop();
                            RefreshPlotCb();
                        }
                        break;

                    case "SM":
                        if (field.Length == 3)
                        {
                            StreamDatiActive = field.Substring(2, 1) != "0";
                        }
                        break;
                }
            }
        }

        #endregion

        #region PM THREAD

        /// <summary>
        /// RunPMThread is set before Start so the loop's first check passes.
        /// </summary>
        private void StartPMThread()
        {
            PMThread = new Thread(new ThreadStart(PMThreadLoop));
            RunPMThread = true;
            PMThread.Start();
        }

        /// <summary>
        /// Only clears the run flag, without joining. The thread leaves after its current pass and
        /// closes the device itself.
        /// </summary>
        private void StopPMThread()
        {
            if (PMThread != null && RunPMThread)
            {
                RunPMThread = false;
            }
        }

        /// <summary>
        /// Each pass handles one state of PMThreadCurrentStatus for the selected sensor type, then
        /// sleeps UIResfreshTime ms. An exception in a pass is caught and the loop goes on to the
        /// next pass. UI updates go through the Cb helpers, which marshal to the UI thread.
        /// </summary>
        private void PMThreadLoop()
        {
            double pwr = 0;
            while (RunPMThread)
            {
                try
                {
                    switch (PMselect)
                    {
                        case MINICIRCUIT:
                            switch (PMThreadCurrentStatus)
                            {
                                case PMThreadStatus.Init:
                                    // The stop command is sent three times, 10 ms apart, when the
                                    // serial device is open. The plot, labels and trigger view are
                                    // cleared whatever the device state.
                                    if (myFtdiDevice != null && myFtdiDevice.IsOpen)
                                    {
                                        for (int n = 0; n < 3; n++)
                                        {
                                            SendWrCommand("SM0;");
                                            Thread.Sleep(10);
                                        }
                                    }
                                    InitPlotCb();
                                    DisplayMeasCb("");
                                    LblErrorVisibleCb(false);
                                    plotterPM.ViewTrigger = false;
                                    DisplayInfosampling("");
                                    PMThreadCurrentStatus = PMThreadStatus.OpenConnection;
                                    break;

                                case PMThreadStatus.OpenConnection:
                                    PowerMeter = new mcl_pm64.usb_pm();
                                    string sensorSN = "";
                                    // A return of 0 from Open_Sensor is treated as failure.
                                    // ConnectionError then loops straight back to OpenConnection,
                                    // so opening is retried on every pass while the error label
                                    // shows.
                                    short opened = PowerMeter.Open_Sensor(ref sensorSN);
                                    if (opened == 0)
                                    {
                                        PMThreadCurrentStatus = PMThreadStatus.ConnectionError;
                                        DisplaySensorModelCb("Mini-Circuits Sensor:");
                                    }
                                    else
                                    {
                                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                                        SensModel = PowerMeter.GetSensorModelName();
                                        DisplaySensorModelCb("Mini-Circuits Sensor: " + SensModel);
                                        LblErrorVisibleCb(false);
                                    }
                                    break;

                                case PMThreadStatus.SetPowerMeterParameter:
                                    // Frequency and units are written to the sensor once per
                                    // connection, before polling starts.
                                    CmdSetMeasFreq(PowerMeter, MeasuringFrequency.UiVal);
                                    CmdSetMeasUnits(PowerMeter, TracePwrUnitsVector);
                                    DisplayFreqCb(MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
                                    PMThreadCurrentStatus = PMThreadStatus.ReadPower;
                                    switch (TracePwrUnitsVector)
                                    {
                                        case TracePwrUnits.dBm:
                                            DisplayMeasUnitsCb("dBm");
                                            break;
                                        case TracePwrUnits.mWatt:
                                            DisplayMeasUnitsCb("mW");
                                            break;
                                        case TracePwrUnits.dB:
                                            DisplayMeasUnitsCb("dB");
                                            break;
                                        case TracePwrUnits.Watt:
                                            DisplayMeasUnitsCb("W");
                                            break;
                                    }
                                    break;

                                case PMThreadStatus.ReadPower:
                                    // A status of 0 drops to ConnectionError, which reopens the
                                    // sensor. Otherwise one reading is taken per pass and plotted.
                                    if (PowerMeter.GetStatus() == 0)
                                    {
                                        PMThreadCurrentStatus = PMThreadStatus.ConnectionError;
                                    }
                                    else
                                    {
                                        pwr = PowerMeter.ReadPower();
                                        Application.DoEvents();
                                        if (TracePwrUnitsVector == TracePwrUnits.dBm || TracePwrUnitsVector == TracePwrUnits.dB)
                                        {
                                            AddPowerdBm(pwr);
                                        }
                                        if (TracePwrUnitsVector == TracePwrUnits.mWatt || TracePwrUnitsVector == TracePwrUnits.Watt)
                                        {
                                            if (AutoSetWscale)
                                                VerifyAutoscale(pwr);
                                            AddPowerWatt(ref pwr);
                                        }
                                        plotterPM.AddData(pwr);
                                        SetMksInMainLoop();
                                        RefreshPlotCb();
                                    }
                                    break;

                                case PMThreadStatus.ConnectionError:
                                    PMThreadCurrentStatus = PMThreadStatus.OpenConnection;
                                    DisplayMeasCb("");
                                    LblErrorVisibleCb(true);
                                    break;

                                case PMThreadStatus.CloseSerialSM:
                                    CloseUPM();
                                    break;

                                default:
                                    LblErrorVisibleCb(false);
                                    break;
                            }
                            break;

                        case USB_POWERMETER:
                            // While the port is being changed, passes do nothing except in the
                            // close state.
                            if (changingCOM && PMThreadCurrentStatus != PMThreadStatus.CloseSerialSM)
                                break;

                            switch (PMThreadCurrentStatus)
                            {
                                case PMThreadStatus.Init:
                                    StopCOM();
                                    SearchSerial_UPM();
                                    // Finding no device leads to ConnectionError, which returns to
                                    // Init on the next pass, so the port search repeats until a
                                    // device appears.
                                    if (NumberDeviceUSBPM > 0)
                                    {
                                        PMThreadCurrentStatus = PMThreadStatus.OpenConnection;
                                        DisplayMeasCb("");
                                        LblErrorVisibleCb(false);
                                    }
                                    else
                                    {
                                        PMThreadCurrentStatus = PMThreadStatus.ConnectionError;
                                        DisplaySensorModelCb("Rensara Sensor:");
                                    }
                                    break;

                                case PMThreadStatus.OpenConnection:
                                    // The port check runs first; if it fails, OpenSerial is never
                                    // called. A return of 1 from OpenSerial counts as failure.
                                    if (!CheckSerialPortUPM() || OpenSerial(SerialPortName) == 1)
                                    {
                                        PMThreadCurrentStatus = PMThreadStatus.ConnectionError;
                                        DisplaySensorModelCb("Rensara Sensor:");
                                        break;
                                    }
                                    // The enable is marshalled through InvokeCb so timer1 is
                                    // started on the UI thread.
                                    InvokeCb(new MethodInvoker(delegate { timer1.Enabled = true; }));
                                    LblErrorVisibleCb(false);
                                    PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                                    DisplaySensorModelCb("Rensara Sensor:" + SerialPortName);
                                    // stop the data stream before querying the sensor; the wait
                                    // also ends when a close request or a failed write changes
                                    // the state
                                    StreamDatiActive = true;
                                    while (StreamDatiActive && PMThreadCurrentStatus == PMThreadStatus.SetPowerMeterParameter)
                                    {
                                        SendWrCommand("SM0;");
                                        Thread.Sleep(10);
                                    }
                                    // The query and setup commands are sent only after the stream
                                    // is stopped. Their replies arrive while the state is
                                    // SetPowerMeterParameter, so DecodeSerialData routes them to
                                    // DecodeUSB_PM_Cmd.
                                    foreach (string cmd in new string[] { "HI;", "VSM;", "SE11234;", "TE0;", "SE0;" })
                                    {
                                        SendWrCommand(cmd);
                                        Thread.Sleep(10);
                                    }
                                    break;

                                case PMThreadStatus.WaitStartRead:
                                    // Repeats on every pass, resending the stop command and
                                    // clearing the plot; this case never changes the state.
                                    SendWrCommand("SM0;");
                                    TriggerFind = false;
                                    plotterPM.InitData();
                                    break;

                                case PMThreadStatus.SetPowerMeterParameter:
                                    DisplayFreqCb(MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
                                    // The state becomes ReadPower before the mode switch, because
                                    // the stop-wait loops below run only while the state is still
                                    // ReadPower.
                                    PMThreadCurrentStatus = PMThreadStatus.ReadPower;
                                    switch (TracePwrUnitsVector)
                                    {
                                        case TracePwrUnits.dBm:
                                            DisplayMeasUnitsCb("dBm");
                                            break;
                                        case TracePwrUnits.mWatt:
                                            DisplayMeasUnitsCb("mW");
                                            break;
                                        case TracePwrUnits.dB:
                                            DisplayMeasUnitsCb("dB");
                                            break;
                                        case TracePwrUnits.Watt:
                                            DisplayMeasUnitsCb("W");
                                            break;
                                    }

                                    switch (ModeWork)
                                    {
                                        // Mode 3 polls: the stream stays off, and ReadPower sends
                                        // "RP;" on each pass. The stream-off waits end too when a
                                        // close request or a failed write changes the state.
                                        case MODE_READ_PM:
                                            StreamDatiActive = true;
                                            while (StreamDatiActive && PMThreadCurrentStatus == PMThreadStatus.ReadPower)
                                            {
                                                SendWrCommand("SM0;");
                                                Thread.Sleep(10);
                                            }
                                            SendWrCommand("SA000;");
                                            Thread.Sleep(10);
                                            SetSubCommandPM();
                                            Thread.Sleep(10);
                                            SendWrCommand("SA100;");
                                            Thread.Sleep(10);
                                            PMThreadCurrentStatus = PMThreadStatus.ReadPower;
                                            break;

                                        case MODE_CONTINUE:
                                        case MODE_SINGLE:
                                        case MODE_NORMAL:
                                            // Unlike the polling case, StreamDatiActive is not set
                                            // first here, so the stop command is sent only while
                                            // the flag is still true.
                                            DisplayInfosampling(Period_Continue.ToString());
                                            while (StreamDatiActive && PMThreadCurrentStatus == PMThreadStatus.ReadPower)
                                            {
                                                SendWrCommand("SM0;");
                                                Thread.Sleep(10);
                                            }
                                            SendWrCommand("SA000;");
                                            Thread.Sleep(10);
                                            SetSubCommandPM();
                                            Thread.Sleep(10);
                                            SendWrCommand("SM2;");
                                            Thread.Sleep(10);
                                            PMThreadCurrentStatus = PMThreadStatus.ReadPower;
                                            break;
                                    }
                                    break;

                                // Stream modes need nothing in this state because samples arrive
                                // unrequested; polling mode sends one request per pass.
                                case PMThreadStatus.ReadPower:
                                    if (ModeWork == MODE_READ_PM)
                                    {
                                        SendWrCommand("RP;");
                                    }
                                    break;

                                case PMThreadStatus.AnalyzeTrig:
                                    SetMksInMainLoop();
                                    RefreshPlotCb();
                                    break;

                                case PMThreadStatus.SerialError:
                                    DisplayMeasCb("");
                                    LblErrorVisibleCb(true);
                                    break;

                                // Going back to Init makes the next pass search for ports again
                                // instead of reusing SerialPortName.
                                case PMThreadStatus.ConnectionError:
                                    PMThreadCurrentStatus = PMThreadStatus.Init;
                                    DisplayMeasCb("");
                                    LblErrorVisibleCb(true);
                                    break;

                                case PMThreadStatus.CloseSerialSM:
                                    StreamDatiActive = true;
                                    // The stop command is retried at most 100 times, 10 ms apart,
                                    // so the wait lasts about one second when no reply clears
                                    // StreamDatiActive. After that the device is released through
                                    // CloseUPM whether or not the stream stopped.
                                    int retries = 100;
                                    while (StreamDatiActive)
                                    {
                                        SendWrCommand("SM0;");
                                        Thread.Sleep(10);
                                        retries--;
                                        if (retries <= 0)
                                            break;
                                    }
                                    SendWrCommand("SA000;");
                                    Thread.Sleep(10);
                                    CloseUPM();
                                    Thread.Sleep(100);
                                    break;
                            }
                            break;
                    }

                    Thread.Sleep(UIResfreshTime);
                    Application.DoEvents();
                }
                catch (Exception)
                {
                }
            }

            // Reached once RunPMThread is false. The device is released on this thread according
            // to the type selected at that moment, and both device references are cleared.
            if (PMselect == MINICIRCUIT)
            {
                PowerMeter.CloseConnection();
            }
            else if (PMselect == USB_POWERMETER)
            {
                StopCOM();
            }
            PowerMeter = null;
            myFtdiDevice = null;
        }

        /// <summary>
        /// When called from the PM thread, this re-enters itself on the UI thread through the
        /// blocking Invoke. Errors from Invoke, such as while the form is closing, are ignored.
        /// </summary>
        private void RefreshPlotCb()
        {
            if (plotterPM.InvokeRequired)
            {
                PlotDel d = new PlotDel(RefreshPlotCb);
                try
                {
                    this.Invoke(d, new object[0]);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                plotterPM.Refresh();
            }
        }

        /// <summary>
        /// Same marshalling pattern as RefreshPlotCb, applied to lblTxt.
        /// </summary>
        private void lblTxtCb(string txt)
        {
            if (lblTxt.InvokeRequired)
            {
                SetTxtDel d = new SetTxtDel(lblTxtCb);
                try
                {
                    this.Invoke(d, new object[] { txt });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                lblTxt.Text = txt;
            }
        }

        #endregion



        #region SETTING FILES

        /// <summary>
        /// defaults for "Alt" clicks on the associated UI Controls
        /// </summary>
        private DoubleParameter OffsetPWR = new DoubleParameter(Offset_dBm_Default, Offset_dBm_Default, 1, 100.0, -100.0, 1, 1);
        /// <summary>
        /// Subtracted from each decoded stream sample only while RelativeEnabled is set. OffsetPWR,
        /// above, is added to every sample.
        /// </summary>
        private DoubleParameter Relative = new DoubleParameter(0, 0, 1, 100.0, -100.0, 1, 1);
        /// <summary>
        /// Name of the port the serial sensor is opened on; it is used by OpenSerial and shown in
        /// the sensor label.
        /// </summary>
        private String SerialPortName = "";
        /// <summary>
        /// Starts true. It is cleared or set by 3-character replies from either decoder, and the
        /// stop-wait loops in PMThreadLoop set it to true and poll it.
        /// </summary>
        private bool StreamDatiActive = true;

        /// <summary>
        /// defaults for "Alt" clicks on the associated UI Controls
        /// </summary>
        private DoubleParameter MeasuringFrequency = new DoubleParameter(MeasuringFrequencyDefault, MeasuringFrequencyDefault, 1, MaxFreq, MinFreq, 100, 0.000001);

        // -------Preset values
        /// <summary>
        /// presets
        /// </summary>
        // -------Preset values
        private DoubleParameter[] PointPerDiv =
        {
            new DoubleParameter(PointPerDiv_dBm_Default,PointPerDiv_dBm_Default,1, Scale_dBm_Max, Scale_dBm_Min,10,0.1),
            new DoubleParameter(PointPerDiv_mW_Default,PointPerDiv_mW_Default,1, Scale_mW_Max, Scale_mW_Min,100,0.0001),
            new DoubleParameter(PointPerDiv_W_Default,PointPerDiv_W_Default,1, Scale_W_Max, Scale_W_Min,50,0.1)
        };

        // -------Preset values
        /// <summary>
        /// presets
        /// </summary>

        private DoubleParameter[] RefLevel =
        {
            new DoubleParameter(RefLevel_dBm_Default,RefLevel_dBm_Default,1, RefLevel_dBm_Max, RefLevel_dBm_Min,10,0.1),
            new DoubleParameter(RefLevel_mW_Default,RefLevel_mW_Default,1, RefLevel_mW_Max, RefLevel_mW_Min,10,0.1),
            new DoubleParameter(RefLevel_W_Default,RefLevel_W_Default,1, RefLevel_W_Max, RefLevel_W_Min,10,0.1)
        };

        // -------Preset values
        /// <summary>
        /// presets
        /// </summary>
        private DoubleParameter[] RefPosition =
        {
            new DoubleParameter(RefPosition_dBm_Default,RefPosition_dBm_Default,1, RefPositionMax, RefPositionMin,1,1),
            new DoubleParameter(RefPosition_mW_Default,RefPosition_mW_Default,1, RefPositionMax, RefPositionMin,1,1),
            new DoubleParameter(RefPosition_W_Default,RefPosition_W_Default,1, RefPositionMax, RefPositionMin,1,1)
        };

        // -------Preset values
        private int PlotPointN = NPOINT;
        /// <summary>
        /// Sampling frequency in Hz and samples per plotted point.
        /// </summary>
        private int Freq_Sampling_Continue = 100000;
        private int NSample_Continue = 200;
        /// <summary>
        /// defaults for "Alt" clicks on the associated UI Controls
        /// </summary>
        private DoubleParameter TrigLevel = new DoubleParameter(Trig_dBm_Default, Trig_dBm_Default, 1, 100.0, -100.0, 1, 1);
        /// <summary>
        /// Its UiVal is subtracted from NbufferGr when the post-trigger countdown is computed, so
        /// larger values end the capture sooner after the trigger.
        /// </summary>
        private IntParameter Trig_PreTrigIndex = new IntParameter(5, 5, 1, 10, 0, 1, 1);
        /// <summary>
        /// Milliseconds the PM thread sleeps at the end of every pass.
        /// </summary>
        private int UIResfreshTime = 1;

        /// <summary>
        /// trigger attributes
        /// </summary>
        private bool WhaitNewTrig = true;

        /// <summary>
        /// Buffers for trigger modes
        /// </summary>
        private double[][] TrigMEMbuffer = new double[2][];
        /// <summary>
        /// Each array holds the points plotted for the last capture taken from the matching
        /// TrigMEMbuffer.
        /// </summary>
        private double[][] TrigPlotBuffer = new double[2][];
        /// <summary>
        /// Next write index into each TrigMEMbuffer. It wraps to 0 at Length - 1 and is reset to 0
        /// when normal mode switches buffers.
        /// </summary>
        private int[] TrigPnt_buffer = new int[2];
        private int[] TrigPnt_event = new int[2];


        // -------Path Directory

        private String DefaultPrintScreenDir = "";
        private String DefaultTraceDir = "";
        private String DefaultReportDir = "";
        private String PrintScreenDir = "";

        // -------Start First Run
        private bool TrigStart = true;

        #region Marker Menu
        /// <summary>
        /// Fixed length MARKER_PER_TRACE; Load shares this same array with plotterPM.
        /// </summary>
        public Marker[] markers = new Marker[MARKER_PER_TRACE];
        #endregion
        private String DefaultPresetDir = "";

        #region Save / Recall / Preset

        private bool PerfCounterOk = true;

        #endregion
        #endregion
    }
}
