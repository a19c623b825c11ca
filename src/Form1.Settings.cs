/*
 * Handles parameter entry and the soft-key menus for frequency, offset, scale, markers, setup,
 * presets and saving, along with language, culture and the XML settings file. Typed values go
 * through ReadParamEdit and SetParamFromEdit, which refuse anything out of range, while arrow keys
 * go through StepParam, which clamps instead. Scale parameters are kept in rows chosen by
 * GetTraceMeasId, so each unit has its own reference level, position and per-division value.
 * SwSettingsCheck clamps what SwSettingsLoad read, SwSettingsAdjust pushes the values to the
 * display, and SwSettingsSave writes the same keys back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace USBpm
{
    public partial class Form1
    {
        #region Typed values and limits

        /// <summary>
        /// Reads the number typed in txtParamEdit. Text with no number leaves value as it was and
        /// returns false.
        /// </summary>
        private bool ReadParamEdit(out double value)
        {
            string str;
            // value is set to 0 at the start, so it is 0 on every false return and callers must
            // test the result before using it.
            value = 0;
            // The conversion runs only when ExtractNumFromString accepts the text.
            if (!ExtractNumFromString(txtParamEdit.Text, out str))
            {
                return false;
            }
            try
            {
                value = Convert.ToDouble(str);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the parameter from txtParamEdit; a value outside MinVal..MaxVal is refused.
        /// </summary>
        private bool SetParamFromEdit(DoubleParameter param)
        {
            double value;
            // Both bounds are inclusive. Example: with MinVal 0 and MaxVal 100, typing 150 returns
            // false and leaves UiVal unchanged, while typing 100 is accepted.
            if (!ReadParamEdit(out value) || value < param.MinVal || value > param.MaxVal)
            {
                return false;
            }
            param.UiVal = value;
            return true;
        }

        /// <summary>
        /// Steps the parameter by IncrStep and holds it inside MinVal..MaxVal.
        /// </summary>
        private static void StepParam(DoubleParameter param, IncrDirection IncrDir, double IncrCount)
        {
            // Example: with IncrStep 0.5, IncrCount 1 and MinVal 0, a Down step from 0.2 gives
            // -0.3, which ClampParam raises to 0.
            double step = param.IncrStep * IncrCount;
            param.UiVal += (IncrDir == IncrDirection.Up) ? step : -step;
            ClampParam(param);
        }

        private static void ClampParam(DoubleParameter param)
        {
            // Math.Min caps the value at MaxVal, then Math.Max lifts it to at least MinVal.
            param.UiVal = Math.Max(param.MinVal, Math.Min(param.MaxVal, param.UiVal));
        }

        #endregion

        #region Frequency

        /// <summary>
        /// The USB power meter family stops at MaxFreqUSBPM, the Mini-Circuits one at MaxFreq.
        /// </summary>
        private void SetFreqLimits()
        {
            MeasuringFrequency.MinVal = MinFreq;
            // The limits are set again before each edit or step, so a value is always checked
            // against the ceiling of the sensor family selected at that moment.
            MeasuringFrequency.MaxVal = (PMselect == USB_POWERMETER) ? MaxFreqUSBPM : MaxFreq;
        }

        private void ApplyMeasFreq()
        {
            // GO_command is set before the status, so the request already carries the sub-command;
            // Freq makes SetSubCommandPM send only the FR command.
            GO_command = SubCommand.Freq;
            PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
            DisplayFreqCb(MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
            LoadMenuFreq(1);
        }

        private int SetMeasFreq(double coeff)
        {
            SetFreqLimits();
            // A refused entry leaves both the frequency and the meter untouched; coeff isn't used,
            // and 0 is returned either way.
            if (SetParamFromEdit(MeasuringFrequency))
            {
                ApplyMeasFreq();
            }
            return 0;
        }

        private int SetMeasFreqIncr(IncrDirection IncrDir, double IncrCount)
        {
            SetFreqLimits();
            // Unlike typed entry, a step past a limit is clamped and the clamped value is still
            // sent.
            StepParam(MeasuringFrequency, IncrDir, IncrCount);
            ApplyMeasFreq();
            return 0;
        }

        private int FreqParamUp(double coeff)
        {
            return SetMeasFreqIncr(IncrDirection.Up, 1);
        }

        private int FreqParamDown(double coeff)
        {
            return SetMeasFreqIncr(IncrDirection.Down, 1);
        }

        #endregion

        #region Offset and relative

        private int SetLevelOffset(double coeff)
        {
            if (SetParamFromEdit(OffsetPWR))
            {
                // Only an accepted value redraws the trace menu, on key 3, the offset key.
                LoadMenuTrace(3);
            }
            return 0;
        }

        private int SetOffsetIncr(IncrDirection IncrDir, double IncrCount)
        {
            StepParam(OffsetPWR, IncrDir, IncrCount);
            LoadMenuTrace(3);
            return 0;
        }

        private int SetLevelREF(double coeff)
        {
            if (SetParamFromEdit(Relative))
            {
                // Same as the offset, on key 4, the relative key.
                LoadMenuTrace(4);
            }
            return 0;
        }

        private int SetORelativeIncr(IncrDirection IncrDir, double IncrCount)
        {
            StepParam(Relative, IncrDir, IncrCount);
            LoadMenuTrace(4);
            return 0;
        }

        /// <summary>
        /// Keys 3 (offset) and 4 (relative) share the arrow handlers.
        /// </summary>
        private int OffsetParamUp(double coeff)
        {
            // Any selected key other than 4, not just key 3, steps the offset.
            return (SelectedButton == 4) ? SetORelativeIncr(IncrDirection.Up, 1) : SetOffsetIncr(IncrDirection.Up, 1);
        }

        private int OffsetParamDown(double coeff)
        {
            return (SelectedButton == 4) ? SetORelativeIncr(IncrDirection.Down, 1) : SetOffsetIncr(IncrDirection.Down, 1);
        }

        #endregion

        #region Scale

        /// <summary>
        /// Defaults are indexed like the rows from GetTraceMeasId, so index 0 is dBm and dB, 1 is
        /// mW and 2 is W.
        /// </summary>
        private static readonly double[] RefLevelDefaults = { RefLevel_dBm_Default, RefLevel_mW_Default, RefLevel_W_Default };
        private static readonly double[] RefPositionDefaults = { RefPosition_dBm_Default, RefPosition_mW_Default, RefPosition_W_Default };
        private static readonly double[] PointPerDivDefaults = { PointPerDiv_dBm_Default, PointPerDiv_mW_Default, PointPerDiv_W_Default };

        /// <summary>
        /// Redraws the plot at the new scale and shows the scale menu again on the same key.
        /// </summary>
        private void ApplyScale()
        {
            InitPlot();
            LoadMenuScale(SelectedButton);
        }

        private int SetRefLevel(double coeff)
        {
            // Only the row for the current unit is edited, so the dBm reference level is kept
            // apart from the mW and W ones.
            if (SetParamFromEdit(RefLevel[GetTraceMeasId(TracePwrUnitsVector)]))
            {
                ApplyScale();
            }
            return 0;
        }

        private int SetRefLevelIncr(IncrDirection IncrDir, double IncrCount)
        {
            StepParam(RefLevel[GetTraceMeasId(TracePwrUnitsVector)], IncrDir, IncrCount);
            ApplyScale();
            return 0;
        }

        private int SetRefPosition(double coeff)
        {
            if (SetParamFromEdit(RefPosition[GetTraceMeasId(TracePwrUnitsVector)]))
            {
                ApplyScale();
            }
            return 0;
        }

        private int SetRefPosIncr(IncrDirection IncrDir, double IncrCount)
        {
            StepParam(RefPosition[GetTraceMeasId(TracePwrUnitsVector)], IncrDir, IncrCount);
            ApplyScale();
            return 0;
        }

        private int SetPointPerDiv(double coeff)
        {
            if (SetParamFromEdit(PointPerDiv[GetTraceMeasId(TracePwrUnitsVector)]))
            {
                ApplyScale();
            }
            return 0;
        }

        private int SetPointPerDivIncr(IncrDirection IncrDir, double IncrCount)
        {
            StepParam(PointPerDiv[GetTraceMeasId(TracePwrUnitsVector)], IncrDir, IncrCount);
            ApplyScale();
            return 0;
        }

        private int ScaleParamUp(double coeff)
        {
            return ScaleParamStep(IncrDirection.Up);
        }

        private int ScaleParamDown(double coeff)
        {
            return ScaleParamStep(IncrDirection.Down);
        }

        private int ScaleParamStep(IncrDirection IncrDir)
        {
            // Keys other than 1 to 3 leave the scale unchanged.
            switch (SelectedButton)
            {
                case 1: SetRefLevelIncr(IncrDir, 1);
                    break;
                case 2: SetRefPosIncr(IncrDir, 1);
                    break;
                case 3: SetPointPerDivIncr(IncrDir, 1);
                    break;
            }
            return 0;
        }

        private void SetRefLevelDefaultValue()
        {
            int m = GetTraceMeasId(TracePwrUnitsVector);
            RefLevel[m].UiVal = RefLevelDefaults[m];
        }

        private void SetRefPositionDefaultValue()
        {
            int m = GetTraceMeasId(TracePwrUnitsVector);
            RefPosition[m].UiVal = RefPositionDefaults[m];
        }

        private void SetPointPerDivDefaultValue()
        {
            int m = GetTraceMeasId(TracePwrUnitsVector);
            PointPerDiv[m].UiVal = PointPerDivDefaults[m];
        }

        private void SetScaleDefaultParameter()
        {
            // The loop bound is RefLevel.Length, so RefPosition, PointPerDiv and the three default
            // arrays need at least that many rows.
            for (int m = 0; m < RefLevel.Length; m++)
            {
                RefLevel[m].UiVal = RefLevelDefaults[m];
                RefPosition[m].UiVal = RefPositionDefaults[m];
                PointPerDiv[m].UiVal = PointPerDivDefaults[m];
            }
        }

        private string FormatRefLevel()
        {
            // "##0.#" drops a trailing zero and keeps at most one decimal. Example: -5.0 shows as
            // -5 and 2.5 as 2.5, followed by the unit text.
            return RefLevel[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.#") + FormatRefLevel2();
        }

        private string FormatRefLevel2()
        {
            return GetTraceFormatUnit(TracePwrUnitsVector);
        }

        private string FormatRefPos()
        {
            // Example: a position of 4 shows as 4.0div.
            return RefPosition[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.0") + "div";
        }

        private string FormatScaleString()
        {
            // "##0.###" keeps up to three decimals. Example: 0.005 shows as 0.005 and 10 as 10,
            // followed by the unit and /div.
            return PointPerDiv[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.###") + FormatScaleString2();
        }

        private string FormatScaleString2()
        {
            return GetTraceFormatUnit(TracePwrUnitsVector) + "/div";
        }

        #endregion

        #region Markers

        void LoadMenuNormalMarker_1()
        {
            labelMM.Text = resourceManager.GetString("MENU_MK");
            // The first twelve arguments are six caption and value pairs. When no marker is
            // selected, Fnull takes the place of SetMkFreq; the cast gives both branches of ?: the
            // same delegate type.
            CurrentMenu = new Menu(GetMKName(1), GetMarkerState(MARKER_01_INDEX), GetMKName(2), GetMarkerState(MARKER_02_INDEX),
                                   GetMKName(3), GetMarkerState(MARKER_03_INDEX), GetMKName(4), GetMarkerState(MARKER_04_INDEX),
                                   resourceManager.GetString("MkSingle"), (SelectedMarker > 0) ? GetMKName(SelectedMarker) : "",
                                   resourceManager.GetString("MenuMarker"), "1/2",
                                   MenuMarkerNormal_Button_1, MenuMarkerNormal_Button_1, MenuMarkerNormal_Button_1,
                                   MenuMarkerNormal_Button_1, MenuMarkerNormal_Button_1, MenuMarkerNormal_Button_1,
                                   SetMkFreqIncr, Fnull, (SelectedMarker > 0) ? SetMkFreq : (MenuValueFunction)Fnull, Fnull, Fnull, MkFreqUp, MkFreqDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.MARKER_NORMAL_1;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            // This page has keys for markers 1 to 4 only, so no other marker gets an underline.
            if (SelectedMarker >= 1 && SelectedMarker <= 4)
            {
                SetButtonUnderline(SelectedMarker);
            }
            lblParamName.Focus();
        }

        private void AssignTraceMkXlabel(string unit)
        {
            foreach (Marker mk in markers)
            {
                mk.AbscissaUnit = unit;
            }
        }

        private void AssignTraceMkYlabel(string unit, Marker.FormatTypeEnum format)
        {
            foreach (Marker mk in markers)
            {
                mk.OrdinateUnit = unit;
                mk.FormatType = format;
            }
        }

        /// <summary>
        /// After loading: marker indices are held inside the plot, a selected marker must be
        /// enabled, and when markers are on one of them is the selected one.
        /// </summary>
        private void ChkActiveMkFreq()
        {
            foreach (Marker mk in markers)
            {
                // Example: with PlotPointN 500, a saved index of 800 becomes 499 and a negative
                // one becomes 0.
                mk.FreqVectorIdx.UiVal = Math.Max(0, Math.Min(PlotPointN - 1, mk.FreqVectorIdx.UiVal));
                // A marker that is selected but disabled loses its selection.
                mk.Selected = mk.Selected && mk.Enabled;
            }
            // SelectedMarker counts from 1, with 0 meaning none, while markers[] counts from 0,
            // hence sel + 1 below.
            SelectedMarker = 0;
            if (AtLeastOneMarkerEnabled())
            {
                int sel = GetSelectedMarker();
                // The marker GetSelectedMarker names is used only if it is still selected;
                // otherwise the first enabled marker is selected in its place.
                if (!markers[sel].Selected)
                {
                    sel = FirstEnabledMarker();
                    markers[sel].Selected = true;
                }
                SelectedMarker = sel + 1;
            }
        }

        #endregion

        #region Setup

        void LoadMenuSetup(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("SETUP");
            CurrentMenu = new Menu(resourceManager.GetString("Sensor"), (PMselect == USB_POWERMETER) ? "USB PM" : "Mini-Circuits",
                                   resourceManager.GetString("ViewMin"), LoadLabelOnOff(ViewMin),
                                   resourceManager.GetString("ViewAVG"), LoadLabelOnOff(ViewAVG),
                                   resourceManager.GetString("ViewMax"), LoadLabelOnOff(ViewMax),
                                   resourceManager.GetString("MenuSetup"), "1/2", "", "",
                                   MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton, MenuSetupButton,
                                   Fnull, Fnull, Fnull, Fnull, Fnull, SetupParamUp, SetupParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
            // Passing 5 goes straight on to the second setup page.
            if (SelectedParameter == 5)
            {
                MenuSetupButton(5);
            }
        }

        string LoadLabelOnOff(bool on)
        {
            return resourceManager.GetString(on ? "ON" : "OFF");
        }

        int MenuSetupButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    // After the toggle the frequency is clamped to the new family's limit.
                    // Example: a frequency above MaxFreqUSBPM drops to MaxFreqUSBPM when switching
                    // to the USB meter, and PMThreadCurrentStatus is then set to Init.
                    PMselect = (PMselect == MINICIRCUIT) ? USB_POWERMETER : MINICIRCUIT;
                    SetFreqLimits();
                    ClampParam(MeasuringFrequency);
                    DisplayFreqCb(MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
                    PMThreadCurrentStatus = PMThreadStatus.Init;
                    break;
                case 2: ViewMin = !ViewMin;
                    break;
                case 3: ViewAVG = !ViewAVG;
                    break;
                case 4: ViewMax = !ViewMax;
                    break;
                case 5:
                    // Page 2 returns early, skipping the page 1 redraw below.
                    LoadMenuSetup2();
                    return 0;
            }
            // Page 1 is rebuilt so its ON/OFF texts update, and the pressed key is underlined
            // again because LoadMenuSetup clears all underlines.
            UpdateMinAvgMaxVisible();
            LoadMenuSetup(0);
            SetButtonUnderline(SelectedParameter);
            return 0;
        }

        void LoadMenuSetup2()
        {
            labelMM.Text = resourceManager.GetString("SETUP");
            CurrentMenu = new Menu(resourceManager.GetString("UIRefresh"), UIResfreshTime.ToString() + "ms", "", "", "", "", "", "",
                                   resourceManager.GetString("MenuSetup"), "2/2", "", "",
                                   MenuSetup2Button, MenuSetup2Button, MenuSetup2Button, MenuSetup2Button, MenuSetup2Button, MenuSetup2Button,
                                   Fnull, Fnull, SetUITime, Fnull, Fnull, Setup2ParamUp, Setup2ParamDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SETUP2;
            LoadMenu(CurrentMenu);
            // Page 2 opens with key 1, the UI refresh time, already chosen and ready for typing.
            MenuSetup2Button(1);
        }

        int MenuSetup2Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1:
                    lblParamName.Text = resourceManager.GetString("UIRefresh");
                    txtParamEdit.Text = UIResfreshTime.ToString();
                    SetButtonUnderline(SelectedParameter);
                    ActiveControl = txtParamEdit;
                    // SelectAll lets the next typed digits replace the old value.
                    txtParamEdit.SelectAll();
                    break;
                case 5: LoadMenuSetup(0);
                    break;
            }
            return 0;
        }

        #endregion

        #region Preset and Save

        void LoadMenuPreset(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("MENU_PRESET");
            // There are three presets per page. Example: page 2 lists indices 6, 7 and 8.
            int first = PagePreset * 3;
            CurrentMenu = new Menu(GetPresetName(first), "", GetPresetName(first + 1), "", GetPresetName(first + 2), "", "", "",
                                   resourceManager.GetString("NextPage"), string.Format("{0}/{1}", PagePreset + 1, TotPagePreset),
                                   resourceManager.GetString("MenuBack"), "",
                                   MenuPresetButton, MenuPresetButton, MenuPresetButton, MenuPresetButton, MenuPresetButton, MenuPresetButton,
                                   Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.PRESET2;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            if (SelectedParameter > 0)
            {
                SetButtonUnderline(SelectedParameter);
            }
        }

        string GetPresetName(int idx)
        {
            // Slots past NPreset on the last page show empty, and MenuPresetButton ignores them.
            return (idx < NPreset) ? PresetNAME[idx] : "";
        }

        int MenuPresetButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            // Example: key 2 on page 1 gives index 4.
            int idx = PagePreset * 3 + SelectedParameter - 1;
            switch (SelectedParameter)
            {
                case 1:
                case 2:
                case 3:
                    if (idx < NPreset)
                    {
                        // A preset sets the sampling; the PM thread sends it and the time axis
                        // follows the new period.
                        Freq_Sampling_Continue = PresetFREQ[idx];
                        NSample_Continue = PresetCAMPIONI[idx];
                        GO_command = SubCommand.Sampling;
                        CalculatePeriodSampling();
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                        plotterPM.Refresh();
                        LoadMenuPreset(SelectedParameter);
                        lblParamName.Text = resourceManager.GetString("Preset");
                        txtParamEdit.Text = PresetNAME[idx];
                    }
                    break;
                case 5:
                    // Paging wraps back to page 0 after the last page; Math.Max keeps the divisor
                    // at least 1, so a TotPagePreset of 0 causes no division by zero.
                    PagePreset = (PagePreset + 1) % Math.Max(1, TotPagePreset);
                    LoadMenuPreset(0);
                    break;
                case 6: LoadMenuUtility(0);
                    break;
            }
            return 0;
        }

        void LoadMenuSave(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("MENU_SAVE");
            CurrentMenu = new Menu(resourceManager.GetString("SaveTrace"), "", resourceManager.GetString("Report"), "", "", "", "", "", "", "",
                                   resourceManager.GetString("MenuBack"), "",
                                   MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton, MenuSaveButton,
                                   Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.SAVE;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
        }

        int MenuSaveButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1: SaveTrace();
                    break;
                case 2: SaveReport();
                    break;
                case 6: LoadMenuUtility(0);
                    break;
            }
            return 0;
        }

        #endregion

        #region Keyboard and trace entry

        /// <summary>
        /// Characters typed while the edit box lacks focus are put into it.
        /// </summary>
        private void HandlesKeyboardKeystrokes(char ch)
        {
            // Control characters such as Enter or Backspace keep their normal handling. A
            // printable one moves focus to the edit box and replaces its selection, or is inserted
            // at the caret.
            if (!txtParamEdit.Focused && !char.IsControl(ch))
            {
                ActiveControl = txtParamEdit;
                txtParamEdit.SelectedText = ch.ToString();
            }
        }

        private void UpdateTraceButtonText()
        {
            traceToolStripMenuItem.Text = string.Format("F2 Trace [{0}]", GetFormat());
        }

        private void langItemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem[] items = { eNGToolStripMenuItem, iTAToolStripMenuItem, fRAToolStripMenuItem,
                                          gERToolStripMenuItem, eSPToolStripMenuItem, cHIToolStripMenuItem };
            // The clicked item's position gives a language number from 1 to 6; a sender not in the
            // array gives 0.
            MenuLangButton(Array.IndexOf(items, sender) + 1);
        }

        #endregion

        #region Language and culture

        private void LoadLanguage()
        {
            // A missing language name, or one with no embedded resource named
            // USBpm.Lang.<language>.resources, falls back to langDef.
            if (language == null || typeof(Form1).Assembly.GetManifestResourceInfo("USBpm.Lang." + language + ".resources") == null)
            {
                language = langDef;
            }
            resourceManager = new ResourceManager("USBpm.Lang." + language, typeof(Form1).Assembly);
        }

        private void SetEnUsCulture()
        {
            // Without this flag, a second call would store en-US as the saved culture, and
            // ResetEnUsCulture would then restore en-US instead of the user's culture.
            if (!IsEnUsCulture)
            {
                curr_Culture = Thread.CurrentThread.CurrentCulture;
                curr_UICulture = Thread.CurrentThread.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                IsEnUsCulture = true;
            }
        }

        private void ResetEnUsCulture()
        {
            if (IsEnUsCulture)
            {
                Thread.CurrentThread.CurrentCulture = curr_Culture;
                Thread.CurrentThread.CurrentUICulture = curr_UICulture;
                IsEnUsCulture = false;
            }
        }

        #endregion

        #region Settings

        private void CheckSettingsDirectory()
        {
            // All folders live under Company\USBpm in the local application data folder, with
            // Trace, Report, PrintScreen and Preset below it.
            SettingsDirName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Company, "USBpm");
            DefaultTraceDir = Path.Combine(SettingsDirName, "Trace");
            DefaultReportDir = Path.Combine(SettingsDirName, "Report");
            DefaultPrintScreenDir = Path.Combine(SettingsDirName, "PrintScreen");
            DefaultPresetDir = Path.Combine(SettingsDirName, "Preset");
            PrintScreenDir = DefaultPrintScreenDir;
            foreach (string dir in new string[] { SettingsDirName, DefaultTraceDir, DefaultReportDir, DefaultPrintScreenDir, DefaultPresetDir })
            {
                // CreateDirectory does nothing for a folder that already exists, so this can run
                // on every start.
                Directory.CreateDirectory(dir);
            }
        }

        private static double GetDouble(Xmlconfig cfg, string key)
        {
            // The invariant culture matches SetDouble, so the file reads back the same whatever
            // the thread culture; text that doesn't parse throws FormatException.
            return double.Parse(cfg.Settings[key].Value, CultureInfo.InvariantCulture);
        }

        private static void SetDouble(Xmlconfig cfg, string key, double value)
        {
            // The "R" format writes text that parses back to exactly the same double.
            cfg.Settings[key].Value = value.ToString("R", CultureInfo.InvariantCulture);
        }

        private static bool GetBool(Xmlconfig cfg, string key)
        {
            // Any nonzero intValue reads as true.
            return cfg.Settings[key].intValue != 0;
        }

        private static void SetBool(Xmlconfig cfg, string key, bool value)
        {
            cfg.Settings[key].intValue = value ? 1 : 0;
        }

        /// <summary>
        /// Loads Settings.xml from SettingsDirName. A missing or broken file, or a missing key,
        /// leaves the defaults from that point on.
        /// </summary>
        private void SwSettingsLoad(string file, bool create)
        {
            try
            {
                Xmlconfig cfg = new Xmlconfig(Path.Combine(SettingsDirName, file), create);
                // All keys are read in order inside one try. Example: a bad Frequency keeps
                // Language through RelativeEnabled as read, while Offset and every field after it
                // keep their earlier values.
                language = cfg.Settings["Language"].Value;
                PMselect = cfg.Settings["PMselect"].intValue;
                SerialPortName = cfg.Settings["SerialNumber"].Value;
                ModeWork = cfg.Settings["ModeWork"].intValue;
                TracePwrUnitsVector = GetTraceFormat(cfg.Settings["Units"].intValue);
                AutoSetWscale = GetBool(cfg, "AutoWmW");
                RelativeEnabled = GetBool(cfg, "RelativeEnabled");
                MeasuringFrequency.UiVal = GetDouble(cfg, "Frequency");
                OffsetPWR.UiVal = GetDouble(cfg, "Offset");
                Relative.UiVal = GetDouble(cfg, "Relative");
                for (int m = 0; m < RefLevel.Length; m++)
                {
                    RefLevel[m].UiVal = GetDouble(cfg, "RefLevel" + m);
                    RefPosition[m].UiVal = GetDouble(cfg, "RefPosition" + m);
                    PointPerDiv[m].UiVal = GetDouble(cfg, "PointPerDiv" + m);
                }
                ViewMin = GetBool(cfg, "ViewMin");
                ViewAVG = GetBool(cfg, "ViewAVG");
                ViewMax = GetBool(cfg, "ViewMax");
                TrigLevel.UiVal = GetDouble(cfg, "TrigLevel");
                // Any stored number other than Down's reads as Up.
                TrigDir = (cfg.Settings["TrigDir"].intValue == (int)IncrDirection.Down) ? IncrDirection.Down : IncrDirection.Up;
                Trig_PreTrigIndex.UiVal = cfg.Settings["PreTrig"].intValue;
                Freq_Sampling_Continue = cfg.Settings["FreqSampling"].intValue;
                NSample_Continue = cfg.Settings["NSample"].intValue;
                UIResfreshTime = cfg.Settings["UIRefresh"].intValue;
                // The cast accepts any integer; SwSettingsCheck replaces one that names no
                // MarkerLayouts member.
                plotterPM.MarkerLayout = (EVRIVEX_PwrPlotterControl.MarkerLayouts)cfg.Settings["MarkerLayout"].intValue;
                for (int i = 0; i < markers.Length; i++)
                {
                    string mk = "Mk" + i;
                    markers[i].Enabled = GetBool(cfg, mk + "Enabled");
                    markers[i].Selected = GetBool(cfg, mk + "Selected");
                    // The index isn't range-checked here; ChkActiveMkFreq clamps it to the plot's
                    // points.
                    markers[i].FreqVectorIdx.UiVal = cfg.Settings[mk + "Idx"].intValue;
                    markers[i].DeltaEnable = GetBool(cfg, mk + "Delta");
                    markers[i].MaxMinEnable = cfg.Settings[mk + "MaxMin"].intValue;
                    markers[i].TrackEnable = GetBool(cfg, mk + "Track");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The lock covers only the file write, not the copying of fields into cfg.
        /// </summary>
        private readonly object settingsSaveLock = new object();

        private void SwSettingsSave(string file)
        {
            try
            {
                Xmlconfig cfg = new Xmlconfig(Path.Combine(SettingsDirName, file), true);
                // Keys and conversions mirror SwSettingsLoad one for one, so a key added to only
                // one of the two methods won't survive a restart.
                cfg.Settings["Language"].Value = language;
                cfg.Settings["PMselect"].intValue = PMselect;
                cfg.Settings["SerialNumber"].Value = SerialPortName;
                cfg.Settings["ModeWork"].intValue = ModeWork;
                cfg.Settings["Units"].intValue = (int)TracePwrUnitsVector;
                SetBool(cfg, "AutoWmW", AutoSetWscale);
                SetBool(cfg, "RelativeEnabled", RelativeEnabled);
                SetDouble(cfg, "Frequency", MeasuringFrequency.UiVal);
                SetDouble(cfg, "Offset", OffsetPWR.UiVal);
                SetDouble(cfg, "Relative", Relative.UiVal);
                for (int m = 0; m < RefLevel.Length; m++)
                {
                    SetDouble(cfg, "RefLevel" + m, RefLevel[m].UiVal);
                    SetDouble(cfg, "RefPosition" + m, RefPosition[m].UiVal);
                    SetDouble(cfg, "PointPerDiv" + m, PointPerDiv[m].UiVal);
                }
                SetBool(cfg, "ViewMin", ViewMin);
                SetBool(cfg, "ViewAVG", ViewAVG);
                SetBool(cfg, "ViewMax", ViewMax);
                SetDouble(cfg, "TrigLevel", TrigLevel.UiVal);
                // Stored as (int)TrigDir, matching the comparison with (int)IncrDirection.Down on
                // load.
                cfg.Settings["TrigDir"].intValue = (int)TrigDir;
                cfg.Settings["PreTrig"].intValue = Trig_PreTrigIndex.UiVal;
                cfg.Settings["FreqSampling"].intValue = Freq_Sampling_Continue;
                cfg.Settings["NSample"].intValue = NSample_Continue;
                cfg.Settings["UIRefresh"].intValue = UIResfreshTime;
                cfg.Settings["MarkerLayout"].intValue = (int)plotterPM.MarkerLayout;
                for (int i = 0; i < markers.Length; i++)
                {
                    string mk = "Mk" + i;
                    SetBool(cfg, mk + "Enabled", markers[i].Enabled);
                    SetBool(cfg, mk + "Selected", markers[i].Selected);
                    cfg.Settings[mk + "Idx"].intValue = markers[i].FreqVectorIdx.UiVal;
                    SetBool(cfg, mk + "Delta", markers[i].DeltaEnable);
                    cfg.Settings[mk + "MaxMin"].intValue = markers[i].MaxMinEnable;
                    SetBool(cfg, mk + "Track", markers[i].TrackEnable);
                }
                // The PM thread (CloseUPM) and the UI thread (FormClosing) can both save on close.
                lock (settingsSaveLock)
                {
                    cfg.Save(Path.Combine(SettingsDirName, file));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pulls loaded values back inside their limits. A run starts in Continue or Read mode:
        /// the trigger modes are armed from the menu.
        /// </summary>
        private void SwSettingsCheck()
        {
            // An unknown family number falls back to Mini-Circuits.
            if (PMselect != MINICIRCUIT && PMselect != USB_POWERMETER)
            {
                PMselect = MINICIRCUIT;
            }
            if (ModeWork != MODE_READ_PM)
            {
                ModeWork = MODE_CONTINUE;
            }
            // The limits are set after PMselect has been corrected, so the frequency clamp below
            // uses the right maximum.
            SetFreqLimits();
            ClampParam(MeasuringFrequency);
            ClampParam(OffsetPWR);
            ClampParam(Relative);
            ClampParam(TrigLevel);
            for (int m = 0; m < RefLevel.Length; m++)
            {
                ClampParam(RefLevel[m]);
                ClampParam(RefPosition[m]);
                ClampParam(PointPerDiv[m]);
            }
            Trig_PreTrigIndex.UiVal = Math.Max(Trig_PreTrigIndex.MinVal, Math.Min(Trig_PreTrigIndex.MaxVal, Trig_PreTrigIndex.UiVal));
            // Example: a stored 0 ms becomes 1 and 60000 becomes 10000.
            UIResfreshTime = Math.Max(1, Math.Min(10000, UIResfreshTime));
            // The sampling frequency and the sample count are raised to at least 1; neither has an
            // upper cap here.
            Freq_Sampling_Continue = Math.Max(1, Freq_Sampling_Continue);
            NSample_Continue = Math.Max(1, NSample_Continue);
            if (!Enum.IsDefined(typeof(EVRIVEX_PwrPlotterControl.MarkerLayouts), plotterPM.MarkerLayout))
            {
                plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopLeft;
            }
        }

        private void SwSettingsAdjust()
        {
            // This is the same recalculation the preset keys run after changing
            // Freq_Sampling_Continue and NSample_Continue.
            CalculatePeriodSampling();
            UpdateMinAvgMaxVisible();
            DisplayMeasUnitsCb(GetFormat());
            DisplayFreqCb(MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
            UpdateOffsetLbl();
        }

        #endregion
    }
}
