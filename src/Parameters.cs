using System;

namespace USBpm
{
    /// <summary>
    /// An integer setting: the value shown in the UI, the value sent to the hardware, the step
    /// and the limits of the value and of the step.
    /// </summary>
    public class IntParameter
    {
        public int UiVal;
        public int HwVal;
        public int IncrStep;
        public int MaxVal;
        public int MinVal;
        public int MaxStep;
        public int MinStep;

        public IntParameter(int uiVal, int hwVal, int incrStep, int maxVal, int minVal, int maxStep, int minStep)
        {
            this.UiVal = uiVal;
            this.HwVal = hwVal;
            this.IncrStep = incrStep;
            this.MaxVal = maxVal;
            this.MinVal = minVal;
            this.MaxStep = maxStep;
            this.MinStep = minStep;
        }
    }

    /// <summary>
    /// A floating point setting with the same members as IntParameter.
    /// </summary>
    public class DoubleParameter
    {
        public double UiVal;
        public double HwVal;
        public double IncrStep;
        public double MaxVal;
        public double MinVal;
        public double MaxStep;
        public double MinStep;

        public DoubleParameter(double uiVal, double hwVal, double incrStep, double maxVal, double minVal, double maxStep, double minStep)
        {
            this.UiVal = uiVal;
            this.HwVal = hwVal;
            this.IncrStep = incrStep;
            this.MaxVal = maxVal;
            this.MinVal = minVal;
            this.MaxStep = maxStep;
            this.MinStep = minStep;
        }
    }

    public enum TracePwrUnits
    {
        dBm = 0,
        mWatt = 1,
        Watt = 2,
        dB = 3
    }

    public enum TraceState
    {
        ON = 0,
        OFF = 1
    }

    public enum IncrDirection
    {
        Up = 0,
        Down = 1
    }
}
