/*
 * Drives the power-meter trace display: it formats power readings, places markers and builds their
 * labels, sizes and rescales the plotter, handles mouse zoom and drag-to-pan, loads and saves the
 * timing presets, and wires the six soft-key buttons. The methods share state through
 * plotterPM.Ydata, which InitPlot replaces with a new zeroed array, so every caller calls
 * InitPlotCb before copying samples in and then calls SetMksInMainLoop and RefreshPlotCb. Marker
 * indices are relative to the visible window, and Period_Continue (milliseconds per point) turns
 * them into times. The zoom paths call UpdateMkFreqIdx before PlotPointN changes, and ResetZoom
 * calls RiposizionaMK before going back to the full width.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using FTD2XX_NET;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Microsoft.Reporting.WinForms;

namespace USBpm
{
	public partial class Form1 : System.Windows.Forms.Form
    {
        //--------------------------------------------------------------------------------------
		// private functions
        //--------------------------------------------------------------------------------------

        //--------------------------------------------------------------------------------------
		private string CalculatePowerWatt(ref double Pwr)
		{
			// Picks a label or formatted number for the current units, and dBm or any other unit
			// gives an empty string. In Watt mode the LOW/HIGH thresholds are tested before the
			// value is divided by 1000, and the caller sees that division through the ref
			// parameter. Example: 2500 in Watt mode passes both tests, becomes 2.5 and is
			// formatted with AMPL_WATT_FORMAT.
			string str = "";

			if (this.TracePwrUnitsVector == TracePwrUnits.mWatt)
			{
				// The mW tests run in this order, so a value is LOW below 0.0001, HIGH above
				// 32000, uses the first format above 0.1, and uses the second format for anything
				// in between.
				if (Pwr < 0.0001)
				{
					str = "LOW";
				}
				else if (Pwr > 32000.0)
				{
					str = "HIGH";
				}
				else if (Pwr > 0.1)
				{
					str = Pwr.ToString(AMPL_MWATT1_FORMAT);
				}
				else
				{
					str = Pwr.ToString(AMPL_MWATT2_FORMAT);
				}
			}
			else if (this.TracePwrUnitsVector == TracePwrUnits.Watt)
			{
				// Every Watt branch, including LOW and HIGH, divides by 1000, so the ref value is
				// scaled the same way whatever label is chosen.
				if (Pwr < 0.1)
				{
					str = "LOW";
					Pwr /= 1000.0;
				}
				else if (Pwr > 32000.0)
				{
					str = "HIGH";
					Pwr /= 1000.0;
				}
				else
				{
					Pwr /= 1000.0;
					str = Pwr.ToString(AMPL_WATT_FORMAT);
				}
			}

			return str;
		}
        //--------------------------------------------------------------------------------------
        private void AddPowerWatt(ref double Pwr)
		{
			// Pwr is passed by ref, so in Watt mode the caller's variable comes back divided by
			// 1000.
			string meas = this.CalculatePowerWatt(ref Pwr);

            DisplayMeasCb(meas);

		}

        //--------------------------------------------------------------------------------------

        public void FindMinMK(int MKselect)
		{
			// A linear scan with strict '<', so on a tie the first index wins: Ydata {3,1,1} gives
			// index 1. An empty Ydata throws on this read.
			double min = this.plotterPM.Ydata[0];
			int idxmin = 0;
			for (int i = 0; i < this.plotterPM.Ydata.Length; i++)
			{
				if (this.plotterPM.Ydata[i] < min)
				{
					min = this.plotterPM.Ydata[i];

					idxmin = i;
				}
			}
			// Sets the marker's point index and copies the minimum into AbscissaValue, not
			// OrdinateValue.
			this.markers[MKselect].FreqVectorIdx.UiVal = idxmin;
			this.markers[MKselect].AbscissaValue = this.plotterPM.Ydata[idxmin];
		}

		/// <summary>
		/// Mirror of FindMinMK using strict '&gt;', so the first of equal maxima is kept: {2,5,5}
		/// gives index 1.
		/// </summary>
		public void FindMaxMK(int MKselect)
		{
			double max = this.plotterPM.Ydata[0];
			int idxmax = 0;
			for (int i = 0; i < this.plotterPM.Ydata.Length; i++)
			{
				if (this.plotterPM.Ydata[i] > max)
				{
					max = this.plotterPM.Ydata[i];

					idxmax = i;
				}
			}
			this.markers[MKselect].FreqVectorIdx.UiVal = idxmax;
			this.markers[MKselect].AbscissaValue = this.plotterPM.Ydata[idxmax];
		}

        /// <summary>
        /// Marker 0 is the reference that GenerateMkString measures deltas from, so it reports an
        /// empty state instead of On/Off.
        /// </summary>
        private string GetDeltaState(int mk)
        {
            string str;

            if (mk == 0)
            {
                str = "";
            }
            else if (this.markers[mk].DeltaEnable)
            {
                str = "On";
            }
            else
            {
                str = "Off";
            }

            return str;
        }

        private string GetMaxMinState(int mk)
        {
            string str;

            // MaxMinEnable is read as 0 = Off and 1 = Min, and any other value shows Max.
            // SetMksInMainLoop only searches on exactly 1 or 2.
            if (markers[mk].MaxMinEnable == 0)
            {
                str = "Off";
            }
            else if (markers[mk].MaxMinEnable == 1)
            {
                str = "Min";
            }
            else
            {
                str = "Max";
            }

            return str;
        }

        private string GetTrackState(int mk)
        {
            string str;
            // Shows only the TrackEnable flag as On or Off.
            if (markers[mk].TrackEnable)
            {
                str = "On";
            }
            else
            {
                str = "Off";
            }
            return str;
        }

        private void SetMksInMainLoop()
        {
            // Runs for every marker that is enabled or selected. With tracking on, the marker
            // first jumps to the trace minimum (1) or maximum (2), then takes its Y value from the
            // current index.
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {

                if(markers[i].Selected || markers[i].Enabled)
                {
                    if (this.markers[i].MaxMinEnable == 1 && markers[i].TrackEnable)
                    {
                        FindMinMK(i);
                    }
                    if (this.markers[i].MaxMinEnable == 2 && markers[i].TrackEnable)
                    {
                        FindMaxMK(i);
                    }
                    // An index outside the current Ydata leaves the previous OrdinateValue and
                    // DisplayString unchanged.
                    if (this.markers[i].FreqVectorIdx.UiVal >= 0 && this.markers[i].FreqVectorIdx.UiVal < this.plotterPM.Ydata.Length)
                    {
                        this.markers[i].OrdinateValue.Real = this.plotterPM.Ydata[this.markers[i].FreqVectorIdx.UiVal];
                        this.markers[i].DisplayString = this.GenerateMkString(i);
                    }
                }     
            }
        }

		/// <summary>
		/// Restituisce la stringa del markers da stampare sulla finestra del grafico
		/// numero Marker (mk_s)
		/// frequenza Marker (f_m)
		/// coordinata asse Y
		/// </summary>
		/// <param name="MkIdx"></param>
		/// <returns></returns>
		private string GenerateMkString(int MkIdx)
		{
			// Builds either an absolute label (time of the point plus level) or, for a non-zero
			// marker with DeltaEnable, the level plus time and level differences from marker 0.
			// Marker numbers are shown 1-based.
			string str = "";
			Marker pMk = this.markers[MkIdx];
			string Mk_s = "Mk";
			double DeltaY = 0;
			double DeltaX = 0;

			if (this.markers[MkIdx].Selected)
			{
				// The leading '*' marks the selected marker in the label.
				Mk_s = "*Mk";
			}

			if (this.markers[MkIdx].DeltaEnable && MkIdx != 0)
			{
				// The time delta is the point distance times Period_Continue. Example: 2 ms per
				// point, marker 0 at index 10 and this marker at 25 gives |2 × (10 − 25)| = 30.
				DeltaX = Math.Abs(this.Period_Continue * (this.markers[0].FreqVectorIdx.UiVal - pMk.FreqVectorIdx.UiVal));
				// Both deltas are absolute values, so the label never shows which marker is higher
				// or later.
				DeltaY = Math.Abs(this.markers[0].OrdinateValue.Real - pMk.OrdinateValue.Real);
				str = string.Format("{0,3}{1,1} {2,8} D:{3,6};{4,8}", Mk_s, (MkIdx + 1).ToString(), FormatMkMeasString(pMk.OrdinateValue.Real, pMk.OrdinateUnit), string.Format(STR_FMT__PERIODSAMPLE, DeltaX), FormatMkMeasString(DeltaY, pMk.OrdinateUnit));
			}
            else
            {
                str = string.Format("{0,3}{1,1} {2,5} {3,8}", Mk_s, (MkIdx + 1).ToString(), string.Format(STR_FMT__PERIODSAMPLE, Math.Abs(this.Period_Continue * pMk.FreqVectorIdx.UiVal)), FormatMkMeasString(pMk.OrdinateValue.Real, pMk.OrdinateUnit));
            }

			return str;
		}

		private static string FormatMkMeasString(double val, string UnitsVal)
		{
			// The unit string is appended directly after the number, with no space.
			return val.ToString(AMPL_FORMAT_MARKER) + UnitsVal;
		}

		private void InitPlotCb()
		{
			// Calls from a non-UI thread are marshalled with a synchronous Invoke onto the form's
			// thread. Any exception from Invoke is discarded, so in that case the plot is simply
			// not rebuilt.
			if (this.plotterPM.InvokeRequired)
			{
				PlotDel method = new PlotDel(InitPlotCb);
				try
				{
					Invoke(method, new object[0]);
				}
				catch (Exception)
				{
				}
			}
			else
			{
				InitPlot();
			}
		}

		private static BasicCplx[] CreateBasicCplxArray(int ArrayLength)
		{
			// Each element is a separate BasicCplx(0, 0) instance, not a shared reference.
			var Array = new BasicCplx[ArrayLength];

			for (int i = 0; i < ArrayLength; i++)
			{
				Array[i] = new BasicCplx(0.0, 0.0);
			}
			return Array;
		}

		private void ReinitPlot()
		{
			// Returns to the full, unzoomed window of NPOINT points. PlotPointN must be set before
			// CalculatePeriodSampling, because that method uses it for the time span.
			this.StartPointZoom = 0;
			this.PlotPointN = NPOINT;
			this.CalculatePeriodSampling();
			this.InitPlotCb();
		}

		private void InitPlot()
		{
			// New arrays replace the old ones, so any trace data is lost and Ydata starts at
			// zeros. Callers copy samples in after this runs.
			this.plotterPM.Xdata = new double[this.PlotPointN];
			this.plotterPM.Ydata = new double[this.PlotPointN];

			// Reference level, scale and reference position are stored per unit, and
			// GetTraceMeasId chooses the set that matches the current units.
			int TraceMeasId = this.GetTraceMeasId(this.TracePwrUnitsVector);

			for (int i = 0; i < this.PlotPointN; i++)
			{
				// X values are plain point indices 0 to PlotPointN − 1. Times come from
				// msPointPeriod and Period_Continue.
				this.plotterPM.Xdata[i] = i;
			}
			this.plotterPM.XStart = 0;
			this.plotterPM.XStop = this.PlotPointN - 1;

			this.plotterPM.RefLevel = this.RefLevel[TraceMeasId].UiVal;
			this.plotterPM.PointPerDiv = this.PointPerDiv[TraceMeasId].UiVal;
			this.plotterPM.RefPosition = this.RefPosition[TraceMeasId].UiVal;
			this.plotterPM.DataFormat = this.TracePwrUnitsVector;

			this.plotterPM.RedrawGrid();

			// Clears the counter and sets the three stored power values to −1001 each time the
			// plot is rebuilt.
			this.CntAddPwr = 0;
			this.PWRminOld = -1001;
			this.PWRavgOld = -1001;
			this.PWRmaxOld = -1001;

			this.plotterPM.InitData();
			this.plotterPM.Refresh();
		}

		private string GetTraceFormatUnit(TracePwrUnits units)
		{
			string ret = "";
			// Units other than dBm, mW and W give an empty string.
			switch (units)
			{
				case TracePwrUnits.dBm:
					{
						ret = "[dBm]";
						break;
					}
				case TracePwrUnits.mWatt:
					{
						ret = "[mW]";
						break;
					}
				case TracePwrUnits.Watt:
					{
						ret = "[W]";
						break;
					}
			}
			return ret;
		}

		private void CalculatePeriodSampling()
		{
			// Evaluated as NSample / Freq × 1000, the milliseconds covered by one plotted point.
			// Example: 200 samples at 100000 Hz gives 2 ms per point.
			this.Period_Continue = 1.0 / this.Freq_Sampling_Continue * this.NSample_Continue * 1000.0;

			this.plotterPM.msPointPeriod = this.Period_Continue;

			// The span between the first and last point, truncated to whole milliseconds. Example:
			// 1000 points at 2 ms gives 1998.
			int PeriodGraph = (int)((this.PlotPointN - 1) * this.Period_Continue);

			this.CalcPeriod(PeriodGraph);
		}

		private void CalcPeriod(int PeriodGraph)
		{
			// min and sec split the span for the minutes label. Example: 125000 ms gives 125 s, so
			// min = 2 and sec = 5.
			double PeriodGsec = PeriodGraph / 1000.0;
			int min = (int)(PeriodGsec / 60.0);
			int sec = (int)(PeriodGsec - min * 60);

			// Below 2 s the label is whole milliseconds, below 60 s it is seconds with one
			// decimal, and above that it is minutes and seconds. Example: 125000 ms gives "2.0min
			// 5s", because "#.0" adds a decimal to the integer minutes.
			if (PeriodGraph < 2000)
			{
				this.plotterPM.stopFreqString = PeriodGraph.ToString() + "ms";
			}
			else if (PeriodGraph < 60000)
			{
				this.plotterPM.stopFreqString = PeriodGsec.ToString("#.0") + "s";
			}
			else
			{
				this.plotterPM.stopFreqString = min.ToString("#.0") + "min " + sec.ToString() + "s";
			}

			// Period_Continue times (PlotPointN − 1) / NbufferGr, shown as the time per grid
			// division.
			double PeriodDivMs = this.Period_Continue * ((this.PlotPointN - 1) / NbufferGr);

			this.plotterPM.PointDivString = PeriodDivMs.ToString() + "ms/div";
		}

		private void plotterPM_KeyDown(object sender, KeyEventArgs e)
		{
			// Zoom is armed only while the plotter allows zoom, the mode is normal or single and
			// the measuring thread is in AnalyzeTrig. Holding Shift arms it, and any other key
			// press disarms it.
			if (this.plotterPM.ZoomEnabled)
			{
				if (this.ModeWork == MODE_NORMAL || this.ModeWork == MODE_SINGLE)
				{
					if (this.PMThreadCurrentStatus == PMThreadStatus.AnalyzeTrig)
					{
						this.ZoomEnable = e.Shift;
					}
				}
			}
		}

		private void plotterPM_KeyUp(object sender, KeyEventArgs e)
		{
			// Any key release disarms zoom, whichever key it was.
			this.ZoomEnable = false;
		}

        private void plotterPM_MouseDown(object sender, MouseEventArgs e)
		{
			// A left press with zoom armed anchors the zoom rectangle. Without zoom it records the
			// start of a drag, but only if MoveGrEnable is set. A right press always resets the
			// zoom.
			if (e.Button == MouseButtons.Left)
			{
				if (this.ZoomEnable)
				{
					this.plotterPM.DrawZoomRect = true;
					this.plotterPM.StartZoomPoint = e.Location;
				}
				else
				{
					if (this.MoveGrEnable)
					{
						startMoveGR = e.Location;
					}
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				this.ResetZoom();
			}
		}

		private void ResetZoom()
		{
			// RiposizionaMK must run while the markers still hold their window-relative indices
			// and stored absolute positions, before the plot returns to full width.
			this.RiposizionaMK();
			this.ReinitPlot();
			// ReinitPlot already calls InitPlotCb, so the plot is rebuilt twice here.
			this.InitPlotCb();

			int TrigIdx = 0;

			// In normal mode the trace is read from the buffer other than indexMEMtrigbuff, so 0
			// gives 1 and 1 gives 0. Single mode always reads buffer 0.
			if (this.ModeWork == MODE_NORMAL)
			{
				TrigIdx = (this.indexMEMtrigbuff + 1) % 2;
			}

			if (this.ModeWork == MODE_NORMAL || this.ModeWork == MODE_SINGLE)
			{
				if (this.PMThreadCurrentStatus == PMThreadStatus.AnalyzeTrig)
				{
					// After ReinitPlot, PlotPointN equals NPOINT, so the start of the stored
					// trigger plot is copied back unshifted.
					for (int i = 0; i < this.PlotPointN; i++)
					{
						this.plotterPM.Ydata[i] = this.TrigPlotBuffer[TrigIdx][i];
					}
				}
			}
			this.RefreshPlotCb();
			// The pan offset is cleared only after the refresh, so the next drag starts from the
			// unshifted trace.
			this.StartPoint = 0;
		}

        private void plotterPM_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{

				// A zoom rectangle ends on the release point. CalculateNewGraphZoom returns 1 both
				// when the band is too narrow and when it fails, and both cases show the same
				// message.
				if (this.ZoomEnable == true && this.plotterPM.DrawZoomRect == true)
				{
					this.plotterPM.Refresh();
					this.ZoomEnable = false;
					this.plotterPM.DrawZoomRect = false;
					this.plotterPM.StopZoomPoint = e.Location;
					if (this.CalculateNewGraphZoom() == 1)
					{
						MessageBox.Show("Zoom limit reached!", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
				}
				else if (MoveGrEnable)
				{
					stopMoveGR = e.Location;

					// Turns the drag distance in pixels into points across the plot width.
					// Example: 500 points over 400 px and an 80 px drag gives 100 points.
					double PixelOnX = Math.Abs(startMoveGR.X - stopMoveGR.X);
					double bound_right = plotterPM.bound_right;
					double BorderLeft = plotterPM.BorderLeft;

					double points = bound_right - BorderLeft;
					int PointsToMove = (int)((PlotPointN * PixelOnX) / points);

					// Dragging right makes the shift negative, so the window moves toward earlier
					// samples.
					if (startMoveGR.X < stopMoveGR.X)
					{
						PointsToMove = -PointsToMove;
					}

					MoveGraph(PointsToMove);
				}
			}
		}

		private void MoveGraph(int PointToMove)
		{
			try
			{
				// A zero shift changes nothing and skips the redraw.
				if (PointToMove != 0)
				{
					// StartPoint keeps a running total of the shifts, and the loop below removes
					// this step's shift again if the shifted window cannot be filled.
					StartPoint += PointToMove;

					while (true)
					{
						// Ydata is reallocated on each pass, so any point not written below stays
						// at zero.
						InitPlotCb();

						int index;
						int TrigIdx = 0;

						if (ModeWork == MODE_NORMAL)
						{
							TrigIdx = (indexMEMtrigbuff + 1) % 2;
						}

						int point_trig = TrigPnt_event[TrigIdx];

						double value;
						bool completed = true;

						// Panning reads raw samples around the trigger point only when the trigger
						// sits beyond one screen of points. Otherwise the stored trigger plot is
						// shown as it is.
						if (point_trig > PlotPointN)
						{
                            for (int i = 0; i < PlotPointN; i++)
                            {
                                // mouse drag event: data points are moved left or right of the graph => recalculate the spectrogram data
                                index = point_trig - ((NPOINT - this.PlotPointN) / 2) - PlotPointN + this.StartPoint + i;

                                if (StartPoint < 0)
                                {
                                    if (index >= 0 && index < TrigMEMbuffer[TrigIdx].Length)
                                    {
                                        value = TrigMEMbuffer[TrigIdx][index];

                                        // Raw samples are stored in dBm and are converted point by
                                        // point to the current unit. dBm values are copied as they
                                        // are.
                                        if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                                        {
                                            value = ConvertTomW(TrigMEMbuffer[TrigIdx][index]);
                                        }
                                        else if (TracePwrUnitsVector == TracePwrUnits.Watt)
                                        {
                                            value = ConvertToW(TrigMEMbuffer[TrigIdx][index]);
                                        }

                                        plotterPM.Ydata[i] = value;
                                    }
                                    else if (index < 0)
                                    {
                                        // A negative index wraps to the end of the ring buffer,
                                        // whose last written slot is Length - 2.
                                        index = TrigMEMbuffer[TrigIdx].Length - 1 + index;

                                        // A wrapped index that falls below the trigger point
                                        // counts as unfilled, and the pass is abandoned.
                                        if (index < point_trig)
                                        {
                                            completed = false;
                                            break;
                                        }

                                        value = TrigMEMbuffer[TrigIdx][index];

                                        if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                                        {
                                            value = ConvertTomW(TrigMEMbuffer[TrigIdx][index]);
                                        }
                                        else if (TracePwrUnitsVector == TracePwrUnits.Watt)
                                        {
                                            value = ConvertToW(TrigMEMbuffer[TrigIdx][index]);
                                        }

                                        plotterPM.Ydata[i] = value;
                                    }
                                }
                                else
                                {
                                    // A non-negative offset may not pass the trigger point, so the
                                    // window is refused once it would run beyond the trigger
                                    // sample.
                                    if (index > point_trig)
                                    {
                                        completed = false;
                                        break;
                                    }

                                    // Negative indices here are skipped and their points stay at
                                    // zero.
                                    if (index >= 0)
                                    {
                                        value = TrigMEMbuffer[TrigIdx][index];

                                        if (TracePwrUnitsVector == TracePwrUnits.mWatt)
                                        {
                                            value = ConvertTomW(TrigMEMbuffer[TrigIdx][index]);
                                        }
                                        else if (TracePwrUnitsVector == TracePwrUnits.Watt)
                                        {
                                            value = ConvertToW(TrigMEMbuffer[TrigIdx][index]);
                                        }

                                        plotterPM.Ydata[i] = value;
                                    }
                                }
                            }
						}
						else
						{
							for (int i = 0; i < PlotPointN; i++)
							{
								plotterPM.Ydata[i] = TrigPlotBuffer[TrigIdx][i];
							}
						}
						if (completed)
						{
							break;
						}
						else
						{
							// The shift is undone and the window is rebuilt. This repeats until a
							// pass completes, so a shift that overruns is pulled back.
							StartPoint -= PointToMove;
						}
					}
					// Marker values are read again from the new trace before the redraw.
					SetMksInMainLoop();
					RefreshPlotCb();
				}
			}

			catch (System.SystemException)
			{
				// Handling of system exceptions generated in the previous section...
			}
		}

		private int CalculateStaticGraphZoom(int NEW_PlotPointN)
		{
			try
			{
				// The requested width is clamped to the range 7 to NPOINT, and an unchanged width
				// returns 0 without touching the plot.
				if (NEW_PlotPointN > NPOINT)
				{
					NEW_PlotPointN = NPOINT;
				}
				else if (NEW_PlotPointN < 7)
				{
					NEW_PlotPointN = 7;
				}

				if (NEW_PlotPointN == this.PlotPointN)
				{
					return 0;
				}

				int TrigIdx = 0;

				if (ModeWork == MODE_NORMAL)
				{
					TrigIdx = (indexMEMtrigbuff + 1) % 2;
				}

				//calcolo di quanto zoomare in sinistra e destra
				int StartPunto = this.StartPointZoom + this.PlotPointN / 2 - NEW_PlotPointN / 2;
				// A window reaching past either end of the capture is moved back inside it.
				StartPunto = Math.Max(0, Math.Min(StartPunto, NPOINT - NEW_PlotPointN));

                // Widths not greater than NbufferGr are refused with 1, before any marker or plot
                // state has changed.
                if (NEW_PlotPointN <= NbufferGr)
                {
                    return 1;
                }

                // Markers are remapped to the new window before PlotPointN takes the new width.
                UpdateMkFreqIdx(StartPunto, NEW_PlotPointN);
                PlotPointN = NEW_PlotPointN;

                int PeriodGraph = (int)((PlotPointN - 1) * Period_Continue);
                CalcPeriod(PeriodGraph);

                InitPlotCb();

				if (ModeWork == MODE_NORMAL || ModeWork == MODE_SINGLE)
				{
					if (this.PMThreadCurrentStatus == PMThreadStatus.AnalyzeTrig)
					{
						for (int i = 0; i < this.PlotPointN; i++)
						{
							// Copies the visible slice of the stored trigger plot. The clamp above
							// keeps i + StartPunto below NPOINT.
							this.plotterPM.Ydata[i] = this.TrigPlotBuffer[TrigIdx][i + StartPunto];
						}
					}
				}

				// StartPointZoom is stored so that the next zoom measures its offset from this
				// window.
				this.StartPointZoom = StartPunto;

				this.SetMksInMainLoop();

                RefreshPlotCb();

				return 0;
			}
			catch (System.SystemException)
			{
				// Handling of system exceptions generated in the previous section...
				return 1;
			}
		}

		private int CalculateNewGraphZoom()
		{
			try
			{
				// The same buffer choice as ResetZoom: in normal mode the buffer not at
				// indexMEMtrigbuff is read.
				int TrigIdx = 0;

				if (ModeWork == MODE_NORMAL)
				{
					TrigIdx = (indexMEMtrigbuff + 1) % 2;
				}

				double bound_right = plotterPM.bound_right;
				double BorderLeft = plotterPM.BorderLeft;

				//calcolo quanto zoomare in percentuale rispetto all'area totale del grafico
				double points = bound_right - BorderLeft;
				double NewPointN = Math.Abs(plotterPM.StopZoomPoint.X - plotterPM.StartZoomPoint.X);
				// The rectangle's pixel width, as a share of the plot width, sets the new point
				// count. Example: a 100 px band on a 400 px plot of 1000 points gives 250.
				int NEW_PlotPointN = (int)((PlotPointN * NewPointN) / points);

				int mZoom = 0;
				// The band's left edge is used whichever way the rectangle was drawn.
				if (plotterPM.StopZoomPoint.X < plotterPM.StartZoomPoint.X)
				{
					mZoom = plotterPM.StopZoomPoint.X - plotterPM.BorderLeft;
				}
				else
				{
					mZoom = plotterPM.StartZoomPoint.X - plotterPM.BorderLeft;
				}

				//calcolo di quanto zoomare in sinistra e destra
				int StartPunto = this.StartPointZoom + (int)(this.PlotPointN / points * mZoom);

                // A band reaching past either end of the capture is moved back inside it.
                NEW_PlotPointN = Math.Min(NEW_PlotPointN, NPOINT);
                StartPunto = Math.Max(0, Math.Min(StartPunto, NPOINT - NEW_PlotPointN));

                // Returns 1 when the band is no wider than NbufferGr points, and the caller shows
                // the zoom-limit message.
                if (NEW_PlotPointN <= NbufferGr)
                {
                    return 1;
                }

                // Same order as CalculateStaticGraphZoom: markers are remapped first, then the
                // width, time labels and plot arrays are updated.
                UpdateMkFreqIdx(StartPunto, NEW_PlotPointN);
                PlotPointN = NEW_PlotPointN;

                int PeriodGraph = (int)((PlotPointN - 1) * Period_Continue);
                CalcPeriod(PeriodGraph);

                InitPlotCb();

				if (ModeWork == MODE_NORMAL || ModeWork == MODE_SINGLE)
				{
					if (this.PMThreadCurrentStatus == PMThreadStatus.AnalyzeTrig)
					{
						for (int i = 0; i < this.PlotPointN; i++)
						{
							// Copies the zoomed slice out of the stored trigger plot.
							this.plotterPM.Ydata[i] = this.TrigPlotBuffer[TrigIdx][i + StartPunto];
						}
					}
				}
				
                // Recorded so that a nested zoom adds its offset to this window's start.
                StartPointZoom = StartPunto;

                SetMksInMainLoop();

                RefreshPlotCb();

				return 0;
			}
			catch (System.SystemException)
			{
				// Handling of system exceptions generated in the previous section...
				return 1;
			}
		}

		private void plotterPM_MouseEnter(object sender, EventArgs e)
		{
			// Focuses the plotter on hover so that its KeyDown and KeyUp handlers receive the
			// Shift key.
			this.ActiveControl = this.plotterPM;
		}

        private void plotterPM_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.ZoomEnable)
            {
                // Moves the rectangle's far corner while zoom is armed, including before a button
                // has been pressed.
                this.plotterPM.StopZoomPoint = e.Location;
            }
        }

        private void plotterPM_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the plot disarms zoom. A rectangle already started keeps DrawZoomRect until
            // the next MouseUp.
            this.ZoomEnable = false;
        }

		

		/// <summary>
		/// A missing or unreadable preset file is replaced by the default file and then read again,
		/// once: if saving also fails, the presets stay as they are.
		/// </summary>
		private void LoadPresetUSB_PM(bool saveDefaults = true)
		{
			// Each preset i is read from the keys Label{i}, Freq{i} and Ncamp{i}, and the arrays
			// are sized from NPreset.
			string fname = Path.Combine(SettingsDirName, "PresetPM.xml");
			try
			{
				Xmlconfig xmlconfig = new Xmlconfig(fname, false);
				this.NPreset = xmlconfig.Settings["NPreset"].intValue;
				PresetNAME = new string[NPreset];
				PresetFREQ = new int[NPreset];
				PresetCAMPIONI = new int[NPreset];
				string str;
				for (int i = 0; i < NPreset; i++)
				{
					str = "Label" + i.ToString();
					this.PresetNAME[i] = xmlconfig.Settings[str].Value;
					str = "Freq" + i.ToString();
					this.PresetFREQ[i] = xmlconfig.Settings[str].intValue;
					str = "Ncamp" + i.ToString();
					this.PresetCAMPIONI[i] = xmlconfig.Settings[str].intValue;
				}

				// Presets are shown three per page, so the page count rounds up: 9 presets give 3
				// pages and 10 give 4.
				int quoz = NPreset / 3;
				int ncol = NPreset - quoz * 3;

				if (ncol > 0)
				{
					this.TotPagePreset = NPreset / 3 + 1;
				}
				else
				{
					this.TotPagePreset = NPreset / 3;
				}
			}
			catch (System.Exception)
			{
				// The retry passes false, so a default file that still cannot be read ends the
				// attempt without looping.
				if (saveDefaults)
				{
					SavePresetUSB_PM();
					LoadPresetUSB_PM(false);
				}
			}
		}

		private void SavePresetUSB_PM()
		{
			string fname = Path.Combine(SettingsDirName, "PresetPM.xml");
			try
			{
				// Writes nine presets. Each label equals Ncamp / Freq, the time per plotted point
				// computed by CalculatePeriodSampling. Example: 1000 samples at 10000 Hz gives 100
				// ms.
				Xmlconfig xmlconfig = new Xmlconfig(fname, true);
				xmlconfig.Settings["NPreset"].intValue = 9;
				xmlconfig.Settings["Label0"].Value = "2ms";
				xmlconfig.Settings["Freq0"].intValue = 100000;
				xmlconfig.Settings["Ncamp0"].intValue = 200;
				xmlconfig.Settings["Label1"].Value = "5ms";
                xmlconfig.Settings["Freq1"].intValue = 100000;
                xmlconfig.Settings["Ncamp1"].intValue = 500;
                xmlconfig.Settings["Label2"].Value = "10ms";
                xmlconfig.Settings["Freq2"].intValue = 100000;
                xmlconfig.Settings["Ncamp2"].intValue = 1000;
                xmlconfig.Settings["Label3"].Value = "20ms";
                xmlconfig.Settings["Freq3"].intValue = 50000;
                xmlconfig.Settings["Ncamp3"].intValue = 1000;
                xmlconfig.Settings["Label4"].Value = "50ms";
                xmlconfig.Settings["Freq4"].intValue = 20000;
                xmlconfig.Settings["Ncamp4"].intValue = 1000;
                xmlconfig.Settings["Label5"].Value = "100ms";
                xmlconfig.Settings["Freq5"].intValue = 10000;
                xmlconfig.Settings["Ncamp5"].intValue = 1000;
                xmlconfig.Settings["Label6"].Value = "200ms";
                xmlconfig.Settings["Freq6"].intValue = 5000;
                xmlconfig.Settings["Ncamp6"].intValue = 1000;
                xmlconfig.Settings["Label7"].Value = "500ms";
                xmlconfig.Settings["Freq7"].intValue = 1000;
                xmlconfig.Settings["Ncamp7"].intValue = 500;
                xmlconfig.Settings["Label8"].Value = "1s";
                xmlconfig.Settings["Freq8"].intValue = 1000;
                xmlconfig.Settings["Ncamp8"].intValue = 1000;
                xmlconfig.Save(fname);
			}
			catch (System.Exception exc)
			{
				// Handling of generic exceptions generated in the previous section...
				string cadena = string.Format("Save Preset PM error:{0}{1}", '\n', exc.Message);
				// Failures are reported to the user but not passed back, so LoadPresetUSB_PM still
				// makes its single retry.
				MessageBox.Show(cadena);
			}
		}

		private void ClearButtonUnderline()
		{
			// Every button takes btn1's font with bold and no underline.
			btn1.Font1 = new Font(btn1.Font1, FontStyle.Bold);
			btn2.Font1 = new Font(btn1.Font1, FontStyle.Bold);
			btn3.Font1 = new Font(btn1.Font1, FontStyle.Bold);
			btn4.Font1 = new Font(btn1.Font1, FontStyle.Bold);
			btn5.Font1 = new Font(btn1.Font1, FontStyle.Bold);
			btn6.Font1 = new Font(btn1.Font1, FontStyle.Bold);
		}

		private void SetButtonUnderline(int buttonNumber)
		{

			// Only the button whose number matches is underlined. A number outside 1 to 6 leaves
			// all six plain bold.
			btn1.Font1 = (buttonNumber == 1) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
			btn2.Font1 = (buttonNumber == 2) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
			btn3.Font1 = (buttonNumber == 3) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
			btn4.Font1 = (buttonNumber == 4) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
			btn5.Font1 = (buttonNumber == 5) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
			btn6.Font1 = (buttonNumber == 6) ? new Font(btn1.Font1, FontStyle.Bold | FontStyle.Underline) : new Font(btn1.Font1, FontStyle.Bold);
		}

		private static void SetGuiItemBackImage(Control GuiItem, string ImgResName)
		{
			// Creates a resource manager on each call and looks the image up by name in the
			// assembly's Resource1 resources.
			ResourceManager rm = new ResourceManager("USBpm.Resource1", Assembly.GetExecutingAssembly());
			GuiItem.BackgroundImage = (Image)rm.GetObject(ImgResName);
		}

		private void LoadMenu(Menu menu)
		{
			// Each button takes two text lines from the menu.
			this.btn1.Text1 = menu.Btn1AStr;
			this.btn1.Text2 = menu.Btn1BStr;
			this.btn2.Text1 = menu.Btn2AStr;
			this.btn2.Text2 = menu.Btn2BStr;
			this.btn3.Text1 = menu.Btn3AStr;
			this.btn3.Text2 = menu.Btn3BStr;
			this.btn4.Text1 = menu.Btn4AStr;
			this.btn4.Text2 = menu.Btn4BStr;
			this.btn5.Text1 = menu.Btn5AStr;
			this.btn5.Text2 = menu.Btn5BStr;
			this.btn6.Text1 = menu.Btn6AStr;
			this.btn6.Text2 = menu.Btn6BStr;


			//Set all menu button images
			if (menu.Btn1ImgResName != "")
			{
				SetGuiItemBackImage(this.btn1, menu.Btn1ImgResName);
			}
			else
			{
				this.btn1.BackgroundImage = null;
			}

			if (menu.Btn2ImgResName != "")
			{
				SetGuiItemBackImage(this.btn2, menu.Btn2ImgResName);
			}
			else
			{
				this.btn2.BackgroundImage = null;
			}

			if (menu.Btn3ImgResName != "")
			{
				SetGuiItemBackImage(this.btn3, menu.Btn3ImgResName);
			}
			else
			{
				this.btn3.BackgroundImage = null;
			}

			if (menu.Btn4ImgResName != "")
			{
				SetGuiItemBackImage(this.btn4, menu.Btn4ImgResName);
			}
			else
			{
				this.btn4.BackgroundImage = null;
			}

			if (menu.Btn5ImgResName != "")
			{
				SetGuiItemBackImage(this.btn5, menu.Btn5ImgResName);
			}
			else
			{
				this.btn5.BackgroundImage = null;
			}

			if (menu.Btn6ImgResName != "")
			{
				SetGuiItemBackImage(this.btn6, menu.Btn6ImgResName);
			}
			else
			{
				this.btn6.BackgroundImage = null;
			}
		}

        private static bool ExtractNumFromString(string input_string, out string out_string)
        {
            // Keeps everything up to and including the last digit, '.' or ',', which strips a
            // trailing unit. Example: "12.5ms" gives "12.5". Leading text is kept, and a string
            // with no such character returns false.
            out_string = "";
            bool ret = false;
            int idx = input_string.LastIndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', ',' });

            if (idx >= 0)
            {
                ret = true;
                out_string = input_string.Substring(0, idx + 1);
            }
            return ret;
        }

        //--------------------------------------------------------------------------------------

        // Defaul Handler
        private int Fnull()
		{
			// Placeholder handlers that do nothing and return 0. Their parameter lists match those
			// of SetMkFreq (double) and SetMkFreqIncr (IncrDirection, double).
			return 0;
		}

		// Defaul Handler
		private int Fnull(int val)
		{
			return 0;
		}

		// Defaul Handler
		private int Fnull(double val)
		{
			return 0;
		}

		// Defaul Handler
		private int Fnull(IncrDirection IncrDir, double IncrCount)
		{
			return 0;
		}

        //--------------------------------------------------------------------------------------
        private void btn1_Click(object sender, EventArgs e)
        {
            // Records the button, then calls the current menu's Btn1Function with the button
            // number. Each of the six button handlers calls Btn1Function in the same way.
            this.SelectedButton = 1;

            this.CurrentMenu.Btn1Function(1);
        }

        //--------------------------------------------------------------------------------------
        private void btn2_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 2;

            this.CurrentMenu.Btn1Function(2);
        }

        //--------------------------------------------------------------------------------------
        private void btn3_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 3;

            this.CurrentMenu.Btn1Function(3);
        }

        //--------------------------------------------------------------------------------------
        private void btn4_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 4;

            this.CurrentMenu.Btn1Function(4);

        }

        //--------------------------------------------------------------------------------------
        private void btn5_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 5;

            this.CurrentMenu.Btn1Function(5);
        }

        //--------------------------------------------------------------------------------------
        private void btn6_Click(object sender, EventArgs e)
        {
            this.SelectedButton = 6;

            this.CurrentMenu.Btn1Function(6);
        }

        //--------------------------------------------------------------------------------------
        private void CreateMarkers()
        {
            // Fills every slot with a new Marker. This must run before any method here reads
            // markers[i].
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                this.markers[i] = new Marker();
            }
        }

        private string GetMarkerState(int markerNumber)
        {
            string strMarkerState = STR_MARKER_OFF;
            // Numbers at or above MARKER_PER_TRACE report off instead of throwing.
            if(markerNumber < MARKER_PER_TRACE)
            {
                if(this.markers[markerNumber].Enabled == true)
                {
                    strMarkerState = STR_MARKER_ON;
                }
            }

            return strMarkerState;
        }

        //--------------------------------------------------------------------------------------
        private int GetSelectedMarker()
        {

            // Returns the first selected index. 0 means either marker 0 or no selection at all.
            for (int j = 0; j < MARKER_PER_TRACE; j++)
            {
                if (this.markers[j].Selected == true)
                {
                    return j;
                }
            }

            return 0;
        }

        //--------------------------------------------------------------------------------------
        private void DeselectAllMarkers()
        {
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                this.markers[i].Selected = false;
            }
        }

        //--------------------------------------------------------------------------------------
        private bool AtLeastOneMarkerEnabled()
        {
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                if (this.markers[i].Enabled == true)
                {
                    return true;
                }
            }
            return false;
        }

        //--------------------------------------------------------------------------------------
        private bool AllMkOff()
        {
            // Disables and deselects every marker, and always returns false.
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                this.markers[i].Enabled = false;
            }

            this.DeselectAllMarkers();

            return false;
        }

        //--------------------------------------------------------------------------------------
        private int FirstEnabledMarker()
        {
            // Returns 0 when no marker is enabled, the same value as when marker 0 is the first
            // enabled one.
            int ret = 0;

            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                if (this.markers[i].Enabled == true)
                {
                    ret = i;
                    break;
                }
            }

            return ret;
        }

        //--------------------------------------------------------------------------------------
        private bool UpdateMarkersState(int markerNumber)
        {

            // Works as a toggle. An off marker becomes enabled and the only selection. A selected
            // marker is switched off and the selection moves to the first other enabled marker. An
            // enabled but unselected marker becomes the only selection.
            if (this.markers[markerNumber].Enabled == false)
            {
                this.markers[markerNumber].Enabled = true;

                //MK ON disattiva selezione MK precedenti
                this.DeselectAllMarkers();
                this.markers[markerNumber].Selected = true;

            }
            else if (this.markers[markerNumber].Enabled == true && this.markers[markerNumber].Selected == true)

            {
                this.markers[markerNumber].Enabled = false;
                this.markers[markerNumber].Selected = false;
                // SelectedMarker is 1-based, with 0 meaning none, while marker indices are
                // 0-based.
                this.SelectedMarker = 0;

                for (int i = 0; i < MARKER_PER_TRACE; i++)
                {
                    //un altro MK diventa selezionato e selezionabile
                    if (this.markers[i].Enabled == true)
                    {
                        this.markers[i].Selected = true;
                        this.SelectedMarker = i + 1;
                        // Returns false only when the selection has moved to another marker. Every
                        // other path returns true.
                        return false;
                    }

                }
            }
            else if (this.markers[markerNumber].Enabled == true && this.markers[markerNumber].Selected == false)
            {
                //MK accendo e selezione
                this.markers[markerNumber].Enabled = true;

                //MK ON disattiva selezione MK precedenti
                this.DeselectAllMarkers();
                this.markers[markerNumber].Selected = true;
            }
            else
            {
                this.markers[markerNumber].Enabled = false;
                this.DeselectAllMarkers();
                this.markers[markerNumber].Selected = false;
                SelectedMarker = 0;
            }

            return true;
        }

        //--------------------------------------------------------------------------------------
        private void DisplaySelMarkerFreq()
        {
            if (this.SelectedMarker > 0)
            {
                this.lblParamName.Text = string.Format("Mk{0}", this.SelectedMarker);

                // The marker's time is its point index times Period_Continue, truncated. Example:
                // index 37 at 2 ms gives 74.
                int freq = (int)(this.Period_Continue * this.markers[this.SelectedMarker - 1].FreqVectorIdx.UiVal);

                this.txtParamEdit.Text = string.Format(STR_FMT__PERIODSAMPLE, freq.ToString());
            }
        }

        //--------------------------------------------------------------------------------------
        private void UpdateMkFreqIdx(int minX, int point)
        {
            // Converts absolute point indices into indices within the window starting at minX that
            // holds point points. The absolute index is kept in OrdinateValue.Imag, where 0 means
            // none is stored.
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                if(markers[i].Selected || markers[i].Enabled)
                {
                    if (this.markers[i].OrdinateValue.Imag == 0)
                    {
                        // Markers left of the window go to index 0, and markers right of it go to
                        // index point, past the last entry of the window. Neither case stores an
                        // absolute index.
                        if (this.markers[i].FreqVectorIdx.UiVal < minX)
                        {
                            this.markers[i].FreqVectorIdx.UiVal = 0;
                        }
                        else if (this.markers[i].FreqVectorIdx.UiVal > (minX + point))
                        {
                            this.markers[i].FreqVectorIdx.UiVal = point;
                        }
                        else
                        {
                            // Example: a marker at absolute 600 and a window starting at 250
                            // stores 600 and gets index 350.
                            this.markers[i].OrdinateValue.Imag = this.markers[i].FreqVectorIdx.UiVal;
                            this.markers[i].FreqVectorIdx.UiVal = this.markers[i].FreqVectorIdx.UiVal - minX;
                        }
                    }
                    else
                    {
                        // A marker that was already remapped uses its stored absolute index, so
                        // nested zooms do not shift it twice.
                        if (this.markers[i].OrdinateValue.Imag < minX)
                        {
                            this.markers[i].FreqVectorIdx.UiVal = 0;
                        }
                        else if (this.markers[i].OrdinateValue.Imag > (minX + point))
                        {
                            this.markers[i].FreqVectorIdx.UiVal = point;
                        }
                        else
                        {
                            this.markers[i].FreqVectorIdx.UiVal = (int)(this.markers[i].OrdinateValue.Imag - minX);
                        }
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------
        private void RiposizionaMK()
        {
            // Restores the absolute index stored by UpdateMkFreqIdx and sets Imag back to 0, ready
            // for the full-width plot.
            for (int i = 0; i < MARKER_PER_TRACE; i++)
            {
                if(markers[i].Selected || markers[i].Enabled)
                {
                    if (this.markers[i].OrdinateValue.Imag != 0)
                    {
                        this.markers[i].FreqVectorIdx.UiVal = (int)this.markers[i].OrdinateValue.Imag;
                        this.markers[i].OrdinateValue.Imag = 0;
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------------
        private int SetMkFreq(double coeff)
        {
            string str = "";
            double val = 0;

            // The text is read as a time in milliseconds and turned into a point index. Example:
            // "74ms" at 2 ms per point gives index 37. Text that cannot be parsed returns without
            // moving the marker or refocusing the edit box.
            if (ExtractNumFromString(this.txtParamEdit.Text, out str))
            {
                try
                {
                    val = System.Convert.ToDouble(str);
                }
                catch (Exception)
                {
                    return 0;
                }

                // Indexes by SelectedMarker − 1 because SelectedMarker is 1-based.
                markers[SelectedMarker - 1].FreqVectorIdx.UiVal = (int)(val / Period_Continue);
            }
            ActiveControl = txtParamEdit;
            return 0;
        }

        //--------------------------------------------------------------------------------------
        private int SetMkFreqIncr(IncrDirection IncrDir, double IncrCount)
        {
            // Moves the first selected marker (marker 0 if none is selected) by one point, clamped
            // to the range 0 to PlotPointN − 1.
            int selectedMarker = this.GetSelectedMarker();

            if (selectedMarker >= 0)
            {

                if (IncrDir == IncrDirection.Up)
                {
                    markers[selectedMarker].FreqVectorIdx.UiVal = markers[selectedMarker].FreqVectorIdx.UiVal + 1;

                    if (markers[selectedMarker].FreqVectorIdx.UiVal > this.PlotPointN - 1)
                    {
                        markers[selectedMarker].FreqVectorIdx.UiVal = this.PlotPointN - 1;
                    }
                }
                else if (IncrDir == IncrDirection.Down)
                {
                    markers[selectedMarker].FreqVectorIdx.UiVal = markers[selectedMarker].FreqVectorIdx.UiVal - 1;

                    if (markers[selectedMarker].FreqVectorIdx.UiVal < 0)
                    {
                        markers[selectedMarker].FreqVectorIdx.UiVal = 0;
                    }
                }

                // Copies the trace value at the new index into AbscissaValue, then refreshes the
                // marker display.
                markers[selectedMarker].AbscissaValue = this.plotterPM.Ydata[markers[selectedMarker].FreqVectorIdx.UiVal];

                this.LoadMkSelFreqCb(0);
            }
            return 0;
        }

        //--------------------------------------------------------------------------------------
        private int MkFreqUp(double coeff)
        {
            // Steps the marker one point to the right.
            this.SetMkFreqIncr(IncrDirection.Up, 1);
            return 0;
        }

        //--------------------------------------------------------------------------------------
        private int MkFreqDown(double coeff)
        {
            // Steps the marker one point to the left.
            this.SetMkFreqIncr(IncrDirection.Down, 1);
            return 0;
        }
    }
}
