// Stand-in for FTDI's D2XX .NET wrapper with the USB power meter behind it (a device that can't be
// had here). It makes up one meter that answers the ASCII commands the host writes, each ending
// with ';', and streams power records from StubLevels (USBPM_STUB_DBM, USBPM_STUB_NODEVICE).
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UsbpmStubs;

namespace FTD2XX_NET
{
    public class FTDI
    {
        private const string DeviceSerial = "EL3012000001";
        private const string DeviceDescription = "USB Power Meter";
        private const int MaxRecordsPerTick = 1000;
        private const int MaxQueuedChars = 1 << 20;

        private readonly object sync = new object();
        private readonly StringBuilder rx = new StringBuilder();
        private readonly StringBuilder pending = new StringBuilder();
        private readonly Stopwatch streamClock = new Stopwatch();
        private EventWaitHandle notify;
        private Thread worker;
        private bool isOpen;
        private bool streaming;
        private long recordsSent;
        private long samplingFrequency = 100000;
        private long samplesPerPoint = 200;
        private long measuringFrequencyKHz;

        /// <summary>
        /// The real enumeration has further codes between FT_INVALID_BAUD_RATE and FT_OTHER_ERROR,
        /// so FT_OTHER_ERROR is 8 here but has a higher value in the real wrapper.
        /// </summary>
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_OTHER_ERROR
        }

