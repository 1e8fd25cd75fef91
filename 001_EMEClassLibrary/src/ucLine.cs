/*
 * Draws a caption with a two-tone horizontal rule to its right, both centred vertically. Setting
 * Text or TextBold invalidates the control so that OnPaint redraws it. ResizeRedraw repaints the
 * whole control on each resize, because the rule's length and position depend on Width and Height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EMEClassLibrary
{
    /// <summary>
    /// A section heading of the options dialog: its caption followed by a horizontal rule.
    /// </summary>
    public class ucLine : UserControl
    {
        /// <summary>
        /// Picks bold or regular for the caption; only OnPaint reads it.
        /// </summary>
        private bool textBold;

        public ucLine()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        public bool TextBold
        {
            get { return textBold; }
            set
            {
                textBold = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A derived font is made on each paint and disposed when drawing ends.
            using (Font font = new Font(Font, textBold ? FontStyle.Bold : FontStyle.Regular))
            {
                Size size = TextRenderer.MeasureText(e.Graphics, Text, font);
                TextRenderer.DrawText(e.Graphics, Text, font, new Point(0, (Height - size.Height) / 2), ForeColor);
                // The rule starts 4 pixels past the caption. For example, a 60-wide caption in a
                // 200-wide control gives a rule from x 64 to 199. When the caption fills the
                // width, no rule is drawn.
                int x = size.Width + 4;
                int y = Height / 2;
                if (x < Width)
                {
                    e.Graphics.DrawLine(SystemPens.ControlDark, x, y, Width - 1, y);
                    // The light line sits one pixel below the dark one, which gives the etched
                    // look.
                    e.Graphics.DrawLine(SystemPens.ControlLightLight, x, y + 1, Width - 1, y + 1);
                }
            }
        }
    }
}
