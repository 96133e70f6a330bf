/*
 * Layout helpers that move a text box to sit right of its label and vertically center the label on
 * it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PriroVel
{
    public class FormUtils
    {

        public static void shiftBox(int pos, ref TextBox box)
        {
            // The left edge moves to pos while the right edge stays put. For example, X 100, width
            // 200 and pos 120 give delta 20 and width 180, with the right edge still at 300.
            int delta = pos - box.Location.X;
            box.Location = setPoint(pos, box.Location);
            box.Width -= delta;

        }

        public static void alignLabel(ref Label label, Control box)
        {
            // The +1 rounds the half up: box height 23 and label height 14 give (23-14+1)/2 = 5.
            int delta = (box.Size.Height - label.Size.Height + 1) / 2;
            Point tmp = label.Location;
            tmp.Y = box.Location.Y + delta;
            label.Location = tmp;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        }

        public static void setBoxLabel(string text, ref Label label, ref TextBox box)
        {
            label.Text = text;
            // The text is set before measuring, so the box starts at the label's current right
            // edge.
            shiftBox(label.Location.X + label.Width, ref box);
            alignLabel(ref label, box);
        }

        /// <summary>
        /// Point is a struct, so the caller passes a copy and must assign the returned value back.
        /// </summary>
        public static Point shiftPoint(int delta, Point p)
        {
            p.X += delta;
            return p;
        }

        public static Point setPoint(int pos, Point p)
        {
            p.X = pos;
            return p;
        }

        public static ToolTip getToolTip()
        {
            return new ToolTip { AutoPopDelay = 10000, InitialDelay = 100, ReshowDelay = 500, ShowAlways = true, IsBalloon = true };
        }

    }
}
