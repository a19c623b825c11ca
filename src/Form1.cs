/*
 * Declares the fixed settings and the mutable state of a Windows Forms power display. Constants
 * set the frequency span and, for each of dBm, mW and W, the limits and defaults for reference
 * level and scale. They also hold the numeric and text formats used to print readings and markers.
 * Fields keep thread, trigger, preset, zoom and marker state next to the form's controls, plus one
 * mcl_pm64.usb_pm and one FTD2XX_NET.FTDI object. Dispose is the only method here; it releases the
 * designer container and then the base Form.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Resources;
using System.Globalization;
using mcl_pm64;
using FTD2XX_NET;
using System.Diagnostics;

namespace USBpm
{
    public partial class Form1 : Form
    {
        #region Constants

        //******************************************************
        private const string Company = "Rensara";
        private const string Version = "01.02";
        //******************************************************

        private const int TRACE_NUMBER = 1;

        /// <summary>
        /// The default equals MaxFreqUSBPM (3000), so it sits at the top of the tighter ceiling and
        /// is inside both frequency ranges.
        /// </summary>
        private const double MeasuringFrequencyDefault = 3000;

        /// <summary>
        /// The overall span is 0.009 to 4000, and MaxFreqUSBPM sets a lower ceiling inside it: a
        /// value such as 3500 passes MaxFreq but exceeds MaxFreqUSBPM.
        /// </summary>
        private const double MinFreq = 0.009;
        private const double MaxFreq = 4000.0;
        private const double MaxFreqUSBPM = 3000;

        /// <summary>
        /// Reference-level limits come in one pair per unit; only dBm allows negatives (-100 to
        /// +100), while mW (0 to 1000) and W (0 to 50) start at zero.
        /// </summary>
        private const double RefLevel_dBm_Min = -100.0;
        private const double RefLevel_dBm_Max = 100.0;

        private const double RefLevel_mW_Min = 0;
        private const double RefLevel_mW_Max = 1000.0;

        private const double RefLevel_W_Min = 0;
        private const double RefLevel_W_Max = 50.0;

        /// <summary>
        /// The dBm default position of 10 sits at the top of this 0..10 range, and the mW and W
        /// defaults of 0 sit at the bottom.
        /// </summary>
        private const double RefPositionMin = 0.0;
        private const double RefPositionMax = 10.0;

        private const double Scale_dBm_Min = 0.1;
        private const double Scale_dBm_Max = 50.0;

        private const double Scale_mW_Min = 0.001;
        private const double Scale_mW_Max = 1000;

        private const double Scale_W_Min = 1.0;
        private const double Scale_W_Max = 5.0;

        private const double RefLevelDefault = 0.0;

        private const double PointPerDiv_dBm_Default = 5.0;
        private const double PointPerDiv_mW_Default = 10.0;
        private const double PointPerDiv_W_Default = 5.0;

        /// <summary>
        /// Each reference-level default lies inside its unit's pair above: 20 within -100..100, 100
        /// within 0..1000, and 0 at the W minimum.
        /// </summary>
        private const double RefLevel_dBm_Default = 20.0;
        private const double RefLevel_mW_Default = 100.0;
        private const double RefLevel_W_Default = 0.0;

        private const double RefPosition_dBm_Default = 10.0;
        private const double RefPosition_mW_Default = 0.0;
        private const double RefPosition_W_Default = 0.0;

        private const double Trig_dBm_Default = -30.0;

        private const double Offset_dBm_Default = 0;

        /// <summary>
        /// Marker state labels; the off state is a single dash rather than a word.
        /// </summary>
        private const string STR_MARKER_ON = "ON";
        private const string STR_MARKER_OFF = "-";
        private const string STR_MARKER_ON_SELECT = "SELECTED";

        /// <summary>
        /// Always prints three decimals with at least one integer digit, so 1500.5 gives "1500.500"
        /// and 0.009 gives "0.009".
        /// </summary>
        private const string FREQ_FORMAT = "###0.000";
        /// <summary>
        /// Keeps three to six decimals, so 0.0091234 rounds to "0.009123" and 2.5 gives "2.500".
        /// </summary>
        private const string FREQ_FORMAT_MARKER = "###0.000###";
        /// <summary>
        /// The three sections (positive;negative;zero) force an explicit sign, so 3.456 gives
        /// "+3.46", -12.3 gives "-12.30", and zero gives "+0.00" rather than "0.00".
        /// </summary>
        private const string AMPL_DB_FORMAT = "+##0.00;-##0.00;+##0.00";
        /// <summary>
        /// The first mW format uses five fixed decimals and the second uses two. The watt format
        /// shows one to three decimals, so 2.5 gives "2.5" and 2.3456 gives "2.346".
        /// </summary>
        private const string AMPL_MWATT2_FORMAT = "0.00000";
        private const string AMPL_MWATT1_FORMAT = "###0.00";
        private const string AMPL_WATT_FORMAT = "#0.0##";



        /// <summary>
        /// One decimal with at least one integer digit, so 12.34 gives "12.3".
        /// </summary>
        private const string TO_STR__FREQSAMPLEING = "###0.0";
        /// <summary>
        /// Same signed three-section pattern as AMPL_DB_FORMAT, so a marker at zero also shows
        /// "+0.00".
        /// </summary>
        private const string AMPL_FORMAT_MARKER = "+##0.00;-##0.00;+##0.00";

        /// <summary>
        /// Composite-format templates whose {0} (and {1} in the trigger text) are filled by
        /// string.Format-style calls; for example, "{0}ms" with 250 yields "250ms".
        /// </summary>
        private const string STR_FMT__FREQSAMPLEING = "{0}KHz";
        private const string STR_FMT__POINTSAMPLE = "{0}pnt";
        private const string STR_FMT__PERIODSAMPLE = "{0}ms";
        private const string STR_FMT__TRIG = "Lev {0}dBm/Dir {1}";

        /// <summary>
        /// A template as well: whatever text fills {0} is followed by "dBm".
        /// </summary>
        private const string STR_OFF = "{0}dBm";


        private const int Change_mW = 990;

        public const string langDef = "ENG";

        //pm
        private const int MINICIRCUIT = 0;
        private const int USB_POWERMETER = 1;

        /// <summary>
        /// The four mode codes are plain ints 0 to 3 with no enum behind them, so the compiler
        /// accepts any other integer in their place.
        /// </summary>
        private const int MODE_READ_PM = 3;
        private const int MODE_CONTINUE = 0;
        private const int MODE_SINGLE = 1;
        private const int MODE_NORMAL = 2;
        /// <summary>
        /// Codes 1, 2 and 3 for minimum, average and maximum; none of them uses 0.
        /// </summary>
        private const int POWERMIN = 1;
        private const int POWERAVG = 2;
        private const int POWERMAX = 3;
        private const int CONSTTimeout = 1000;
        private const int NPOINT = 501;
        private const int NbufferGr = 10;

        private const string SNBASE = "EL3012";

        private const int LEN_SN = 12;
        private const int LEN_SN1 = 13;
        //pm
        #endregion

        #region [MARKER UI] Costanti Parte Marker

        private const int MARKER_PER_TRACE = 8;
        /// <summary>
        /// Indices are zero-based: marker n.1 is 0 and marker n.8 is 7, one less than
        /// MARKER_PER_TRACE.
        /// </summary>
        private const int MARKER_01_INDEX = 0;		// Marker n.1
        private const int MARKER_02_INDEX = 1;		// Marker n.2
        private const int MARKER_03_INDEX = 2;		// Marker n.3
        private const int MARKER_04_INDEX = 3;		// Marker n.4		
        private const int MARKER_05_INDEX = 4;		// Marker n.5
        private const int MARKER_06_INDEX = 5;		// Marker n.6
        private const int MARKER_07_INDEX = 6;		// Marker n.7
        private const int MARKER_08_INDEX = 7;		// Marker n.8

        #endregion

        #region [CMD SchematycNano]
        private const int VNA_CMD_GET_INFO_DEV = 0x10;
        #endregion

        #region Properties

        //pm
        /// <summary>Resource manager for the localized strings</summary>
        public System.Resources.ResourceManager resourceManager;
        /// <summary>Current application language</summary>
        public string language;
        #endregion

        #region Fields

        private bool IsEnUsCulture;
        private CultureInfo curr_Culture;
        private CultureInfo curr_UICulture;
        #region pm
        private bool RunPMThread;
        private Thread PMThread;
        /// <summary>
        /// PMselect and PMThreadCurrentStatus are public, so code outside the form can read or
        /// change them directly.
        /// </summary>
        public int PMselect;
        private int ModeWork;
        private string Versionhw;
        private string SensModel;
        private string SensSN;
        private string VerFW;
        public PMThreadStatus PMThreadCurrentStatus;
        private bool ViewMin;
        private bool ViewMax;
        private bool ViewAVG;
        /// <summary>
        /// Each of the minimum, average and maximum values has a matching ...Old field of the same
        /// type, alongside the CntAddPwr counter.
        /// </summary>
        private double PWRmin;
        private double PWRavg;
        private double PWRmax;
        private double PWRminOld;
        private double PWRavgOld;
        private double PWRmaxOld;
        private int CntAddPwr;
        private bool RelativeEnabled;
        private bool changingCOM;
        private TraceState TraceStateVector;
        private TracePwrUnits TracePwrUnitsVector;
        #endregion
        #endregion

        #region [VAR UI] Parte Autoset

        private bool AutoSetWscale;

        #endregion

        #region [VAR UI] Parte Sampling

        private double Period_Continue;

        #endregion

        #region [VAR UI] Parte Frequency

        private double FreqMeasuringVector;

        #endregion

        #region [VAR UI] Parte Preset

        /// <summary>
        /// PresetNAME, PresetFREQ, PresetCAMPIONI and PresetTimeSamp are parallel arrays with no
        /// initializer, so they are null until assigned, and one preset number indexes all four.
        /// </summary>
        private int NPreset;
        private int TotPagePreset;
        private int PagePreset;
        private string[] PresetNAME;
        private int[] PresetFREQ;
        private int[] PresetCAMPIONI;
        private int[] PresetTimeSamp;

        #endregion

        #region [VAR UI] Parte Trigger


        private IncrDirection TrigDir;
        private bool TriggerFind;
        private int indexMEMtrigbuff;
        private int TrigCounterIndex;
        private double TrigValue;
        #endregion

        #region [VAR UI] Parte Gestione Zoom e Pan dalla Grafica

        private int StartPointZoom;
        private Point startMoveGR;
        private Point stopMoveGR;
        private int StartPoint;

        private bool MoveGrEnable;

        #endregion

        #region [VAR UI] Parte Mode UI
        private bool TrigEvent;

        #endregion
        #region Var USBPM

        mcl_pm64.usb_pm PowerMeter;
        FTD2XX_NET.FTDI myFtdiDevice;
        #endregion

        #region [VAR UI] Parte gestione Clock Time
        System.EventHandler dataReceivedHandler;
        #endregion
        #region Threading
        /// <summary>
        /// evHandle is public and starts null, while _done is explicitly initialised to false.
        /// </summary>
        public EventWaitHandle evHandle;
        bool _done = false;
        #endregion Threading
        #region PM Usb
        /// <summary>
        /// SN_USBPM holds strings, and NumberDeviceUSBPM is an unsigned count, so it cannot go
        /// below zero.
        /// </summary>
        private string[] SN_USBPM;
        private uint NumberDeviceUSBPM;
        #endregion
        private SubCommand GO_command;
        private String SN;
        private int SelectedMarker;

        private bool ZoomEnable;

        private bool WaitReport;

        private Menu CurrentMenu;
        private int SelectedButton;
        private MenuList SelectedMenu;

        private string datalast;

        //pm
        private string SettingsDirName;
        //pm

        #region [UI.begin] Menu Principale UI Q4
        private Label lblMaxPower2;
        private Label lblTxt;
        private Label lblAVGPower2;
        private Label labelLevelBatt;
        private Label lblMinPower2;
        private Label lblMaxPower1;
        private Label lblAVGPower1;
        private PictureBox pictureCharge;
        private Label lblMinPower1;
        private Label label2;
        private Label lblMaxPower;
        private PictureBox pictureBatt;
        private Label lblAVGPower;
        private Label lblMinPower;
        private ToolStripMenuItem gERToolStripMenuItem;
        private Label lblCpu;
        private PictureBox pictureBoxKeyboard;
        private Panel panel2;
        private Label lblSensor;
        private Label lblParamName;
        private TextBox txtParamEdit;
        private ToolStripMenuItem eNGToolStripMenuItem;
        private ToolStripMenuItem eSPToolStripMenuItem;
        private ToolStripMenuItem iTAToolStripMenuItem;
        private ToolStripMenuItem fRAToolStripMenuItem;
        private ToolStripMenuItem cHIToolStripMenuItem;
        private Label labelMode;
        private Label labelMM;
        private Label lblTrigOn;
        private Label lblInfoSampling;
        private Panel panel3;
        private Label lblInfoSampling1;
        private Label lblError;
        private Label label6;
        private Label lblFreq;
        private Label labelInfoFreq;
        private Label labelPWR_text;
        private Label lblUnits;
        private Label lblPower;
        private Panel panel1;
        #region F1-F6 buttons
        private DualFontButton btn1;
        private DualFontButton btn2;
        private DualFontButton btn3;
        private DualFontButton btn4;
        private DualFontButton btn5;
        private DualFontButton btn6;
        #endregion

        private EVRIVEX_PwrPlotterControl plotterPM;


        private MenuStrip menuStrip1;
        private ToolStripMenuItem modeToolStripMenuItem;
        private ToolStripMenuItem traceToolStripMenuItem;
        private ToolStripMenuItem utilityToolStripMenuItem;
        private ToolStripMenuItem setupToolStripMenuItem;
        private ToolStripMenuItem mkToolStripMenuItem;
        private ToolStripMenuItem langToolStripMenuItem1;
        #endregion
        private PictureBox pictureBox1;
        private System.Windows.Forms.Timer timer2;
        private System.Windows.Forms.Timer timer1;
        private System.Diagnostics.PerformanceCounter TotalCpuCounter;
        private System.Diagnostics.PerformanceCounter ProcessCpuCounter;
        private int CoreCount;

        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Liberare le risorse in uso.
        /// </summary>
        /// <param name="disposing">true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true; on the finalizer path
            // (false) other managed objects may already be collected, so they are left alone. The
            // null check covers a form whose designer never created the container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs on both paths so the base Form always performs its own cleanup, even when
            // components is null.
            base.Dispose(disposing);
        }
    }
}
