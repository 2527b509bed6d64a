/*
 * Draws a progress bar in each cell of a DataGridView column. Percent turns the raw cell value
 * into a number and Caption turns that number into text. GetFormattedValue uses both for the
 * cell's text. Paint lets the base cell draw background and border, then draws the bar and caption
 * on top. Because both paths go through Percent, the caption and the bar always come from the same
 * number.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Sample
{
    /// <summary>A read-only DataGridView column whose cells draw a progress bar with its percentage.</summary>
    public class DataGridViewProgressColumn : DataGridViewColumn
    {
        public DataGridViewProgressColumn() : base(new DataGridViewProgressCell())
        {
        }
    }

    /// <summary>
    /// Shows an int or numeric string (a trailing "%" allowed) as a bar from 0 to 100; -1 reads
    /// "Not started", -2 "Failed", an empty value nothing.
    /// </summary>
    public class DataGridViewProgressCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// A null EditType means the cell has no editing control, which keeps the column read-only.
        /// </summary>
        public override Type EditType => null;

        /// <summary>The percentage 0-100, -1, -2, or null when the value is empty or not a number.</summary>
        internal static int? Percent(object value)
        {
            double number;
            if (value == null || value is DBNull) return null;
            if (value is string s)
            {
                // Parsing uses the invariant culture, so "42.5" and " 75% " parse but "42,5" gives
                // null. NumberStyles.Float allows the space left after removing the percent sign.
                if (!double.TryParse(s.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out number)) return null;
            }
            else
            {
                // Non-strings such as int, long or decimal go through Convert. Any value that
                // cannot convert gives null instead of an exception.
                try { number = Convert.ToDouble(value, CultureInfo.InvariantCulture); }
                catch (Exception) { return null; }
            }
            // Only exactly -1 and -2 survive as markers. Every other value is clamped and rounded:
            // -5 gives 0, 150 gives 100, 99.6 gives 100, and 12.5 gives 12 because Math.Round
            // rounds halves to even.
            if (number == -1 || number == -2) return (int)number;
            return (int)Math.Round(Math.Max(0, Math.Min(100, number)));
        }

        internal static string Caption(int? percent)
        {
            if (percent == null) return "";
            if (percent == -1) return "Not started";
            if (percent == -2) return "Failed";
            return percent + "%";
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
            TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            return Caption(Percent(value));
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // The base draws background, border and selection, but no text, because the
            // ContentForeground flag is removed and an empty formatted value is passed.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, "", errorText, cellStyle,
                advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);
            // When the grid asks for no foreground, nothing more is drawn.
            if ((paintParts & DataGridViewPaintParts.ContentForeground) == 0) return;
            int? percent = Percent(value);
            if (percent == null) return;

            Rectangle borders = BorderWidths(advancedBorderStyle);
            // The bar sits 3 pixels inside the borders on each side. For example, a cell 100 wide
            // with 1-pixel left and right borders gives a bar 92 wide.
            Rectangle bar = new Rectangle(cellBounds.X + borders.Left + 3, cellBounds.Y + borders.Top + 3,
                cellBounds.Width - borders.Left - borders.Right - 6, cellBounds.Height - borders.Top - borders.Bottom - 6);
            // Cells too small for a positive rectangle are left with only the base painting.
            if (bar.Width <= 0 || bar.Height <= 0) return;
            Color textColor = Color.FromArgb(60, 60, 60);
            if (percent >= 0)
            {
                using (Brush back = new SolidBrush(Color.FromArgb(230, 230, 230)))
                using (Brush fill = new SolidBrush(Color.FromArgb(106, 176, 76)))
                using (Pen frame = new Pen(Color.FromArgb(180, 180, 180)))
                {
                    graphics.FillRectangle(back, bar);
                    // The fill uses integer arithmetic: 50% of 92 fills 46 pixels, while 1% of 92
                    // fills 0.
                    graphics.FillRectangle(fill, bar.X, bar.Y, bar.Width * percent.Value / 100, bar.Height);
                    // DrawRectangle covers width plus one pixel, so 1 is subtracted to keep the
                    // frame inside the bar.
                    graphics.DrawRectangle(frame, bar.X, bar.Y, bar.Width - 1, bar.Height - 1);
                }
            }
            else if (percent == -2)
            {
                // -1 shows only a grey "Not started" caption and -2 a red "Failed" one; neither
                // draws a bar.
                textColor = Color.Red;
            }
            TextRenderer.DrawText(graphics, Caption(percent), cellStyle.Font, bar, textColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }
}
