using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace HTMLReportEngine
{
    /// <summary>One report column: the grid column it shows, its caption, width in pixels and header colour.</summary>
    public class Field
    {
        public string FieldName { get; }
        public string Caption { get; }
        public int Width { get; }
        public Color HeaderBackColor { get; }

        public Field(string fieldName, string caption, int width, Color headerBackColor)
        {
            FieldName = fieldName;
            Caption = caption;
            Width = width;
            HeaderBackColor = headerBackColor;
        }
    }

    /// <summary>
    /// Writes the rows of a DataGridView as an HTML page: the title, then one table column per field.
    /// </summary>
    public class Report
    {
        public string ReportTitle { get; set; } = "";
        public List<Field> ReportFields { get; } = new List<Field>();

        /// <summary>
        /// A field shows the visible grid column whose Name or HeaderText equals its name (ignoring
        /// case). A field without such a column takes the first unused visible column between the
        /// columns of the matched fields before and after it, so "Target mailbox" listed between
        /// "Source type" and "Target type" shows the column "Target" that lies between them. A
        /// field left without a column gets empty cells.
        /// </summary>
        public void SaveReport(DataGridView grid, string path)
        {
            List<DataGridViewColumn> columns = grid.Columns.Cast<DataGridViewColumn>()
                .Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            int[] map = new int[ReportFields.Count];
            bool[] used = new bool[columns.Count];
            for (int f = 0; f < map.Length; f++)
            {
                string name = (ReportFields[f].FieldName ?? "").Trim();
                map[f] = columns.FindIndex(c => string.Equals(c.Name.Trim(), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals((c.HeaderText ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase));
                if (map[f] >= 0 && used[map[f]]) map[f] = -1;
                if (map[f] >= 0) used[map[f]] = true;
            }
            for (int f = 0; f < map.Length; f++)
            {
                if (map[f] >= 0) continue;
                int lo = 0, hi = columns.Count;
                for (int p = f - 1; p >= 0; p--) if (map[p] >= 0) { lo = map[p] + 1; break; }
                for (int n = f + 1; n < map.Length; n++) if (map[n] >= 0) { hi = map[n]; break; }
                for (int c = lo; c < hi; c++)
                {
                    if (!used[c]) { map[f] = c; used[c] = true; break; }
                }
            }

            StringBuilder html = new StringBuilder();
            string title = WebUtility.HtmlEncode(ReportTitle ?? "");
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + title + "</title>");
            html.AppendLine("<style>body{font-family:Segoe UI,Arial,sans-serif;font-size:13px;color:#333}"
                + "table{border-collapse:collapse}th,td{border:1px solid #bbb;padding:4px 6px;text-align:left;vertical-align:top}</style>");
            html.AppendLine("</head><body>");
            html.AppendLine("<h2>" + title + "</h2>");
            html.AppendLine("<table>");
            html.Append("<tr>");
            foreach (Field field in ReportFields)
            {
                html.Append("<th style=\"width:" + field.Width + "px;background-color:" + ColorTranslator.ToHtml(field.HeaderBackColor) + "\">"
                    + WebUtility.HtmlEncode(field.Caption ?? "") + "</th>");
            }
            html.AppendLine("</tr>");
            foreach (DataGridViewRow row in grid.Rows)
            {
                if (row.IsNewRow || !row.Visible) continue;
                html.Append("<tr>");
                foreach (int c in map)
                {
                    string text = c < 0 ? "" : CellText(row.Cells[columns[c].Index]);
                    html.Append("<td>" + WebUtility.HtmlEncode(text) + "</td>");
                }
                html.AppendLine("</tr>");
            }
            html.AppendLine("</table>");
            html.AppendLine("</body></html>");
            File.WriteAllText(path, html.ToString(), new UTF8Encoding(false));
        }

        /// <summary>The text the grid shows for a cell (a progress cell gives e.g. "45%"); images give "".</summary>
        private static string CellText(DataGridViewCell cell)
        {
            try
            {
                if (cell.FormattedValue is string s) return s;
            }
            catch (Exception)
            {
                // A value the cell cannot format falls back to the raw value.
            }
            return cell.Value is Image ? "" : Convert.ToString(cell.Value) ?? "";
        }
    }
}
