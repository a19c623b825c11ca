/*
 * A custom control that draws a power-versus-time trace, with no chart library involved. New
 * samples enter through AddData, which shifts the fixed-length Ydata array one place left and
 * stores the newest value last. The owner sets the scale (RefLevel, RefPosition, PointPerDiv),
 * markers, tag flags and zoom points as plain public fields, and each of these is read only while
 * painting. OnPaint first recomputes the plot rectangle, then draws in layers: grid and labels,
 * trace, marker arrows, readout block, TRIG/ZOOM tags and finally the zoom band, so each later
 * layer covers the earlier ones. BottomValue and ValueToY map values to pixels, and IndexToX maps
 * sample positions to pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace USBpm
{
    /// <summary>
    /// Power versus time plot drawn by hand: a 10 x 10 division grid, the Ydata trace, markers
    /// with their readout block, TRIG / ZOOM tags and the zoom rubber band.
    /// </summary>
    public class EVRIVEX_PwrPlotterControl : Control
    {
        /// <summary>
        /// Where the marker readout block sits inside the plot area.
        /// </summary>
        public enum MarkerLayouts
        {
            OneColumnTopLeft,
            OneColumnTopRight,
            OneColumnBottomLeft,
            OneColumnBottomRight,
            /// <summary>
            /// Both two-column layouts are drawn from the left edge, because DrawReadout treats
            /// only the two OneColumn...Right values as right-aligned.
            /// </summary>
            TwoColumnsTop,
            TwoColumnsBottom
        }

        /// <summary>
        /// The vertical range shown is Divisions * PointPerDiv, and the grid has this many cells in
        /// each direction.
        /// </summary>
        private const int Divisions = 10;
        /// <summary>
        /// These are fixed pixel margins around the plot. The bottom margin holds the X-axis
        /// labels, which are drawn 4 pixels below the grid and 16 pixels high.
        /// </summary>
        private const int BorderTop = 18;
        private const int BorderBottom = 22;
        private const int BorderRight = 14;

        /// <summary>
        /// X values of the points. Stored for Form1; the trace is drawn by index.
        /// </summary>
        public double[] Xdata;
        /// <summary>
        /// Trace values; the last element is the newest.
        /// </summary>
        public double[] Ydata;
        /// <summary>
        /// The drawing code in this control never reads these two values.
        /// </summary>
        public double XStart;
        public double XStop;
        /// <summary>
        /// Value on the division line RefPosition (counted from the bottom).
        /// </summary>
        public double RefLevel = 0;
        /// <summary>
        /// Units per vertical division.
        /// </summary>
        public double PointPerDiv = 10;
        /// <summary>
        /// Division line (0..10 from the bottom) that carries RefLevel.
        /// </summary>
        public double RefPosition = 10;
        /// <summary>
        /// Sets the unit caption at the top left and the Y label format: "0.###" for mWatt and
        /// Watt, "0.0" for every other unit.
        /// </summary>
        public TracePwrUnits DataFormat = TracePwrUnits.dBm;
        /// <summary>
        /// Label at the right end of the X axis.
        /// </summary>
        public string stopFreqString = "";
        /// <summary>
        /// Label centred under the X axis (time per division).
        /// </summary>
        public string PointDivString = "";
        /// <summary>
        /// Time between points in ms. Stored for Form1; not drawn.
        /// </summary>
        public double msPointPeriod;
        /// <summary>
        /// Entries may be null. A marker's FreqVectorIdx.UiVal is used as an index into Ydata, and
        /// its number on screen is its array position plus one.
        /// </summary>
        public Marker[] markers;
        /// <summary>
        /// Shows the TRIG tag. Plain field: Form1 sets it from the worker thread.
        /// </summary>
        public bool ViewTrigger;
        /// <summary>
        /// Shows the ZOOM tag. Plain field: Form1 sets it from the worker thread.
        /// </summary>
        public bool ZoomEnabled;
        /// <summary>
        /// While true the rectangle StartZoomPoint..StopZoomPoint is drawn dashed.
        /// </summary>
        public bool DrawZoomRect;
        /// <summary>
        /// These are client pixels, and the corners can be in any order because OnPaint sorts them
        /// with Min/Max before drawing.
        /// </summary>
        public Point StartZoomPoint { get; set; }
        public Point StopZoomPoint { get; set; }
        /// <summary>
        /// Pixel x of the left grid edge.
        /// </summary>
        public int BorderLeft = 52;
        /// <summary>
        /// Pixel x of the right grid edge.
        /// </summary>
        public int bound_right;

        private MarkerLayouts markerLayout = MarkerLayouts.OneColumnTopLeft;
        /// <summary>
        /// Both are set only by ComputeLayout.
        /// </summary>
        private int boundTop;
        private int boundBottom;
        /// <summary>
        /// The control owns both fonts and releases them in Dispose.
        /// </summary>
        private readonly Font labelFont = new Font(FontFamily.GenericSansSerif, 8f);
        private readonly Font markerFont = new Font(FontFamily.GenericMonospace, 8.25f);

        public EVRIVEX_PwrPlotterControl()
        {
            // With UserPaint and AllPaintingInWmPaint set, all drawing happens in OnPaint.
            // ResizeRedraw repaints after every size change, and Selectable lets the control take
            // focus so its KeyDown/KeyUp events fire.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            this.DoubleBuffered = true;
            this.TabStop = true;
            this.BackColor = Color.FromArgb(16, 16, 24);
            this.ForeColor = Color.Gainsboro;
            // Every drawing routine takes its length from y.Length, so the array can be replaced
            // with one of another size.
            this.Ydata = new double[501];
            this.Xdata = new double[501];
            this.ComputeLayout();
            // With the default scale the bottom value is 0 - 10 * 10 = -100, so every point starts
            // at -100.
            this.InitData();
        }

        /// <summary>
        /// Placement of the marker readout block; setting it repaints.
        /// </summary>
        public MarkerLayouts MarkerLayout
        {
            get
            {
                return this.markerLayout;
            }
            set
            {
                this.markerLayout = value;
                this.Invalidate();
            }
        }

        protected override Size DefaultSize
        {
            get
            {
                return new Size(640, 400);
            }
        }

        /// <summary>
        /// Recomputes the plot area from the control size and repaints.
        /// </summary>
        public void RedrawGrid()
        {
            this.ComputeLayout();
            this.Invalidate();
        }

        /// <summary>
        /// Fills Ydata with the bottom-of-grid value so an empty trace lies on the bottom line.
        /// </summary>
        public void InitData()
        {
            double[] y = this.Ydata;
            if (y == null)
            {
                return;
            }
            // The value comes from the current scale. Points filled here keep the old value if
            // RefLevel, RefPosition or PointPerDiv change later.
            double bottom = this.BottomValue();
            for (int i = 0; i < y.Length; i++)
            {
                y[i] = bottom;
            }
        }

        /// <summary>
        /// Shifts Ydata left by one and appends v. Called from the worker thread: no UI access.
        /// </summary>
        public void AddData(double v)
        {
            // The field is read once, so the shift and the store both act on the same array even
            // if Ydata is reassigned in the meantime.
            double[] y = this.Ydata;
            if (y == null || y.Length == 0)
            {
                return;
            }
            // Array.Copy handles the overlap within one array correctly, so [a, b, c] followed by
            // v becomes [b, c, v]. Each call costs one pass over the array.
            Array.Copy(y, 1, y, 0, y.Length - 1);
            y[y.Length - 1] = v;
        }

        protected override void OnResize(EventArgs e)
        {
            // The bounds are updated before base.OnResize, so handlers of the Resize event already
            // see the new bound_right.
            this.ComputeLayout();
            base.OnResize(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Clicking gives the control focus, so the keys that follow go to its KeyDown/KeyUp
            // handlers.
            this.Focus();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Form1 moves StopZoomPoint in its MouseMove handler, so the band is repainted after it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.DrawZoomRect)
            {
                // A repaint happens only while the band is shown, so ordinary mouse movement over
                // the plot does not trigger one.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Form1 clears DrawZoomRect in its MouseUp handler; repaint to remove the band.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.labelFont.Dispose();
                this.markerFont.Dispose();
            }
            base.Dispose(disposing);
        }

        private void ComputeLayout()
        {
            // The plot keeps a width of at least 10 pixels. At Width 50, 50 - 14 = 36 is less than
            // 62, so bound_right becomes 62, past the control's edge.
            this.bound_right = Math.Max(this.BorderLeft + 10, this.Width - BorderRight);
            this.boundTop = BorderTop;
            // This matches the width rule: at Height 30, 30 - 22 = 8, so boundBottom becomes 28.
            this.boundBottom = Math.Max(this.boundTop + 10, this.Height - BorderBottom);
        }

        private double BottomValue()
        {
            // With RefLevel 0, RefPosition 10 and PointPerDiv 10 this gives -100, and the top line
            // is -100 + 10 * 10 = 0.
            return this.RefLevel - this.RefPosition * this.PointPerDiv;
        }

        /// <summary>
        /// Pixel y of a value, clamped to the grid (NaN goes to the bottom).
        /// </summary>
        private float ValueToY(double v)
        {
            double span = Divisions * this.PointPerDiv;
            // With the defaults, v = -50 gives (-50 + 100) / 100 = 0.5, which is halfway up. A NaN
            // value, or a span of zero or less, gives 0, which is the bottom line.
            double frac = span > 0 && !double.IsNaN(v) ? (v - this.BottomValue()) / span : 0;
            // Off-scale values are pinned to the top or bottom edge instead of going outside the
            // grid.
            frac = Math.Max(0, Math.Min(1, frac));
            // Screen y grows downward, so frac 1 lands on boundTop.
            return (float)(this.boundBottom - frac * (this.boundBottom - this.boundTop));
        }

        private float IndexToX(int i, int n)
        {
            // With n = 501, BorderLeft 52 and bound_right 626, i = 250 gives 52 + 250 * 574 / 500
            // = 339. With fewer than two points the result is the left edge.
            return n < 2 ? this.BorderLeft : this.BorderLeft + (float)i * (this.bound_right - this.BorderLeft) / (n - 1);
        }

        private string UnitCaption()
        {
            switch (this.DataFormat)
            {
                case TracePwrUnits.mWatt: return "mW";
                case TracePwrUnits.Watt: return "W";
                case TracePwrUnits.dB: return "dB";
                // dBm and any unlisted value both get this caption.
                default: return "dBm";
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The layout is recomputed here, so a change to BorderLeft takes effect on the next
            // paint without waiting for a resize.
            this.ComputeLayout();
            Rectangle plot = Rectangle.FromLTRB(this.BorderLeft, this.boundTop, this.bound_right, this.boundBottom);
            this.DrawGrid(g, plot);

            double[] y = this.Ydata;
            // DrawLines needs at least two points, and marker positions depend on the same array.
            if (y != null && y.Length >= 2)
            {
                this.DrawTrace(g, plot, y);
                this.DrawMarkers(g, y);
            }
            // These are drawn after the trace so their backgrounds cover it. The readout returns
            // early when there are no markers.
            this.DrawReadout(g, plot);
            this.DrawTags(g, plot);

            if (this.DrawZoomRect)
            {
                using (Pen pen = new Pen(Color.White, 1f))
                {
                    pen.DashStyle = DashStyle.Dash;
                    Rectangle r = Rectangle.FromLTRB(Math.Min(this.StartZoomPoint.X, this.StopZoomPoint.X), Math.Min(this.StartZoomPoint.Y, this.StopZoomPoint.Y), Math.Max(this.StartZoomPoint.X, this.StopZoomPoint.X), Math.Max(this.StartZoomPoint.Y, this.StopZoomPoint.Y));
                    g.DrawRectangle(pen, r);
                }
            }
        }

        private void DrawGrid(Graphics g, Rectangle plot)
        {
            // Linear units show up to three decimals, and log units show one.
            string fmt = (this.DataFormat == TracePwrUnits.mWatt || this.DataFormat == TracePwrUnits.Watt) ? "0.###" : "0.0";
            using (Pen gridPen = new Pen(Color.FromArgb(95, 95, 105)))
            using (Pen framePen = new Pen(Color.Gray))
            using (Brush textBrush = new SolidBrush(this.ForeColor))
            using (StringFormat right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                gridPen.DashStyle = DashStyle.Dot;
                for (int j = 1; j < Divisions; j++)
                {
                    float x = plot.Left + (float)j * plot.Width / Divisions;
                    float yy = plot.Top + (float)j * plot.Height / Divisions;
                    g.DrawLine(gridPen, x, plot.Top, x, plot.Bottom);
                    g.DrawLine(gridPen, plot.Left, yy, plot.Right, yy);
                }
                g.DrawRectangle(framePen, plot);

                for (int j = 0; j <= Divisions; j++)
                {
                    float yy = plot.Bottom - (float)j * plot.Height / Divisions;
                    // j counts up from the bottom, so with the defaults the labels run from -100
                    // at j = 0 to 0 at j = 10.
                    double value = this.BottomValue() + j * this.PointPerDiv;
                    // The label box spans from x 0 to 6 pixels left of the grid, is right-aligned
                    // and is centred on the line.
                    g.DrawString(value.ToString(fmt), this.labelFont, textBrush, new RectangleF(0, yy - 8, plot.Left - 6, 16), right);
                }

                // Small arrow on the left edge at the reference level line.
                float refY = plot.Bottom - (float)(this.RefPosition * plot.Height / Divisions);
                // The arrow is drawn only when RefPosition lies between 0 and 10. With RefPosition
                // 10, refY equals plot.Top.
                if (refY >= plot.Top && refY <= plot.Bottom)
                {
                    using (Brush refBrush = new SolidBrush(Color.Yellow))
                    {
                        g.FillPolygon(refBrush, new PointF[] { new PointF(plot.Left - 3, refY - 4), new PointF(plot.Left - 3, refY + 4), new PointF(plot.Left + 2, refY) });
                    }
                }

                g.DrawString(this.UnitCaption(), this.labelFont, textBrush, 4, 2);
                float textY = plot.Bottom + 4;
                g.DrawString("0", this.labelFont, textBrush, plot.Left - 3, textY);
                using (StringFormat far = new StringFormat { Alignment = StringAlignment.Far })
                using (StringFormat centre = new StringFormat { Alignment = StringAlignment.Center })
                {
                    // This box is 6 pixels wider than the plot, so the right-aligned stop label
                    // extends slightly past the right edge of the grid.
                    g.DrawString(this.stopFreqString ?? "", this.labelFont, textBrush, new RectangleF(plot.Left, textY, plot.Width + 6, 16), far);
                    g.DrawString(this.PointDivString ?? "", this.labelFont, textBrush, new RectangleF(plot.Left, textY, plot.Width, 16), centre);
                }
            }
        }

        private void DrawTrace(Graphics g, Rectangle plot, double[] y)
        {
            PointF[] pts = new PointF[y.Length];
            for (int i = 0; i < y.Length; i++)
            {
                pts[i] = new PointF(this.IndexToX(i, y.Length), this.ValueToY(y[i]));
            }
            using (Pen tracePen = new Pen(Color.Yellow, 1f))
            {
                Region old = g.Clip;
                // Clipping is limited to the grid plus one pixel. The earlier clip is put back so
                // the readout, tags and zoom band drawn later are not cut.
                g.SetClip(Rectangle.Inflate(plot, 1, 1));
                g.DrawLines(tracePen, pts);
                g.Clip = old;
            }
        }

        private void DrawMarkers(Graphics g, double[] y)
        {
            Marker[] mks = this.markers;
            if (mks == null)
            {
                return;
            }
            using (Brush normal = new SolidBrush(Color.White))
            using (Brush selected = new SolidBrush(Color.OrangeRed))
            using (StringFormat centre = new StringFormat { Alignment = StringAlignment.Center })
            {
                for (int i = 0; i < mks.Length; i++)
                {
                    Marker mk = mks[i];
                    if (mk == null || !mk.Enabled || mk.FreqVectorIdx == null)
                    {
                        continue;
                    }
                    // Markers whose index falls outside Ydata are skipped without an error.
                    int idx = mk.FreqVectorIdx.UiVal;
                    if (idx < 0 || idx >= y.Length)
                    {
                        continue;
                    }
                    float x = this.IndexToX(idx, y.Length);
                    float py = this.ValueToY(y[idx]);
                    Brush b = mk.Selected ? selected : normal;
                    // The triangle points down, with its tip 1 pixel above the trace point. The
                    // number sits above it, and Math.Max keeps it from going above y 0.
                    g.FillPolygon(b, new PointF[] { new PointF(x - 4, py - 9), new PointF(x + 4, py - 9), new PointF(x, py - 1) });
                    g.DrawString((i + 1).ToString(), this.labelFont, b, new RectangleF(x - 10, Math.Max(0, py - 23), 20, 14), centre);
                }
            }
        }

        private void DrawReadout(Graphics g, Rectangle plot)
        {
            Marker[] mks = this.markers;
            if (mks == null)
            {
                return;
            }
            int count = 0;
            // The enabled markers that have text are packed into the first count slots, and any
            // slots after that stay unused.
            string[] lines = new string[mks.Length];
            bool[] sel = new bool[mks.Length];
            float w = 0;
            for (int i = 0; i < mks.Length; i++)
            {
                if (mks[i] != null && mks[i].Enabled && !string.IsNullOrEmpty(mks[i].DisplayString))
                {
                    lines[count] = mks[i].DisplayString;
                    sel[count] = mks[i].Selected;
                    // Both columns use the widest line as their width.
                    w = Math.Max(w, g.MeasureString(lines[count], this.markerFont).Width);
                    count++;
                }
            }
            if (count == 0)
            {
                return;
            }

            bool twoCols = this.markerLayout == MarkerLayouts.TwoColumnsTop || this.markerLayout == MarkerLayouts.TwoColumnsBottom;
            bool top = this.markerLayout == MarkerLayouts.OneColumnTopLeft || this.markerLayout == MarkerLayouts.OneColumnTopRight || this.markerLayout == MarkerLayouts.TwoColumnsTop;
            bool left = this.markerLayout != MarkerLayouts.OneColumnTopRight && this.markerLayout != MarkerLayouts.OneColumnBottomRight;
            // Two columns take count / 2 rows rounded up. For example, 5 lines give 3 rows: k 0 to
            // 2 on the left and k 3 to 4 on the right.
            int rows = twoCols ? (count + 1) / 2 : count;
            float lh = this.markerFont.GetHeight(g);
            float h = rows * lh;
            // The block moves down 16 pixels only when a TRIG or ZOOM tag takes the top-left
            // corner it would otherwise cover.
            float tagRow = (this.ViewTrigger || this.ZoomEnabled) && top && left ? 16 : 0;
            float y0 = top ? plot.Top + 4 + tagRow : plot.Bottom - 4 - h;
            float x0 = left ? plot.Left + 4 : plot.Right - 4 - w;
            // In two columns, the second column starts at half the plot width.
            float colW = twoCols ? plot.Width / 2f : w;

            using (Brush back = new SolidBrush(Color.FromArgb(190, 0, 0, 0)))
            using (Brush normal = new SolidBrush(Color.White))
            using (Brush selected = new SolidBrush(Color.OrangeRed))
            {
                // With a plot width of 574 and w = 120, two columns give 287 + 120 + 4 pixels of
                // background. The alpha of 190 lets the grid show faintly through it.
                g.FillRectangle(back, x0 - 2, y0 - 1, (twoCols && count > 1 ? colW + w : w) + 4, h + 2);
                for (int k = 0; k < count; k++)
                {
                    int col = twoCols && k >= rows ? 1 : 0;
                    int row = col == 1 ? k - rows : k;
                    g.DrawString(lines[k], this.markerFont, sel[k] ? selected : normal, x0 + col * colW, y0 + row * lh);
                }
            }
        }

        private void DrawTags(Graphics g, Rectangle plot)
        {
            float x = plot.Left + 4;
            if (this.ViewTrigger)
            {
                // DrawTag returns the next free x, so ZOOM follows TRIG. When TRIG is hidden, ZOOM
                // starts at the left.
                x = this.DrawTag(g, "TRIG", Color.DarkOrange, x, plot.Top + 3);
            }
            if (this.ZoomEnabled)
            {
                this.DrawTag(g, "ZOOM", Color.LimeGreen, x, plot.Top + 3);
            }
        }

        private float DrawTag(Graphics g, string text, Color color, float x, float y)
        {
            SizeF size = g.MeasureString(text, this.labelFont);
            using (Brush back = new SolidBrush(color))
            using (Brush fore = new SolidBrush(Color.Black))
            {
                g.FillRectangle(back, x, y, size.Width + 2, size.Height);
                g.DrawString(text, this.labelFont, fore, x + 1, y);
            }
            // The value returned is the right end of the 2-pixel-padded background plus a 4-pixel
            // gap.
            return x + size.Width + 6;
        }
    }
}
