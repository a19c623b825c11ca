/*
 * Holds the data for one marker on a plotted trace. BasicCplx is a changeable pair of real and
 * imaginary doubles. Marker bundles enabled and selected flags, a display format, an abscissa
 * value with its unit, a complex ordinate with its unit, an index held in an IntParameter, and a
 * display string. The full constructor copies the ordinate and index objects it is given, but the
 * setters store whatever reference they receive.
 */
using System;
using System.Windows.Forms;
using FTD2XX_NET;

namespace USBpm
{
    /// <summary>
    /// Real and Imag are public fields with no checks, so any holder of the reference can change
    /// them in place.
    /// </summary>
    public class BasicCplx
    {
        public double Real;
        public double Imag;

        public BasicCplx(double re, double im)
        {
            Real = re;
            Imag = im;
        }
    }
    public class Marker
    {
        /// <summary>
        /// Values run 0 to 11 with no gaps; the FormatType setter turns any other number, such as a
        /// cast 12, into NONE.
        /// </summary>
        public enum FormatTypeEnum
        {
            NONE = 0,
            LOG_MAG = 1,
            LIN_MAG = 2,
            PHASE = 3,
            SMITH = 4,
            GROUP_DELAY = 5,
            POLAR = 6,
            SWR = 7,
            REAL = 8,
            IMAGINARY = 9,
            INV_SMITH = 10,
            UN_PHASE = 11
        }

        string abscissaUnit = "";
        BasicCplx ordinateValue = new BasicCplx(0, 0);
        string ordinateUnit = "";

        String displayString = "";
        /// <summary>
        /// Default index object. Read against the copy in the full constructor, its arguments are
        /// UiVal 0, HwVal 0, IncrStep 10, MaxVal 1000, MinVal 0, MaxStep 100 and MinStep 1.
        /// </summary>
        IntParameter freqVectorIdx = new IntParameter(0, 0, 10, 1000, 0, 100, 1);

        bool enabled;
        bool selected;

        FormatTypeEnum formatType;
        double abscissaValue;

        public bool DeltaEnable;
        /// <summary>
        /// This is an int, not a flag: the single-marker menu cycles it through 0, 1 and 2.
        /// </summary>
        public int MaxMinEnable;
        public bool TrackEnable;

        public String[] SmithInfo = new String[2];

        /// <summary>
        /// Leaves enabled and selected false, formatType NONE (0) and abscissaValue 0;
        /// ordinateValue is set again to a fresh zero pair.
        /// </summary>
        public Marker()
        {
            ordinateValue = new BasicCplx(0, 0);
        }

        public Marker(bool en, bool sel, FormatTypeEnum fType, double xValue, string xUnit, BasicCplx yValue, string yUnit, IntParameter idx, string dstring)
        {
            enabled = en;
            selected = sel;
            formatType = fType;
            abscissaValue = xValue;
            abscissaUnit = xUnit;
            // A new pair is built, so later changes the caller makes to yValue do not move this
            // marker; a null yValue or idx throws NullReferenceException here.
            ordinateValue = new BasicCplx(yValue.Real, yValue.Imag);
            ordinateUnit = yUnit;
            freqVectorIdx = new IntParameter(idx.UiVal, idx.HwVal, idx.IncrStep, idx.MaxVal, idx.MinVal, idx.MaxStep, idx.MinStep);
            displayString = dstring;
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }

            set
            {
                selected = value;
            }
        }

        public FormatTypeEnum FormatType
        {
            get
            {
                return formatType;
            }

            set
            {
                // Enum.IsDefined catches integers cast to the enum that match no member.
                if (Enum.IsDefined(typeof(FormatTypeEnum), value))
                {
                    formatType = value;
                }
                else
                {
                    formatType = FormatTypeEnum.NONE;
                }
            }
        }

        public double AbscissaValue
        {
            get
            {
                return abscissaValue;
            }

            set
            {
                abscissaValue = value;
            }
        }

        public BasicCplx OrdinateValue
        {
            get
            {
                return ordinateValue;
            }

            set
            {
                // Stores the reference as given, unlike the constructor, so the caller and the
                // marker share one object from then on.
                ordinateValue = value;
            }
        }

        public string AbscissaUnit
        {
            get
            {
                return abscissaUnit;
            }

            set
            {
                abscissaUnit = value;
            }
        }

        public string OrdinateUnit
        {
            get
            {
                return ordinateUnit;
            }

            set
            {
                ordinateUnit = value;
            }
        }

        public string DisplayString
        {
            get
            {
                return displayString;
            }

            set
            {
                displayString = value;
            }
        }
        public IntParameter FreqVectorIdx
        {
            get
            {
                return freqVectorIdx;
            }
            set
            {
                freqVectorIdx = value;
            }

        }
    }
}
