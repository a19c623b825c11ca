/*
 * Packages report data in two immutable holders. ReportPM describes one marker entry: its
 * identifier, frequency, distance and measurement text, plus four per-trace flags. ReportParamPM
 * carries the values shared by the whole report, such as titles, image paths, a note and the
 * min/avg/max switches with their texts. Each class takes every value through its constructor and
 * exposes it only through get-only properties over private fields, so an instance never changes
 * after creation. The two classes share no state and neither calls the other.
 */
using System;

namespace USBpm
{
    /// <summary>
    /// One marker entry, built in a single constructor call and read back only through the
    /// properties below.
    /// </summary>
    public class ReportPM
    {
        /// <summary>
        /// All four text fields are stored exactly as passed, so a null argument comes back as a
        /// null property value, not as an empty string.
        /// </summary>
        private string mkId;
        private string mkFrequency;
        private string meas;
        private string mkDist;
        /// <summary>
        /// Each flag is matched by number to its property and constructor argument; no combination
        /// is rejected, all false included.
        /// </summary>
        private bool trace1;
        private bool trace2;
        private bool trace3;
        private bool trace4;

        public string MkId
        {
            get
            {
                return mkId;
            }
        }
        public string MkFrequency
        {
            get
            {
                return mkFrequency;
            }
        }
        public string Meas
        {
            get
            {
                return meas;
            }
        }
        public string MkDist
        {
            get
            {
                return mkDist;
            }
        }        
        public bool Trace1
        {
            get
            {
                return trace1;
            }
        }
        public bool Trace2
        {
            get
            {
                return trace2;
            }
        }
        public bool Trace3
        {
            get
            {
                return trace3;
            }
        }
        public bool Trace4
        {
            get
            {
                return trace4;
            }
        }


        /// <summary>
        /// The distance argument comes before the measurement text, unlike the field order. Both
        /// are strings, so a caller that swaps them gets no compile error. The MkDist parameter
        /// hides the MkDist property inside this body, so the assignment reads the argument.
        /// </summary>
        public ReportPM(bool IsTr1, bool IsTr2, bool IsTr3, bool IsTr4, string MarkerId, string MkFreq, string MkDist, string MeasTrace)
        {
            this.mkId = MarkerId;
            this.mkFrequency = MkFreq;
            this.meas = MeasTrace;
            this.mkDist = MkDist;
            this.trace1 = IsTr1;
            this.trace2 = IsTr2;
            this.trace3 = IsTr3;
            this.trace4 = IsTr4;
        }


    }

    // The class constructor is the only interface to set up the attributes.
    // For this reason, remember always to update it after changements in ReportPM.rdlc and in ReportPM.cs
    public class ReportParamPM
    {
        /// <summary>
        /// Every field here is written once, in the constructor below, and no property has a
        /// setter.
        /// </summary>
        private string version;
        private string plotImageLogo;
        private string reportTitle;
        private string reportSubTitle;
        private string reportDateTimeString;
        private string plotImagePath;
        /// <summary>
        /// Only the first trace has an active flag and a description at this level, while ReportPM
        /// keeps four trace flags per entry.
        /// </summary>
        private bool trace1Active;
        private string trace1Descr;
        /// <summary>
        /// Each view flag is paired by name with one of the value texts below, but the two are
        /// stored separately and nothing checks them against each other.
        /// </summary>
        private bool viewmin, viewmax, viewavg;
        private string minval, avgval, maxval;
        private string noteReport;
        public string Version
        {
            get
            {
                return version;
            }
        }
        public string PlotImageLogo
        {
            get
            {
                return plotImageLogo;
            }
        }
        public string ReportTitle
        {
            get
            {
                return reportTitle;
            }
        }
        public string ReportSubTitle
        {
            get
            {
                return reportSubTitle;
            }
        }
        public string ReportDateTimeString
        {
            get
            {
                return reportDateTimeString;
            }
        }
        public string PlotImagePath
        {
            get
            {
                return plotImagePath;
            }
        }
        public bool Trace1Active
        {
            get
            {
                return trace1Active;
            }
        }
        public string Trace1Descr
        {
            get
            {
                return trace1Descr;
            }
        }
        public bool Viewmin
        {
            get
            {
                return viewmin;
            }
        }
        public bool Viewmax
        {
            get
            {
                return viewmax;
            }
        }
        public bool Viewavg
        {
            get
            {
                return viewavg;
            }
        }
        public string Minval
        {
            get
            {
                return minval;
            }
        }
        public string Avgval
        {
            get
            {
                return avgval;
            }
        }
        public string Maxval
        {
            get
            {
                return maxval;
            }
        }
        
        public string NoteReport
        {
            get
            {
                return noteReport;
            }
        }

        // Class constructor
        public ReportParamPM(string ver, string PlotLogo, string RepTitle, 
            string RepSubTitle, string RepDateTimeStr, string PlotPath, bool Tr1Active, string Trace1Description,
            string NoteReport, bool Viewmin, bool Viewavg, bool Viewmax, string Minval, string Avgval, string Maxval
            )
        {
            // Arguments are copied one to one with no checks or conversion; the date and time
            // arrive already formatted as a string.
            this.version = ver;
            this.plotImageLogo = PlotLogo;
            this.reportTitle = RepTitle;
            this.reportSubTitle = RepSubTitle;
            this.reportDateTimeString = RepDateTimeStr;
            this.plotImagePath = PlotPath;
            this.trace1Active = Tr1Active;
            this.trace1Descr = Trace1Description;
            this.noteReport = NoteReport;
            // The constructor takes the view flags in min, avg, max order, while the fields are
            // declared min, max, avg. The assignments go by name, so declaration order has no
            // effect, but callers must follow the parameter order.
            this.viewavg = Viewavg;
            this.viewmax = Viewmax;
            this.viewmin = Viewmin;
            this.minval = Minval;
            this.avgval = Avgval;
            this.maxval = Maxval;
        }
    }
}
