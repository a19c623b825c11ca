/*
 * Drives the soft-key menus for markers, marker layout, language and zoom, plus a CPU-load
 * readout. Each Load method sets the heading in labelMM and builds a Menu from twelve strings, six
 * button handlers and ten further callbacks. It records the menu in SelectedMenu, calls LoadMenu
 * and usually clears the parameter label and edit box. The matching handler switches on the
 * 1-based button number, changes form state such as SelectedMarker, markers or
 * plotterPM.MarkerLayout, then rebuilds its menu or loads another so the shown states stay
 * current. SelectedMarker is 1-based with 0 meaning none, while markers and the helpers take a
 * 0-based index; GetCpuLoad shows values only after InitProcessCounter has set PerfCounterOk.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;
using FTD2XX_NET;
using Microsoft.Reporting.WinForms;
using System.Runtime.InteropServices;


namespace USBpm
{
    public partial class Form1
    {
        #region Menu Marker
        // MainMenu Marker
        int MenuMarkerNormal_Button_1(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1:
                case 2:
                case 3:
                // Buttons 1 to 4 choose the marker with that number, but only while the trace is
                // not OFF; otherwise the press only records SelectedButton.
                case 4: if (TraceStateVector != TraceState.OFF)
                    {
                        SelectedMarker = btn;
                        // UpdateMarkersState takes the 0-based index, so button 3 passes 2.
                        UpdateMarkersState(SelectedMarker - 1);
                        LoadMenuNormalMarker_1();
                        lblParamName.Text = "";
                        txtParamEdit.Text = "";
                        DisplaySelMarkerFreq();
                        ActiveControl = txtParamEdit;
                        // The edit box text is selected only when no selection exists, so typing
                        // replaces the shown value.
                        if (txtParamEdit.SelectionLength == 0) { txtParamEdit.SelectAll(); }
                    }
                    break;
                // The single-marker submenu opens only when a marker is already chosen; with
                // SelectedMarker at 0 the press does nothing.
                case 5: if (SelectedMarker > 0)
                    {
                        LoadMenuSingleMarker(SelectedMarker);
                        DisplaySelMarkerFreq();
                    }
                    break;
                case 6: LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        private void debugFunction()
        {
            // Builds one line per marker, prefixed with its 0-based index and showing its Enabled
            // and Selected flags, and shows them in a message box. Each line ends with \n\r.
            String dispDebugMK = "";
            for (int j = 0; j < MARKER_PER_TRACE; j++)
            {
                dispDebugMK += j + ": ";
                dispDebugMK += resourceManager.GetString("MKenab") + markers[j].Enabled.ToString();
                dispDebugMK += resourceManager.GetString("MKselect") + markers[j].Selected.ToString();
                dispDebugMK += "\n\r";
            }
            MessageBox.Show(dispDebugMK);
        }

        void LoadMenuNormalMarker_3()
        {
            labelMM.Text = resourceManager.GetString("MENU_MK");
            // All six buttons go to MenuMarkerMain_Button, and only buttons 1, 2 and 6 act there.
            CurrentMenu = new Menu(resourceManager.GetString("MarkerLayout"), "", resourceManager.GetString("MKOff"), "", "", "", "", "", "", "", resourceManager.GetString("MenuMarker"), "2/2", MenuMarkerMain_Button, MenuMarkerMain_Button, MenuMarkerMain_Button, MenuMarkerMain_Button, MenuMarkerMain_Button, MenuMarkerMain_Button, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.MARKER_MAIN;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            if (this.AtLeastOneMarkerEnabled())
            {
                // GetSelectedMarker's result is treated as 0-based, so adding 1 gives the 1-based
                // SelectedMarker.
                SelectedMarker = GetSelectedMarker() + 1;
                this.DisplaySelMarkerFreq();
            }
            else { txtParamEdit.Text = ""; }
            lblParamName.Focus();
        }

        int MenuMarkerMain_Button(int btn)
        {
            SelectedButton = btn;
            // Buttons 3, 4 and 5 have no case and change nothing apart from SelectedButton.
            switch (btn)
            {
                case 1: LoadMenuMkLayout1(0);
                    break;
                // AllMkOff runs and the parameter display is cleared, leaving no marker frequency
                // shown.
                case 2: AllMkOff();
                    lblParamName.Text = "";
                    txtParamEdit.Text = "";
                    break;
                case 6: LoadMenuNormalMarker_1();
                    break;
            }
            return 0;
        }

        string GetMKName(int SelectedParameter)
        {
            return resourceManager.GetString("MK") + SelectedParameter.ToString();
        }

        /// <summary>
        /// Index 0, the first marker, gets an empty label, so its submenu shows no Delta text on
        /// button 1; any other index gets the Delta resource string.
        /// </summary>
        string GetDeltaEn(int SelectedParameter)
        {
            string dName = "";
            if (SelectedParameter != 0)
            {
                dName = resourceManager.GetString("Delta");
            }
            return dName;
        }

        void LoadMenuSingleMarker(int SelectedParameter)
        {
            SelectedMarker = SelectedParameter;
            // The heading is the MENU_MK resource with the marker number appended.
            labelMM.Text = resourceManager.GetString("MENU_MK") + SelectedMarker;
            // The 0-based index goes to GetDeltaEn and the state getters. After the six button
            // handlers come MKnext, SetMkFreq, MKnextUp and MKnextDown, and the other slots get
            // Fnull.
            CurrentMenu = new Menu(GetDeltaEn(SelectedMarker - 1), GetDeltaState(SelectedMarker - 1), resourceManager.GetString("Max_Min"), GetMaxMinState(SelectedMarker - 1), resourceManager.GetString("Track"), GetTrackState(SelectedMarker - 1), "", "", "", "", resourceManager.GetString("MenuBack"), "", MenuMarkerSingle_Button, MenuMarkerSingle_Button, MenuMarkerSingle_Button, MenuMarkerSingle_Button, MenuMarkerSingle_Button, MenuMarkerSingle_Button,MKnext, Fnull, SetMkFreq, Fnull, Fnull, MKnextUp, MKnextDown, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.MARKER_MAIN;
            LoadMenu(CurrentMenu);

            DisplaySelMarkerFreq();
            ClearButtonUnderline();
            lblParamName.Focus();
            ActiveControl = txtParamEdit;
        }

        int MenuMarkerSingle_Button(int btn)
        {
            SelectedButton = btn;
            switch (btn)
            {
                case 1: if (SelectedMarker > 0)
                    {
                        // Flips DeltaEnable, then rebuilds the menu so the text from GetDeltaState
                        // matches the new value.
                        if (markers[SelectedMarker - 1].DeltaEnable == true)
                        {
                            markers[SelectedMarker - 1].DeltaEnable = false;
                        }
                        else
                        {
                            markers[SelectedMarker - 1].DeltaEnable = true;
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;
                case 2: if (SelectedMarker > 0)
                    {
                        // MaxMinEnable cycles 0, 1, 2, 0: at 1 FindMinMK runs, at 2 FindMaxMK
                        // runs, at 0 neither runs. From 2 the increment gives 3, which resets to
                        // 0.
                        markers[SelectedMarker - 1].MaxMinEnable++;
                        if (markers[SelectedMarker - 1].MaxMinEnable > 2) markers[SelectedMarker - 1].MaxMinEnable = 0;
                        if (markers[SelectedMarker - 1].MaxMinEnable == 1) FindMinMK(SelectedMarker - 1);
                        if (markers[SelectedMarker - 1].MaxMinEnable == 2) FindMaxMK(SelectedMarker - 1);
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;
                case 3: if (SelectedMarker > 0)
                    {
                        // Flips TrackEnable and rebuilds the menu; no search runs on this button.
                        if (markers[SelectedMarker - 1].TrackEnable == true)
                        {
                            markers[SelectedMarker - 1].TrackEnable = false;
                        }
                        else
                        {
                            markers[SelectedMarker - 1].TrackEnable = true;
                        }
                        LoadMenuSingleMarker(SelectedMarker);
                    }
                    break;

                // Returns to the first marker page and clears the underline again after that load.
                case 6: LoadMenuNormalMarker_1();
                    ClearButtonUnderline();
                    break;
            }
            return 0;
        }
        /// <summary>
        /// Moves SelectedMarker one step in IncrDir, wrapping between 1 and MARKER_PER_TRACE, and
        /// repeats until it reaches an enabled marker or has taken MARKER_PER_TRACE steps. With
        /// four markers, going up from 4 gives 5, which wraps to 1. If no marker is enabled, a full
        /// cycle returns to the start, and that marker is still selected. IncrCount is not read.
        /// </summary>
        int MKnext(IncrDirection IncrDir, double IncrCount)
        {
            int Cont = 0;
            do
            {
                if (IncrDir == IncrDirection.Up)
                {
                    SelectedMarker++;
                }
                else
                {
                    SelectedMarker--;
                }
                if (SelectedMarker > MARKER_PER_TRACE) SelectedMarker = 1;
                if (SelectedMarker < 1) SelectedMarker = MARKER_PER_TRACE;
                Cont++;
            } while (!markers[SelectedMarker - 1].Enabled && Cont < MARKER_PER_TRACE);
            // Clears Selected on every marker so only the one reached stays marked, then
            // LoadMkMenuCb refreshes for that 1-based number.
            DeselectAllMarkers();
            markers[SelectedMarker - 1].Selected = true;
            LoadMkMenuCb(SelectedMarker);
            return 0;
        }

        /// <summary>
        /// coeff is ignored; each call moves exactly one enabled marker, up here and down in
        /// MKnextDown.
        /// </summary>
        int MKnextUp(double coeff)
        {
            MKnext(IncrDirection.Up, 1);
            return 0;
        }

        int MKnextDown(double coeff)
        {
            MKnext(IncrDirection.Down, 1);
            return 0;
        }
        #endregion

        #region "Menu MK Layout"
        private void LoadMenuMkLayout1(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("MK LAYOUT");
            // First layout page: SetButtonImages puts images on buttons 1 to 4, the fifth pair
            // reads as the layout entry with 1/2, and the sixth as back.
            CurrentMenu = new Menu("", "", "", "", "", "", "", "", resourceManager.GetString("MenuLayout"), "1/2", resourceManager.GetString("MenuBack"), "", MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, MenuMkLayout1Button, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            CurrentMenu.SetButtonImages("Img1UL", "Img1UR", "Img1DL", "Img1DR", "", "");
            SelectedMenu = MenuList.MKLAYOUT1;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        int MenuMkLayout1Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                // Buttons 1 to 4 only set plotterPM.MarkerLayout; the menu stays as it is.
                case 1: plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopLeft;
                    break;
                case 2: plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnTopRight;
                    break;
                case 3: plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnBottomLeft;
                    break;
                case 4: plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.OneColumnBottomRight;
                    break;
                // Button 5 opens the second layout page; button 6 returns to marker page 2/2.
                case 5: LoadMenuMkLayout2(0);
                    break;
                case 6: LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }

        private void LoadMenuMkLayout2(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("MK LAYOUT");
            // The second page has only two layouts, with images on buttons 1 and 2; buttons 3 and
            // 4 have no case in its handler.
            CurrentMenu = new Menu("", "", "", "", "", "", "", "", resourceManager.GetString("MenuLayout"), "2/2", resourceManager.GetString("MenuBack"), "", MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, MenuMkLayout2Button, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            CurrentMenu.SetButtonImages("Img2UP", "Img2DW", "", "", "", "");
            SelectedMenu = MenuList.MKLAYOUT2;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        int MenuMkLayout2Button(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1: plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.TwoColumnsTop;
                    break;
                case 2: plotterPM.MarkerLayout = EVRIVEX_PwrPlotterControl.MarkerLayouts.TwoColumnsBottom;
                    break;
                // Button 5 goes back to layout page 1.
                case 5: LoadMenuMkLayout1(0);
                    break;
                case 6: LoadMenuNormalMarker_3();
                    break;
            }
            return 0;
        }
        #endregion

        #region Menu Languages
        private void LoadMenuLanguage()
        {
            labelMM.Text = "LANGUAGES";
            // A language gets the Active resource string beside it when it matches language;
            // English is compared with langDef, not with a fixed code.
            CurrentMenu = new Menu("English", (language == langDef) ? resourceManager.GetString("Active") : "",
                                               "Italiano", (language == "ITA") ? resourceManager.GetString("Active") : "",
                                               "Francais", (language == "FRA") ? resourceManager.GetString("Active") : "",
                                               "Deutsch", (language == "GER") ? resourceManager.GetString("Active") : "",
                                               "Espanol", (language == "ESP") ? resourceManager.GetString("Active") : "",
                                               "Chinese", (language == "CHI") ? resourceManager.GetString("Active") : "",
                                               MenuLangButton, MenuLangButton, MenuLangButton, MenuLangButton, MenuLangButton, MenuLangButton,
                                               Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.LANG;
            LoadMenu(CurrentMenu);
            ClearButtonUnderline();
            txtParamEdit.Text = "";
            lblParamName.Text = "";
            lblParamName.Focus();
        }

        int MenuLangButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            switch (SelectedParameter)
            {
                case 1: language = langDef;
                    break;
                case 2: language = "ITA";
                    break;
                case 3: language = "FRA";
                    break;
                case 4: language = "GER";
                    break;
                case 5: language = "ESP";
                    break;
                case 6: language = "CHI";
                    break;
            }
            // Every press, even on the language already active, calls LoadLanguage and then
            // rebuilds this menu so the Active mark follows the choice.
            LoadLanguage();
            LoadMenuLanguage();
            return 0;
        }
        #endregion

        #region Menu Zoom
        void LoadMenuZoom(int SelectedParameter)
        {
            labelMM.Text = "ZOOM";
            CurrentMenu = new Menu(resourceManager.GetString("ZoomIn"), "", resourceManager.GetString("ZoomOut"), "", resourceManager.GetString("ZoomSX"), "", resourceManager.GetString("ZoomDX"), "", resourceManager.GetString("ZoomReset"), "", resourceManager.GetString("MenuBack"), "", MenuZoomButton,
                MenuZoomButton, MenuZoomButton, MenuZoomButton, MenuZoomButton, MenuZoomButton, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            // After the zoom menu is shown, MenuFreqButton runs with the given parameter and
            // SelectedMenu becomes FREQ; MenuList has no zoom member.
            LoadMenu(CurrentMenu);
            MenuFreqButton(SelectedParameter);
            SelectedMenu = MenuList.FREQ;
        }

        int MenuZoomButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            // The edit box gets focus before the action; at the end its text is selected if
            // nothing is already selected.
            ActiveControl = txtParamEdit;
            switch (SelectedParameter)
            {
                // Zoom in asks for half the points plus one, zoom out for twice the points plus
                // one; with PlotPointN at 400 these are 201 and 801.
                case 1: CalculateStaticGraphZoom(PlotPointN / 2 + 1);
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 2: CalculateStaticGraphZoom(PlotPointN * 2 + 1);
                    SetButtonUnderline(SelectedParameter);
                    break;
                // Pans by PlotPointN / NbufferGr points, positive for button 3 and negative for
                // button 4; with 400 points and NbufferGr at 4 the step is 100.
                case 3: MoveGraph(PlotPointN / NbufferGr);
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 4: MoveGraph(-(PlotPointN / NbufferGr));
                    SetButtonUnderline(SelectedParameter);
                    break;
                case 5: ResetZoom();
                    SetButtonUnderline(SelectedParameter);
                    break;
                // Button 6 returns to the frequency menu.
                case 6: LoadMenuFreq(0);
                    SetButtonUnderline(SelectedParameter);
                    break;
            }
            if (txtParamEdit.SelectionLength == 0) { txtParamEdit.SelectAll(); }
            return 0;
        }
        #endregion

        #region Manage CPU Menu
        /// <summary>
        /// Checks each instance of the Process category and returns the first whose ID Process raw
        /// value equals this process's id, or an empty string when none matches. Each counter is
        /// disposed after its check.
        /// </summary>
        string GetProcInstName()
        {
            //
            // To distinguish process instance name need to search all of these
            //
            int pid = Process.GetCurrentProcess().Id; // My own pid
            string ret = "";
            PerformanceCounterCategory category = new PerformanceCounterCategory("Process");
            string[] instancelist = category.GetInstanceNames();

            foreach (string instance in instancelist)
            {
                using (PerformanceCounter cnt = new PerformanceCounter("Process", "ID Process", instance, true))
                {
                    if ((int)cnt.RawValue == pid)
                    {
                        ret = instance;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Finds this process's Process-category instance name by trying up to five candidates in
        /// order: the plain name, name_pid, then name#1, name#2 and name#3. A candidate wins when
        /// its ID Process value equals the pid, and any candidate that throws is skipped. If none
        /// wins, processName is set back to the plain name just before the loop breaks, so that is
        /// returned. The result is null only when the name or id cannot be read.
        /// </summary>
        string ObtainProcessName()
        {
            string currentProc;
            string processName = null;
            int pid;
            bool loop = true;
            int cnt = 0;
            int triesNum = 4;

            try
            {
                currentProc = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            }
            catch (Exception)
            {
                return null;
            }

            try
            {
                pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
                return null;
            }

            while (loop)
            {
                processName = currentProc;

                if (cnt > triesNum) { break; }
                else if (cnt == 1) processName = String.Format("{0}_{1}", currentProc, pid);
                else if (cnt > 1) processName = String.Format("{0}#{1}", currentProc, cnt - 1);

                try
                {
                    using (PerformanceCounter pc = new PerformanceCounter("Process", "ID Process", processName))
                    {
                        if (pid == (int)pc.NextValue()) loop = false;
                    }
                }
                catch (Exception)
                { }
                cnt++;
            }
            return processName;
        }

        /// <summary>
        /// Creates the counters that GetCpuLoad reads. If the Processor category or its % Processor
        /// Time counter is missing, it returns without touching PerfCounterOk. An exception shows
        /// an error box and sets PerfCounterOk to false, which keeps the CPU label empty.
        /// </summary>
        void InitProcessCounter()
	{
		try
		{
            // Check the needed performance counters
			if (!PerformanceCounterCategory.Exists("Processor"))
				return;
			if (!PerformanceCounterCategory.CounterExists("% Processor Time", "Processor"))
				return;

			// Get logical core count
			CoreCount = Environment.ProcessorCount;

			// Get PerformanceCounter for this process
			ProcessCpuCounter = new PerformanceCounter("Process", "% Processor Time", ObtainProcessName());

            // Performance counter for all cores combined
            TotalCpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");

            // Set only after both the process counter and the total counter have been created.
            PerfCounterOk = true;
		}
		catch(Exception ex)
		{
			string str = string.Format("Init perfomance counter error:\n{0}\n\nCPU usage not available.", ex.Message);
			MessageBox.Show(str, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			PerfCounterOk = false;
		}
	}

       /// <summary>
       /// Shows this process's load divided by CoreCount beside the combined load of all cores; for
       /// example, a process reading of 150 on 4 logical cores shows 37.5%. The ##0.0 format gives
       /// one decimal and at least one integer digit, so 0.04 prints as 0.0. Any exception, or
       /// PerfCounterOk being false, empties lblCpu.
       /// </summary>
       void GetCpuLoad()
	   {
		  try
		  {
			if (PerfCounterOk)
			{
                string tcpu;
                string processfactor;

                // Get percentual load of all cores - combine it
                float vf = TotalCpuCounter.NextValue();
                tcpu     = vf.ToString("##0.0") + "%";

				// Get percentual load for this application normalized to all cores
				processfactor = (ProcessCpuCounter.NextValue() / CoreCount).ToString("##0.0") + "%";

				// The text reads CPU: process/total, for example CPU: 37.5%/62.0%.
				lblCpu.Text = string.Format("CPU: {0}/{1}", processfactor, tcpu);
			}
			else
			{
				lblCpu.Text = "";
			}
		  }
		  catch
		  {
			lblCpu.Text = "";
		  }
		}

        void timer2_Tick(object sender, EventArgs e)
        {
            GetCpuLoad();
        }
        #endregion

        /// <summary>
        /// SelectedMenu holds one of these values; the zoom menu stores FREQ, and both marker page
        /// 2 and the single-marker menu store MARKER_MAIN.
        /// </summary>
        private enum MenuList
        {
            NONE = 0,
            MARKER_MAIN = 1,
            MARKER_NORMAL_1 = 2,
            MKLAYOUT1 = 3,
            MKLAYOUT2 = 4,
            TRACE = 5,
            FREQ = 6,
            SETUP = 7,
            SETUP2 = 8,
            UTILITY = 9,
            SCALE = 10,
            FORMAT = 11,
            SAVE = 12,
            TRIG = 13,
            PRESET2 = 14,
            LANG = 15
        }

        public enum PMThreadStatus
        {
            Init = 0,
            OpenConnection = 1,
            WaitStartRead = 2,
            SetPowerMeterParameter = 3,
            ReadPower = 4,
            AnalyzeTrig = 5,
            SerialError = 6,
            ConnectionError = 7,
            CloseSerialSM = 8
        }

        /// <summary>
        /// Delegate shapes for callbacks that take nothing, an int, a bool, one string, or a string
        /// with a format string.
        /// </summary>
        private delegate void PlotDel();
        private delegate void ReloadMenuDel(int val);
        private delegate void SetLblVisibleDel(bool val);
        private delegate void SetParamValueDelegate(string param);
        private delegate void SetTxtDel(string str);
        private delegate void SetTxtDel2(string str, string format);

        private enum SubCommand
        {
            Init = 0,
            Freq = 1,
            Sampling = 2
        }
    }
}
