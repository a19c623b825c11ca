/*
 * Builds the soft-key menus of the main form (frequency and work mode, scale, units, trace,
 * utility), reacts to their buttons, and also saves the plotted trace to a text file and lists
 * enabled markers for a report. Each LoadMenu method fills a Menu with six label/value pairs and
 * handlers, hands it to LoadMenu and records SelectedMenu. The matching MenuButton method then
 * fills lblParamName and txtParamEdit and wires CurrentMenu's Enter, knob and arrow handlers to
 * the chosen parameter. The mode buttons, StartTrig and StopTrig share ModeWork, TrigStart,
 * TrigEvent, the trigger buffers and PMThreadCurrentStatus, which records the next power-meter
 * step. Many buttons rebuild their own menu after changing state, so labels such as START/STOP and
 * ON/OFF follow the new values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Net.NetworkInformation;
using System.Resources;
using System.Globalization;
using System.Collections.Concurrent;

namespace USBpm
{
	public partial class Form1 : Form
    {
		/// <summary>
		/// Returns one ReportPM row per enabled marker; the format argument is appended to each
		/// level text as its unit suffix. The list is empty when no marker is enabled.
		/// </summary>
		private List<ReportPM> GetTraceMkForReport(string format)
		{
			List<ReportPM> list = new List<ReportPM>();
			// Each enabled marker (at most eight) gives one row, in marker order.
			for (int k = 0; k < MARKER_PER_TRACE; k++)
			{
				Marker mk = markers[k];
				if (mk.Enabled)
				{
					string nameMk = string.Format("Mk{0}", (k + 1).ToString());
					// Every row gets the same frequency text, the current measuring frequency, not
					// a value taken from the marker.
					string freqMk = MeasuringFrequency.UiVal.ToString(FREQ_FORMAT) + "MHz";
					// The sample column is the marker's vector index scaled by Period_Continue and
					// truncated to an int; for example a period of 2 and an index of 10 give 20.
					string sampleMk = string.Format(STR_FMT__PERIODSAMPLE, (int)(Period_Continue * markers[k].FreqVectorIdx.UiVal));
					// The level uses the real part of the marker's ordinate value, followed
					// directly by the unit passed in, e.g. "dBm".
					string levelMk = string.Format("{0}{1}", mk.OrdinateValue.Real.ToString(AMPL_FORMAT_MARKER), format);
					list.Add(new ReportPM(true, false, false, false, nameMk, freqMk, sampleMk, levelMk));
				}
			}
			return list;
		}

		
        /// <summary>
        /// Save the trace in a file chosen with the filesystem browser
        /// </summary>
        private void SaveTrace()
        {
            // Builds the whole file text in memory, with header lines starting with "!" and "#"
            // and then one plotted value per line. Only after that does it ask for a file name.
            try
            {
				// With the trace off the user gets a warning and no dialog opens.
				if (TraceStateVector == TraceState.OFF)
				{
					MessageBox.Show("Trace disabled", "Trace saving", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
                string StdTraceFile = "!Rensara ," + SerialPortName + Environment.NewLine;
                
                DateTime now = DateTime.Now;

				// The date is written as year/month/day and the time as hour:minute:second. Month,
				// day and every time field are padded to two digits.
				StdTraceFile += "!Date: " + now.Year.ToString() + "/" + now.Month.ToString("00") + "/" + now.Day.ToString("00") + ", "  +
				                            now.Hour.ToString("00") + ":" + now.Minute.ToString("00") + ":" + now.Second.ToString("00") + Environment.NewLine;
                

                    // This header line holds the period in ms and the number of plot points. The
                    // next ones hold the sampling frequency with the sample count, and then the
                    // measuring frequency in MHz.
                    StdTraceFile += "# " + Period_Continue.ToString() + "ms " + PlotPointN.ToString() + "point" + Environment.NewLine;
                    // The header shows the sampling frequency in kHz; the integer division drops
                    // any fraction.
                    double FS = Freq_Sampling_Continue / 1000;
                    StdTraceFile += "# " + string.Format(STR_FMT__FREQSAMPLEING,FS.ToString(TO_STR__FREQSAMPLEING)) + " " + string.Format(STR_FMT__POINTSAMPLE,NSample_Continue.ToString()) + Environment.NewLine;
                    StdTraceFile += "# " + string.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT)) + Environment.NewLine;

                    // The loop below reads this copy of plotterPM.Ydata, so it sees one fixed set
                    // of values.
                    double[] myArray = new double[plotterPM.Ydata.Length];
                    Array.Copy(plotterPM.Ydata, myArray, myArray.Length);
                    for (int i = 0; i < myArray.Length; i++)
                    {
                        // The invariant culture writes a '.' decimal point whatever the user's
                        // locale is. Each value is followed by two spaces and a line break.
                        StdTraceFile += myArray[i].ToString("G", System.Globalization.CultureInfo.InvariantCulture) + "  " + Environment.NewLine;
                    }

 
                // The text is written only when the dialog returns OK. On cancel it is thrown away
                // and no file is touched.
                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    dlg.InitialDirectory = DefaultTraceDir;
                    dlg.Filter = "s1p files (*.s1p)|*.s1p";
                    dlg.FilterIndex = 1;
                    // The suggested name includes the period, e.g. a period of 5 gives
                    // "TracePM_5ms" with the .s1p filter.
                    dlg.FileName = "TracePM_" + Period_Continue.ToString() + "ms";
                    if (dlg.ShowDialog() == DialogResult.OK)
                    { //save
                        System.IO.File.WriteAllText(dlg.FileName, StdTraceFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from building the text, from the dialog or from writing the file
                // is only shown to the user, and the method returns normally.
                MessageBox.Show(e.Message, "SaveTrace", MessageBoxButtons.OK);
            }
        }


        /// <summary>
        /// Menu2 works
        /// </summary>
        private int SetupParamUp(double coeff)
        {
            switch (SelectedButton)
            {
                case 1: break;
                case 2: break;
                case 3: break;
                case 4: break;
            }

            return 0;
        }
        private int SetupParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1: break;
                case 2: break;
                case 3: break;
                case 4: break;
            }

            return 0;
        }

        /// <summary>
        /// Steps UIResfreshTime by incr and keeps it within 1 to 10000. Then it redraws the setup
        /// menu through the thread-safe callback so the new value is shown. For example 10000 + 1
        /// stays 10000, and 1 - 1 gives 0, which is raised to 1.
        /// </summary>
        private int SetUITimeIncr(int incr)
        {
            UIResfreshTime += incr;

            // Clamping happens after the addition, so a large negative step such as -50000 still
            // ends at 1.
            if (UIResfreshTime < 1)
            {
                UIResfreshTime = 1;
            }

            if (UIResfreshTime > 10000)
            {
                UIResfreshTime = 10000;
            }
            LoadMenuSetup1Cb(5);

			return 0;
        }
        /// <summary>
        /// Reads a number out of txtParamEdit and stores it as the refresh time, clamped to 1 to
        /// 10000. The coeff argument is not used. When ExtractNumFromString finds no number,
        /// nothing changes and the menu is not redrawn.
        /// </summary>
        private int SetUITime(double coeff)
        {
				string num;
				if (ExtractNumFromString(txtParamEdit.Text, out num))
				{
					try
					{
						// Convert.ToInt32 throws on text such as "2.5" or on values beyond the int
						// range. The method then returns 0 before clamping or redrawing.
						UIResfreshTime = Convert.ToInt32(num);
					}
					catch (Exception)
					{
						return 0;
					}

					if (UIResfreshTime < 1)
					{
						UIResfreshTime = 1;
					}

					if (UIResfreshTime > 10000)
					{
						UIResfreshTime = 10000;
					}

					LoadMenuSetup1Cb(5);

				}

            return 0;
        }
        /// <summary>
        /// Lets worker threads redraw the setup menu: off the UI thread it calls itself again
        /// through Invoke, and on the UI thread it calls LoadMenuSetup with val.
        /// </summary>
        private void LoadMenuSetup1Cb(int val)
        {
            if (btn1.InvokeRequired)
            {
                ReloadMenuDel d = new ReloadMenuDel(LoadMenuSetup1Cb);
                try
                {
                    // Invoke blocks until the UI thread has run the delegate. An exception from
                    // it, such as one raised when the form is already gone, is swallowed, so the
                    // menu simply isn't redrawn.
                    Invoke(d, new object[] { val });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                LoadMenuSetup(val);
            }
        }
        /// <summary>
        /// Menu2 works
        /// </summary>

        private int Setup2ParamUp(double coeff)
        {
            // Only button 1, the refresh time, reacts to the up arrow, with a step of +1; the down
            // arrow below uses -1. The coeff argument is not used.
            switch (SelectedButton)
            {
                case 1:
                    SetUITimeIncr(1);
					break;
                case 2: break;
                case 3: break;
                case 4: break;
            }

            return 0;
        }
        private int Setup2ParamDown(double coeff)
        {
            switch (SelectedButton)
            {
                case 1:
                    SetUITimeIncr(-1);
					break;
                case 2: break;
                case 3: break;
                case 4: break;
            }

            return 0;
        }

        /// <summary>
        /// Every label helper here returns an empty string unless the USB power meter is selected,
        /// which leaves the menu entry blank for other meters.
        /// </summary>
        string LoadLabelModeWork()
        {
            string txt = "";
            if (PMselect == USB_POWERMETER)
            {
                txt = resourceManager.GetString("menuFreq_modework");
            }
            return txt;
        }
        /// <summary>
        /// Maps a mode constant to its localized name. An unknown mode gives an empty string.
        /// </summary>
        string LoadLabelModeWorkType(int type)
        {
            string txt = "";
            if (PMselect == USB_POWERMETER)
            {
                switch (type)
                {
                    case MODE_CONTINUE:
                        {
                            txt = resourceManager.GetString("menuFreq_Continue");
                        }
                        break;
                    case MODE_SINGLE:
                        {
                            txt = resourceManager.GetString("menuFreq_single");
                        }
                        break;
                    case MODE_NORMAL:
                        {
                            txt = resourceManager.GetString("menuFreq_normal");
                        }
                        break;
                    case MODE_READ_PM:
                        {
                            txt = resourceManager.GetString("menuFreq_ReadS");
                        }
                        break;
                    default: break;
                }
            }
            return txt;
        }
        /// <summary>
        /// Returns ON only for the mode that equals the current ModeWork, so among the three mode
        /// entries of the frequency menu at most one shows ON.
        /// </summary>
        string LoadLabelModeWorkTypeOnOff(int type)
        {
            string txt = "";
            if (PMselect == USB_POWERMETER)
            {
                if (type == ModeWork)
                {
                    txt = resourceManager.GetString("ON");
                }
                else
                {
                    txt = resourceManager.GetString("OFF");
                }
            }
           return txt;
        }
        /// <summary>
        /// START and STOP are offered only in normal and single mode. In continuous mode both
        /// helpers return an empty label.
        /// </summary>
        string LoadLabelStart()
        {
            string txt = "";
            if (PMselect == USB_POWERMETER)
            {
                if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                {
                    txt = resourceManager.GetString("START");
                }
            }
            return txt;
        }
        string LoadLabelStop()
        {
            string txt = "";
            if (PMselect == USB_POWERMETER)
            {
                if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                {
                    txt = resourceManager.GetString("STOP");
                }
            }
            return txt;
        }
        /// <summary>
        /// Builds the frequency menu: the measuring frequency, the three work modes with ON/OFF, a
        /// START/STOP entry chosen by TrigStart, and a Zoom entry shown only once TrigEvent is set.
        /// All six buttons go to MenuFreqButton.
        /// </summary>
        void LoadMenuFreq(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("FREQUENCY");
			
            CurrentMenu = new Menu(resourceManager.GetString("Frequency_low"), string.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT)),
                                   LoadLabelModeWorkType(MODE_CONTINUE), LoadLabelModeWorkTypeOnOff(MODE_CONTINUE),
                                   LoadLabelModeWorkType(MODE_SINGLE), LoadLabelModeWorkTypeOnOff(MODE_SINGLE),
                                   LoadLabelModeWorkType(MODE_NORMAL), LoadLabelModeWorkTypeOnOff(MODE_NORMAL),
                                   TrigStart==true?LoadLabelStop():LoadLabelStart(), "",
                                   TrigEvent== true?"Zoom": "", "",
                                   MenuFreqButton, MenuFreqButton, MenuFreqButton,
                                   MenuFreqButton, MenuFreqButton, MenuFreqButton, Fnull, Fnull, Fnull,
                                   Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);
            LoadMenu(CurrentMenu);            

            // MenuFreqButton is called after LoadMenu so the handlers it wires land on the new
            // CurrentMenu. With 0 it matches no case and only sets SelectedButton to 0, focuses
            // and selects the editor.
            MenuFreqButton(SelectedParameter);

            SelectedMenu = MenuList.FREQ;

        }

		/// <summary>
        ///MenuUtility
        /// </summary>
        void LoadMenuUtility(int SelectedParameter)
        {
            // The utility menu has only Preset and Save. The editor fields are cleared and no
            // parameter is wired for editing.
            labelMM.Text = resourceManager.GetString("MENU_UTILITY");

            CurrentMenu = new Menu(resourceManager.GetString("Preset"), "",
                                   resourceManager.GetString("Save"), "",
                                   "", "",
                                   "", "",
                                   "", "",
                                   "", "", MenuUtilityButton, MenuUtilityButton, MenuUtilityButton,
                                   MenuUtilityButton, MenuUtilityButton, MenuUtilityButton, Fnull, Fnull, Fnull,
                                   Fnull, Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.UTILITY;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();

            txtParamEdit.Text = "";
            lblParamName.Text = "";

            lblParamName.Focus();
        }

        /// <summary>
        /// Opens the preset menu for button 1 and the save menu for button 2. Buttons 3 to 6 only
        /// record SelectedButton.
        /// </summary>
        int MenuUtilityButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            switch (SelectedParameter)
            {
                case 1: LoadMenuPreset(0); break;
                case 2: LoadMenuSave(0); break;
                case 3: break;
                case 4: break;
                case 5: break;
                case 6: break;
            }

            return 0;
        }


        /// <summary>
        /// Handles the six frequency-menu buttons. Button 1 edits the frequency, buttons 2 to 4
        /// switch the work mode, 5 starts or stops the trigger and 6 opens zoom. The calls to
        /// LoadMenuFreq(0) in the mode cases run MenuFreqButton(0), which sets SelectedButton back
        /// to 0. That is why the underline uses the local SelectedParameter.
        /// </summary>
        int MenuFreqButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            // Focus moves to the editor before the switch, so Enter and the knob act on whatever
            // parameter the case wires up.
            this.ActiveControl = txtParamEdit;

            switch (SelectedParameter)
            {
                // Frequency editing gets all four handlers: Enter, knob and both arrows.
                case 1:
                    {
                        lblParamName.Text = "Frequency";
                        txtParamEdit.Text = string.Format("{0}MHz", MeasuringFrequency.UiVal.ToString(FREQ_FORMAT));
                        CurrentMenu.EnterFunction = SetMeasFreq;
                        CurrentMenu.KnobFunction = SetMeasFreqIncr;
                        CurrentMenu.UpArrFunction = FreqParamUp;
                        CurrentMenu.DownArrFunction = FreqParamDown;
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;

                case 2:
                    {

                        {
                            // ModeWork is set first because the label helpers and LoadMenuFreq
                            // read it. The rebuilt menu then shows Continuous as ON.
                            ModeWork = MODE_CONTINUE;


                            lblParamName.Text = LoadLabelModeWork();
                            txtParamEdit.Text = LoadLabelModeWorkType(MODE_CONTINUE);
                            PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                          
                            LoadMenuFreq(0);
							LblTrigVisibleCb(false);
							SetButtonUnderline(SelectedParameter);



							// Continuous mode turns off zoom, the trigger view and graph moving,
							// and gives both trigger plot buffers PlotPointN zeros.
							plotterPM.ZoomEnabled = false;

							plotterPM.ViewTrigger = false;
							MoveGrEnable = false;
							
							indexMEMtrigbuff = 0;
							TrigPlotBuffer[0] = new double[PlotPointN];
							TrigPlotBuffer[1] = new double[PlotPointN];

							// TrigStart is true in continuous mode. Pressing button 5 then calls
							// StopTrig, which does nothing outside normal or single mode.
							TrigStart = true;
					
						
					
	                		ReinitPlot();
					
							// The menu is built again after the trigger state and plot were reset,
							// so it reflects those values.
							LoadMenuFreq(0);	


                            
                        }
                    }

                    break;
                case 3:
                    {

                        {
                            ModeWork = MODE_SINGLE;


                            lblParamName.Text = LoadLabelModeWork();
                            txtParamEdit.Text = LoadLabelModeWorkType(MODE_SINGLE);
                            // In single and normal mode StartTrig runs afterwards with the USB
                            // power meter selected and replaces WaitStartRead with
                            // SetPowerMeterParameter. WaitStartRead therefore stays only for other
                            // meters.
                            PMThreadCurrentStatus = PMThreadStatus.WaitStartRead;

							InitPlot();
                            LoadMenuFreq(0);	
							LblTrigVisibleCb(false);
							plotterPM.ViewTrigger = true;
							
							// InitPlot and the trigger view are set before StartTrig, which then
							// clears the trigger buffers and counters for a new capture.
							StartTrig();
							SetButtonUnderline(SelectedParameter);
							


                        }
                    }
                    break;
                case 4:
                    {
                        {

                            ModeWork = MODE_NORMAL;


                            lblParamName.Text = LoadLabelModeWork();
                            txtParamEdit.Text = LoadLabelModeWorkType(MODE_NORMAL);
                            PMThreadCurrentStatus = PMThreadStatus.WaitStartRead;
							InitPlot();
                            LoadMenuFreq(0);	
							LblTrigVisibleCb(false);
							plotterPM.ViewTrigger = true;
							
							StartTrig();
							SetButtonUnderline(SelectedParameter);
                            
                        }
                    }
                    break;
                // Starts or stops by the current TrigStart. Both calls act only with the USB power
                // meter in normal or single mode, so elsewhere only the underline changes.
                case 5:
                    {
						if (!TrigStart)
						{
							StartTrig();	
						}else
						{
							StopTrig();
						}
						
						SetButtonUnderline(SelectedParameter);
                    }
                    break;
                // The zoom menu opens only after a trigger event was recorded. Otherwise the press
                // just underlines the button.
                case 6:
                    {
						if (TrigEvent)
						{
							LoadMenuZoom(0);
						}
						
						SetButtonUnderline(SelectedParameter);
                    }
                    break;

                default: break;
            }

            // Selecting all of the editor text makes the next typed value replace the old one
            // instead of being appended to it.
            if (txtParamEdit.SelectionLength == 0)
            {
                txtParamEdit.SelectAll();
            }

            return 0;
        }
		/// <summary>
		/// Arms a new trigger capture. It acts only for the USB power meter in normal or single
		/// mode and does nothing in any other case.
		/// </summary>
		void StartTrig()
		{
           if (PMselect == USB_POWERMETER)
                {

                    if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                    {
						// The power statistics restart from -1000. Their Old copies get -1001, so
						// a comparison between a current and an old value sees a change.
						PWRmax = -1000.0;
						PWRmin = -1000;
						PWRavg = -1000;
						PWRmaxOld = -1001;
						PWRminOld = -1001;
						PWRavgOld = -1001;
						
						plotterPM.ZoomEnabled = false;

						
						MoveGrEnable = false;
				
				
						ReinitPlot();
	
						PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
						
						TriggerFind = false;
						indexMEMtrigbuff = 0;
						// Sets the trigger counter from the pre-trigger position. For example 1001
						// plot points, NbufferGr 10 and a pre-trigger index of 2 give (1000 / 10)
						// * (10 - 2) = 800.
						TrigCounterIndex = ((PlotPointN-1)/ NbufferGr)* (NbufferGr - Trig_PreTrigIndex.UiVal);
						
					
						// Each of the two memory buffers holds NbufferGr plot lengths. The two
						// plot buffers hold one length, PlotPointN.
						TrigMEMbuffer[0] = new double[PlotPointN * NbufferGr];
						TrigMEMbuffer[1] = new double[PlotPointN * NbufferGr];
                
						TrigPlotBuffer[0] = new double[PlotPointN];
						TrigPlotBuffer[1] = new double[PlotPointN];
						

						TrigPnt_buffer[0] = 0;
						TrigPnt_buffer[1] = 0;
						TrigPnt_event[0] = 0;
						TrigPnt_event[1] = 0;
					
						// The trigger label appears, TrigStart marks the capture as running and
						// TrigEvent is cleared. The menu rebuilt through the callback then shows
						// STOP and hides Zoom.
						LblTrigVisibleCb(true);

                		TrigStart = true;
						
						TrigEvent = false;
						
						DisplayMeasCb("wait..");
						LoadMenuFreqCb(0);
                       
                    }
                }
            
			
		}
		/// <summary>
		/// Ends a capture in normal or single mode by requesting AnalyzeTrig. It also hides the
		/// trigger label and allows graph moving again.
		/// </summary>
		void StopTrig()
		{
            if (PMselect == USB_POWERMETER)
            {

                if ((ModeWork == MODE_NORMAL) || (ModeWork == MODE_SINGLE))
                {
					PMThreadCurrentStatus = PMThreadStatus.AnalyzeTrig;
					
					
					LblTrigVisibleCb(false);
                    TrigStart = false;
					// Zoom is enabled only if a trigger event happened during the capture.
					plotterPM.ZoomEnabled = TrigEvent;

					MoveGrEnable = true;
					
					LoadMenuFreqCb(0);
                }
            }
		}


        /// <summary>
        /// Builds the scale menu: reference level, reference position, scale per division,
        /// Autoscale, Default and Back. Unlike the other menus it passes ScaleParamUp and
        /// ScaleParamDown in two of the extra handler slots where the others pass Fnull.
        /// </summary>
        void LoadMenuScale(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("SCALE");

			CurrentMenu = new Menu(resourceManager.GetString("RefLevel"), FormatRefLevel(),
                                        resourceManager.GetString("RefPosition"), FormatRefPos(),
                                        resourceManager.GetString("Scale_low"), FormatScaleString(),
                                        resourceManager.GetString("Autoscale"), "",
                                        resourceManager.GetString("Default"), "",
                                        resourceManager.GetString("MenuBack"), "", MenuScaleButton, MenuScaleButton, MenuScaleButton,
                                        MenuScaleButton, MenuScaleButton, MenuScaleButton, Fnull, Fnull, Fnull, Fnull,
                                        Fnull, ScaleParamUp, ScaleParamDown, Fnull, Fnull, Fnull);


            SelectedMenu = MenuList.SCALE;

            LoadMenu(CurrentMenu);

            MenuScaleButton(SelectedParameter);
        }
        /// <summary>
        /// Wires the scale parameters for editing. Each value is read from an array indexed by
        /// GetTraceMeasId(TracePwrUnitsVector), so every unit keeps its own reference level,
        /// position and scale.
        /// </summary>
        int MenuScaleButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;

            this.ActiveControl = txtParamEdit;
            
            switch (SelectedParameter)
            {
                case 1:
                    {
						lblParamName.Text = String.Format(resourceManager.GetString("RefLevel") + " " + FormatRefLevel2());
                        // The value shows at most one decimal, e.g. -10.25 appears as "-10.3".
                        txtParamEdit.Text = RefLevel[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.#");
                        CurrentMenu.EnterFunction = SetRefLevel;
                        CurrentMenu.KnobFunction = SetRefLevelIncr;
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 2:
                    {
						int m = GetTraceMeasId(TracePwrUnitsVector);
                        lblParamName.Text = resourceManager.GetString("RefPosition");
                        txtParamEdit.Text = RefPosition[m].UiVal.ToString("##0.0");
                        CurrentMenu.EnterFunction = SetRefPosition;
                        CurrentMenu.KnobFunction = SetRefPosIncr;
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 3:
                    {
                        lblParamName.Text = String.Format(resourceManager.GetString("Scale_low") + " " + FormatScaleString2());
                        txtParamEdit.Text = PointPerDiv[GetTraceMeasId(TracePwrUnitsVector)].UiVal.ToString("##0.#");
                        CurrentMenu.EnterFunction = SetPointPerDiv;
                        CurrentMenu.KnobFunction = SetPointPerDivIncr;
                        SetButtonUnderline(SelectedParameter);
                    }
                    break;
                case 5:
					{
						// Default resets all three scale values, then rebuilds the menu with
						// button 1 selected, so reference level editing is wired again, and
						// finally redraws the plot.
						SetRefLevelDefaultValue();
						SetRefPositionDefaultValue();
						SetPointPerDivDefaultValue();
						LoadMenuScale(1);
						InitPlot();
					}
                    break;
                // Back returns to the trace menu and refreshes the trace button text.
                case 6: LoadMenuTrace(0);
						UpdateTraceButtonText();
                    break;
            }

        	

			if (txtParamEdit.SelectionLength == 0)
			{
				txtParamEdit.SelectAll();
			}

			return 0;
        }

		/// <summary>
		/// Any unit without its own case, including values outside the enum, is named "dBm" through
		/// the shared default label.
		/// </summary>
		string GetFormatName(TracePwrUnits traceFormat)
		{
			string traceFormatStr = "";
            switch (traceFormat)
            {
                case TracePwrUnits.dBm:
                default:
                    {
						traceFormatStr = "dBm";
                    }
                    break;
                case TracePwrUnits.mWatt:
                    {
                        traceFormatStr = "mW";
                    }
                    break;
				case TracePwrUnits.dB:
                    {
                        traceFormatStr = "dB";
                    }
                    break;
				case TracePwrUnits.Watt:
                    {
                        traceFormatStr = "W";
                    }
                    break;

				
            }
            return traceFormatStr;
		}
		/// <summary>
		/// Maps a menu index to a unit: 0 is dBm, 1 mW, 2 W and 3 dB. Any other index leaves dBm.
		/// </summary>
		TracePwrUnits GetTraceFormat(int unitId)
		{
			TracePwrUnits traceFormat = TracePwrUnits.dBm;
			
            switch (unitId)
            {
                case 0:
                    {
						traceFormat = TracePwrUnits.dBm; 
                    }
                    break;
                case 1:
                    {
                        traceFormat = TracePwrUnits.mWatt; 
                    }
                    break;
                case 2:
                    {
                        traceFormat = TracePwrUnits.Watt; 
                    }
                    break;
				case 3:
                    {
                        traceFormat = TracePwrUnits.dB; 
                    }
                    break;

				
            }
            return traceFormat;
		}
		/// <summary>
		/// dBm and dB both give 0, mW gives 1 and W gives 3. Any other value gives 0.
		/// </summary>
		int GetFormatNumber(TracePwrUnits traceUnit)
		{

			int formatNum = 0;
			switch (traceUnit)
			{
			case TracePwrUnits.dBm:
				{
					formatNum = 0;
				}
				break;
			case TracePwrUnits.mWatt:
				{
					formatNum = 1;
				}
				break;
			case TracePwrUnits.dB:
				{
					formatNum = 0;
				}
				break;
			case TracePwrUnits.Watt:
				{
					formatNum = 3;
				}
				break;
			}
			return formatNum;
		}


        /// <summary>
        /// Builds the unit menu with dBm, mW, W, the Auto W/mW toggle showing its ON/OFF state, and
        /// Back. The SelectedParameter argument is not used: the underline and the editor fields
        /// are always cleared.
        /// </summary>
        void LoadMenuFormat(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("FORMAT");

            CurrentMenu = new Menu(GetFormatName(TracePwrUnits.dBm), "",
                                    GetFormatName(TracePwrUnits.mWatt), "",
                                    GetFormatName(TracePwrUnits.Watt), "",
                                    "Auto W/mW", AutoSetWscale ? "ON" : "OFF",
                                    
                                    "", "",
                                    resourceManager.GetString("MenuBack"), "", MenuFormatButton, MenuFormatButton, MenuFormatButton,
                                    MenuFormatButton, MenuFormatButton, MenuFormatButton, Fnull, Fnull, Fnull, Fnull,
                                    Fnull, Fnull, Fnull, Fnull, Fnull, Fnull);

            SelectedMenu = MenuList.FORMAT;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();

            lblParamName.Text = "";
            txtParamEdit.Text = "";

            lblParamName.Focus();
        }
        /// <summary>
        /// Buttons 1 to 3 set the trace unit, refresh the trace text, redraw the plot and show the
        /// unit text. Unlike the other button handlers this one does not store SelectedButton.
        /// </summary>
        int MenuFormatButton(int SelectedParameter)
        {
            switch (SelectedParameter)
            {
                case 1:
                    {
                        SetButtonUnderline(SelectedParameter);
                        TracePwrUnitsVector = GetTraceFormat(0);
                        UpdateTraceButtonText();
						InitPlot();
                        switch (TracePwrUnitsVector)
						{
							case TracePwrUnits.dBm : DisplayMeasUnitsCb("dBm");break;
							case TracePwrUnits.mWatt : DisplayMeasUnitsCb("mW"); break;
							case TracePwrUnits.dB : DisplayMeasUnitsCb("dB");break;
							case TracePwrUnits.Watt : DisplayMeasUnitsCb("W");break;

						}
                        
                        // Only the MINICIRCUIT meter is sent a new parameter request when the unit
                        // changes.
                        if (PMselect == MINICIRCUIT)
                        {

					
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                        }
                    }
                    break;
                case 2:
                    {
                        SetButtonUnderline(SelectedParameter);
                        TracePwrUnitsVector = GetTraceFormat(1);
                        UpdateTraceButtonText();
						InitPlot();
						switch (TracePwrUnitsVector)
						{
							case TracePwrUnits.dBm : DisplayMeasUnitsCb("dBm");break;
							case TracePwrUnits.mWatt : DisplayMeasUnitsCb("mW"); break;
							case TracePwrUnits.dB : DisplayMeasUnitsCb("dB");break;
							case TracePwrUnits.Watt : DisplayMeasUnitsCb("W");break;

						}                      
						
						if (PMselect == MINICIRCUIT)
                        {
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                    }

                    }
                    break;
                case 3:
                    {
                        SetButtonUnderline(SelectedParameter);
                        TracePwrUnitsVector = GetTraceFormat(2);
                        UpdateTraceButtonText();
						InitPlot();
				        switch (TracePwrUnitsVector)
						{
							case TracePwrUnits.dBm : DisplayMeasUnitsCb("dBm");break;
							case TracePwrUnits.mWatt : DisplayMeasUnitsCb("mW"); break;
							case TracePwrUnits.dB : DisplayMeasUnitsCb("dB");break;
							case TracePwrUnits.Watt : DisplayMeasUnitsCb("W");break;

						}                      
						if (PMselect == MINICIRCUIT)
                        {
                        PMThreadCurrentStatus = PMThreadStatus.SetPowerMeterParameter;
                    }
                    }
                    break;
                case 4:
				{
							// Toggles Auto W/mW and rebuilds the menu so the entry shows the new
							// ON/OFF. The rebuild clears the underline set just before it.
							AutoSetWscale = !AutoSetWscale;
							SetButtonUnderline(SelectedParameter);
							LoadMenuFormat(4);
				}
                    break;
                // Back also restores the default scale for the current unit and redraws the plot.
                case 6: LoadMenuTrace(0);
						UpdateTraceButtonText();
						SetPointPerDivDefaultValue();
						InitPlot();
					break;
            }
			
			// These checks run after every button, including ones without a case. Log units, dBm
			// and dB, give the markers LOG_MAG, and linear units, mW and W, give PHASE.
			if (TracePwrUnitsVector == TracePwrUnits.dBm)
			{
						AssignTraceMkYlabel("dBm",Marker.FormatTypeEnum.LOG_MAG);
			}
			if (TracePwrUnitsVector == TracePwrUnits.dB)
			{
						AssignTraceMkYlabel("dB",Marker.FormatTypeEnum.LOG_MAG);
			}
			if (TracePwrUnitsVector == TracePwrUnits.mWatt)
			{
						AssignTraceMkYlabel("mW",Marker.FormatTypeEnum.PHASE);
			}
			if (TracePwrUnitsVector == TracePwrUnits.Watt)
			{
						AssignTraceMkYlabel("W",Marker.FormatTypeEnum.PHASE);
			}
            return 0;
        }


        /// <summary>
        /// Builds the trace menu. Units and Scale are always shown; Offset, reference level, Mem to
        /// REF and ABS/REL appear only for the USB power meter and are blank otherwise.
        /// </summary>
        void LoadMenuTrace(int SelectedParameter)
        {
            labelMM.Text = resourceManager.GetString("MENU_TRACE");

			CurrentMenu = new Menu(resourceManager.GetString("Units"), GetFormatName(TracePwrUnitsVector),
                                            resourceManager.GetString("Scale_low"), "",
                                            PMselect==USB_POWERMETER?resourceManager.GetString("Offset"):"", PMselect == USB_POWERMETER ? OffsetPWR.UiVal.ToString("0.00") + "dB" : "",
											PMselect==USB_POWERMETER?resourceManager.GetString("REFSettings"):"", PMselect == USB_POWERMETER ? Relative.UiVal.ToString("0.00") + "dBm" : "",
											PMselect==USB_POWERMETER? resourceManager.GetString("MemToREF"):"", "",
                                            PMselect == USB_POWERMETER ? resourceManager.GetString("ABS_REL") : "", PMselect == USB_POWERMETER ? RelativeEnabled ? "REL" : "ABS" : "",
                                            MenuTraceButton, MenuTraceButton, MenuTraceButton,
                                            MenuTraceButton, MenuTraceButton, MenuTraceButton, Fnull, Fnull,
                                            Fnull, Fnull, Fnull, Fnull,
                                            Fnull, Fnull, Fnull, Fnull);
            SelectedMenu = MenuList.TRACE;

            LoadMenu(CurrentMenu);

            ClearButtonUnderline();

            lblParamName.Text = "";
            txtParamEdit.Text = "";

            // With 0 MenuTraceButton matches no case and only selects the editor and refreshes the
            // offset label.
            MenuTraceButton(SelectedParameter);
            lblParamName.Focus();
        }


        /// <summary>
        /// Handles the trace-menu buttons and always ends by refreshing the offset label, so it
        /// matches OffsetPWR, Relative and RelativeEnabled.
        /// </summary>
        int MenuTraceButton(int SelectedParameter)
        {
            SelectedButton = SelectedParameter;
            this.ActiveControl = txtParamEdit;

            switch (SelectedParameter)
            {
				// Buttons 1 and 2 open the unit and scale submenus. The scale menu opens with
				// reference level editing wired.
				case 1: LoadMenuFormat(1);
						
						
					break;
                case 2:
					LoadMenuScale(1);
					break;
				// Offset and the relative reference share the OffsetParamUp and OffsetParamDown
				// arrow handlers, but each has its own Enter and knob handlers.
				case 3: {
						   if (PMselect == USB_POWERMETER)
						   {
							   lblParamName.Text = resourceManager.GetString("Offset");
							   txtParamEdit.Text = string.Format(STR_OFF, OffsetPWR.UiVal.ToString("0.00"));
							   CurrentMenu.EnterFunction = SetLevelOffset;
							   CurrentMenu.KnobFunction = SetOffsetIncr;
							   CurrentMenu.UpArrFunction = OffsetParamUp;
							   CurrentMenu.DownArrFunction = OffsetParamDown;
							   SetButtonUnderline(SelectedParameter);
						   }
					   }
					   break;
                case 4: 
					{
						   if (PMselect == USB_POWERMETER)
						   {
							   lblParamName.Text = resourceManager.GetString("Relative");
							   txtParamEdit.Text = string.Format(STR_OFF, Relative.UiVal.ToString("0.00"));
							   CurrentMenu.EnterFunction = SetLevelREF;
							   CurrentMenu.KnobFunction = SetORelativeIncr;
							   CurrentMenu.UpArrFunction = OffsetParamUp;
							   CurrentMenu.DownArrFunction = OffsetParamDown;
							   SetButtonUnderline(SelectedParameter);
						   }
					   }
					   break;
                case 5: 
					{
						
						if (PMselect == USB_POWERMETER)
						{
							lblParamName.Text = resourceManager.GetString("Relative");
							// Mem to REF takes the last plotted sample as the relative reference.
							Relative.UiVal = plotterPM.Ydata[PlotPointN - 1];
							// The rebuild shows the new reference in the menu, but it clears both
							// editor fields. That is why the text is written again after it.
							LoadMenuTrace(0);
							txtParamEdit.Text = string.Format(STR_OFF,Relative.UiVal.ToString("0.00"));
							SetButtonUnderline(SelectedParameter);
						}
					}
					break;
		        // Switches between ABS and REL display. REL uses dB units (index 3) and ABS uses
		        // dBm (index 0). The plot, unit text, menu and marker labels are then updated to
		        // match.
		        case 6:{
						   if (PMselect == USB_POWERMETER)
						   {
							   if (RelativeEnabled)
							   {
								   RelativeEnabled = false;
								   TracePwrUnitsVector = GetTraceFormat(0);

							   }else
							   {
								   RelativeEnabled = true;
								   TracePwrUnitsVector = GetTraceFormat(3);
		
							   }
							   InitPlot();
							   switch (TracePwrUnitsVector)
							   {
							   	case TracePwrUnits.dBm : DisplayMeasUnitsCb("dBm");break;
							   	case TracePwrUnits.mWatt : DisplayMeasUnitsCb("mW"); break;
							   	case TracePwrUnits.dB : DisplayMeasUnitsCb("dB");break;
							   	case TracePwrUnits.Watt : DisplayMeasUnitsCb("W");break;
							   
							   }

							   	SetButtonUnderline(SelectedParameter);

							   LoadMenuTrace(0);

							   if (TracePwrUnitsVector == TracePwrUnits.dBm)
							   {
							   			AssignTraceMkYlabel("dBm",Marker.FormatTypeEnum.LOG_MAG);
							   }
							   if (TracePwrUnitsVector == TracePwrUnits.dB)
							   {
							   			AssignTraceMkYlabel("dB",Marker.FormatTypeEnum.LOG_MAG);
							   }
							   if (TracePwrUnitsVector == TracePwrUnits.mWatt)
							   {
							   			AssignTraceMkYlabel("mW",Marker.FormatTypeEnum.PHASE);
							   }
							   if (TracePwrUnitsVector == TracePwrUnits.Watt)
							   {
							   			AssignTraceMkYlabel("W",Marker.FormatTypeEnum.PHASE);
							   }
						   }
					   }
					   break;
                default: break;
            }

			if (txtParamEdit.SelectionLength == 0)
			{
				txtParamEdit.SelectAll();
			}
			UpdateOffsetLbl();
            return 0;
        }


        /// <summary>
        /// Shows the offset with two decimals followed by the mode, e.g. an offset of 1.5 without
        /// REL gives "Offset: 1.50dB, ABS". In REL mode the formatted reference level is appended
        /// instead of ABS.
        /// </summary>
        void UpdateOffsetLbl()
        {
			lblTxt.Text = String.Format("Offset: {0}dB", OffsetPWR.UiVal.ToString("0.00")) + (RelativeEnabled ? ", REL " + string.Format(STR_OFF,Relative.UiVal.ToString("0.00")) : ", ABS");
        }
        
    }
}
