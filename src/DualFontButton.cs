using System;
using System.Drawing;
using System.Windows.Forms;

namespace USBpm
{
    /// <summary>
    /// A soft key with two lines: Text1 in Font1 (bold, underlined when the key is selected) and
    /// Text2 under it in the button's own font.
    /// </summary>
    public class DualFontButton : Button
    {
        private string text1 = "";
        private string text2 = "";
        private Font font1;

        public DualFontButton()
        {
            this.font1 = new Font(this.Font, FontStyle.Bold);
        }

        public string Text1
        {
            get { return this.text1; }
            set { this.text1 = value ?? ""; this.Invalidate(); }
        }

        public string Text2
        {
            get { return this.text2; }
            set { this.text2 = value ?? ""; this.Invalidate(); }
        }

        public Font Font1
        {
            get { return this.font1; }
            set
            {
                // Each menu change hands in a new font: the one it replaces is released.
                if (this.font1 != null && this.font1 != value)
                {
                    this.font1.Dispose();
                }
                this.font1 = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle top = new Rectangle(0, 0, this.Width, this.Height / 2);
            Rectangle bottom = new Rectangle(0, this.Height / 2, this.Width, this.Height / 2);
            TextRenderer.DrawText(e.Graphics, this.text1, this.font1, top, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom);
            TextRenderer.DrawText(e.Graphics, this.text2, this.Font, bottom, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
        }
    }
}