        /// <summary>
        /// This node keeps only the serial number and description, while the real wrapper's node
        /// also carries flags, type, ID, location and handle.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
            public string Description;
        }

        public class FT_EVENTS
        {
            public const uint FT_EVENT_RXCHAR = 0x00000001;
        }

        public FTDI()
        {
        }

        public bool IsOpen
        {
            get
            {
                lock (this.sync)
                {
                    return this.isOpen;
                }
            }
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = StubLevels.NoDevice ? 0u : 1u;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            if (devicelist == null)
            {
                return FT_STATUS.FT_INVALID_PARAMETER;
            }
            if (StubLevels.NoDevice || devicelist.Length == 0)
            {
                return FT_STATUS.FT_OK;
            }
            if (devicelist[0] == null)
            {
                devicelist[0] = new FT_DEVICE_INFO_NODE();
            }
            devicelist[0].SerialNumber = DeviceSerial;
            devicelist[0].Description = DeviceDescription;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            if (serialnumber != DeviceSerial || StubLevels.NoDevice)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            lock (this.sync)
            {
                this.rx.Clear();
                this.pending.Clear();
                this.streaming = false;
                this.isOpen = true;
                this.worker = new Thread(this.StreamLoop);
                this.worker.IsBackground = true;
                this.worker.Start();
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// The rate is ignored here and only the open state is checked, while the real call passes
        /// the rate to the device.
        /// </summary>
        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            return this.IsOpen ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS SetEventNotification(uint eventmask, EventWaitHandle eventhandle)
        {
            bool hasData;
            lock (this.sync)
            {
                if (!this.isOpen)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                this.notify = (eventmask & FT_EVENTS.FT_EVENT_RXCHAR) != 0 ? eventhandle : null;
                hasData = this.rx.Length > 0;
            }
            if (hasData && eventhandle != null)
            {
                eventhandle.Set();
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            lock (this.sync)
            {
                if (!this.isOpen)
                {
                    RxQueue = 0;
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                RxQueue = (uint)this.rx.Length;
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Read(out string dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            lock (this.sync)
            {
                if (!this.isOpen)
                {
                    dataBuffer = string.Empty;
                    numBytesRead = 0;
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                int count = (int)Math.Min(numBytesToRead, (uint)this.rx.Length);
                dataBuffer = this.rx.ToString(0, count);
                this.rx.Remove(0, count);
                numBytesRead = (uint)count;
                return FT_STATUS.FT_OK;
            }
        }

        public FT_STATUS Write(string dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            EventWaitHandle handle;
            lock (this.sync)
            {
                if (!this.isOpen)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                if (StubLevels.NoDevice)
                {
                    return FT_STATUS.FT_IO_ERROR;
                }
                if (dataBuffer == null || numBytesToWrite < 0)
                {
                    return FT_STATUS.FT_INVALID_PARAMETER;
                }
                int count = Math.Min(numBytesToWrite, dataBuffer.Length);
                this.pending.Append(dataBuffer, 0, count);
                numBytesWritten = (uint)count;

                int rxBefore = this.rx.Length;
                string text = this.pending.ToString();
                int end = text.LastIndexOf(';');
                if (end >= 0)
                {
                    this.pending.Remove(0, end + 1);
                    foreach (string command in text.Substring(0, end).Split(';'))
                    {
                        this.Execute(command.Trim());
                    }
                }
                handle = this.rx.Length > rxBefore ? this.notify : null;
            }
            if (handle != null)
            {
                handle.Set();
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            lock (this.sync)
            {
                if (!this.isOpen)
                {
                    return FT_STATUS.FT_DEVICE_NOT_OPENED;
                }
                this.streaming = false;
                this.isOpen = false;
                this.worker = null;
                this.notify = null;
                this.rx.Clear();
                this.pending.Clear();
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>Answers one command (without its ';'). Called under the lock.</summary>
        private void Execute(string command)
        {
            if (command == "HI")
            {
                this.rx.Append("HI").Append("1.02.00").Append(',')
                    .Append(DeviceSerial.PadRight(16)).Append(',')
                    .Append("STUB-UPM-6G".PadRight(32)).Append(';');
            }
            else if (command == "VSM")
            {
                this.rx.Append("VSM1.02.03;");
            }
            else if (command == "SM0")
            {
                this.streaming = false;
                this.rx.Append("SM0;");
            }
            else if (command == "SM2")
            {
                this.rx.Append("SM2;");
                this.StartStream();
            }
            else if (command == "RP")
            {
                double dBm = Clamp(StubLevels.Next());
                double mW = Math.Pow(10.0, dBm / 10.0);
                this.rx.Append("RP")
                    .Append(dBm.ToString("+00.00;-00.00", CultureInfo.InvariantCulture)).Append(',')
                    .Append(mW.ToString("0.00E+000", CultureInfo.InvariantCulture)).Append(';');
            }
            else if (command.StartsWith("SF", StringComparison.Ordinal))
            {
                long value;
                if (TryParseDigits(command, out value) && value > 0)
                {
                    this.samplingFrequency = value;
                    this.RestartClock();
                }
            }
            else if (command.StartsWith("NS", StringComparison.Ordinal))
            {
                long value;
                if (TryParseDigits(command, out value) && value > 0)
                {
                    this.samplesPerPoint = value;
                    this.RestartClock();
                }
            }
            else if (command.StartsWith("FR", StringComparison.Ordinal))
            {
                long value;
                if (TryParseDigits(command, out value))
                {
                    this.measuringFrequencyKHz = value;
                }
            }
        }

        private void StartStream()
        {
            this.streaming = true;
            this.RestartClock();
        }

        private void RestartClock()
        {
            this.recordsSent = 0;
            this.streamClock.Restart();
        }

        /// <summary>
        /// Queues the stream records that are due by elapsed time, one per sampling period
        /// (samples per point / sampling frequency seconds), until the device is closed.
        /// </summary>
        private void StreamLoop()
        {
            while (true)
            {
                Thread.Sleep(20);
                EventWaitHandle handle = null;
                lock (this.sync)
                {
                    if (this.worker != Thread.CurrentThread)
                    {
                        return;
                    }
                    if (!this.streaming || StubLevels.NoDevice)
                    {
                        continue;
                    }
                    double period = (double)this.samplesPerPoint / this.samplingFrequency;
                    long due = (long)(this.streamClock.Elapsed.TotalSeconds / period) - this.recordsSent;
                    if (due > MaxRecordsPerTick)
                    {
                        this.recordsSent += due - MaxRecordsPerTick;
                        due = MaxRecordsPerTick;
                    }
                    for (long i = 0; i < due; i++)
                    {
                        int hundredths = (int)Math.Round(Clamp(StubLevels.Next()) * 100);
                        if (this.rx.Length < MaxQueuedChars)
                        {
                            this.rx.Append("MP")
                                .Append(hundredths.ToString("+0000;-0000", CultureInfo.InvariantCulture))
                                .Append(';');
                        }
                    }
                    this.recordsSent += due;
                    if (due > 0)
                    {
                        handle = this.notify;
                    }
                }
                if (handle != null)
                {
                    handle.Set();
                }
            }
        }

        /// <summary>Keeps a level within what the fixed-width fields can hold.</summary>
        private static double Clamp(double dBm)
        {
            return Math.Max(-99.99, Math.Min(99.99, dBm));
        }

        private static bool TryParseDigits(string command, out long value)
        {
            return long.TryParse(command.Substring(2), NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
