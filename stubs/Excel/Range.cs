// Stand-in for Excel's Range (Microsoft.Office.Interop.Excel): a rectangle of a sheet, a whole
// row or a whole column. The indexer is dynamic, as the code that uses it needs, and counts from
// the range's top-left cell without stopping at its edge. Formats set on whole columns are kept
// per column; other formats, values and links per cell.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal enum Kind
        {
            Cells,
            Rows,
            Columns
        }

        private readonly Worksheet sheet;
        private readonly Kind kind;

        internal Range(Worksheet sheet, int row1, int column1, int row2, int column2, Kind kind)
        {
            this.sheet = sheet;
            Row1 = row1;
            Column1 = column1;
            Row2 = row2;
            Column2 = column2;
            this.kind = kind;
        }

        internal int Row1 { get; private set; }
        internal int Column1 { get; private set; }
        internal int Row2 { get; private set; }
        internal int Column2 { get; private set; }

        private bool WholeColumns
        {
            get { return Row1 == 1 && Row2 == Worksheet.MaxRow; }
        }

        private bool WholeRows
        {
            get { return Column1 == 1 && Column2 == Worksheet.MaxColumn; }
        }

        /// <summary>
        /// A cell counted from this range's top-left cell; on Rows a whole row, on Columns a whole
        /// column (by number or letters).
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (kind == Kind.Rows)
                {
                    int row = Row1 + Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture) - 1;
                    return new Range(sheet, row, 1, row, Worksheet.MaxColumn, Kind.Rows);
                }
                if (kind == Kind.Columns)
                {
                    int column = RowIndex is string && !((string)RowIndex).All(char.IsDigit)
                        ? Worksheet.ColumnNumber((string)RowIndex)
                        : Column1 + Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture) - 1;
                    return new Range(sheet, 1, column, Worksheet.MaxRow, column, Kind.Columns);
                }
                int r = Row1 + Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture) - 1;
                int c = Column1 + Convert.ToInt32(ColumnIndex, CultureInfo.InvariantCulture) - 1;
                return new Range(sheet, r, c, r, c, Kind.Cells);
            }
            set
            {
                Range target = this[RowIndex, ColumnIndex];
                target.Value2 = value;
            }
        }

        public int Count
        {
            get { return kind == Kind.Rows ? Row2 - Row1 + 1 : kind == Kind.Columns ? Column2 - Column1 + 1 : (Row2 - Row1 + 1) * (Column2 - Column1 + 1); }
        }

        public Range Rows
        {
            get { return new Range(sheet, Row1, Column1, Row2, Column2, Kind.Rows); }
        }

        public Range Columns
        {
            get { return new Range(sheet, Row1, Column1, Row2, Column2, Kind.Columns); }
        }

        public Range Cells
        {
            get { return new Range(sheet, Row1, Column1, Row2, Column2, Kind.Cells); }
        }

        public Range EntireColumn
        {
            get { return new Range(sheet, 1, Column1, Worksheet.MaxRow, Column2, Kind.Columns); }
        }

        /// <summary>The top-left cell's value: a string, a double or null when empty.</summary>
        public object Value2
        {
            // Only the top-left cell is read, even for a multi-cell range, for which Excel returns
            // a two-dimensional array of values.
            get
            {
                lock (sheet)
                {
                    Cell cell = sheet.GetCell(Row1, Column1, false);
                    return cell == null ? null : cell.Value;
                }
            }
            set
            {
                object stored = Normalize(value);
                ForCells(cell => cell.Value = stored, stored != null);
            }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(this); }
        }

        public Font Font
        {
            get { return new Font(this); }
        }

        public Interior Interior
        {
            get { return new Interior(this); }
        }

        public Borders Borders
        {
            get { return new Borders(this); }
        }

        public object NumberFormat
        {
            get { return GetFormat("NumberFormat"); }
            set { SetFormat("NumberFormat", value); }
        }

        /// <summary>
        /// This shares the NumberFormat key, so format codes are not translated to or from the
        /// user's language as Excel does.
        /// </summary>
        public object NumberFormatLocal
        {
            get { return GetFormat("NumberFormat"); }
            set { SetFormat("NumberFormat", value); }
        }

        public object HorizontalAlignment
        {
            get { return GetFormat("HorizontalAlignment"); }
            set { SetFormat("HorizontalAlignment", value); }
        }

        public object VerticalAlignment
        {
            get { return GetFormat("VerticalAlignment"); }
            set { SetFormat("VerticalAlignment", value); }
        }

        public object WrapText
        {
            get { return GetFormat("WrapText"); }
            set { SetFormat("WrapText", value); }
        }

        public object ColumnWidth
        {
            // The first column's width is returned even when the range's columns differ in width,
            // where Excel gives null.
            get { return sheet.GetColumn(Column1).Width; }
            set { ForColumns(info => info.Width = Convert.ToDouble(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Hidden always acts on columns here, even on a Rows range, which Excel would hide as
        /// rows.
        /// </summary>
        public object Hidden
        {
            get { return sheet.GetColumn(Column1).Hidden; }
            set { ForColumns(info => info.Hidden = Convert.ToBoolean(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>Inserts blank rows (shift down) or columns (shift right) where this range is.</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            bool rows = kind == Kind.Rows || (kind != Kind.Columns && (WholeRows || (Shift is XlInsertShiftDirection && (XlInsertShiftDirection)Shift == XlInsertShiftDirection.xlShiftDown)));
            if (rows)
                sheet.InsertRows(Row1, Row2 - Row1 + 1);
            else
                sheet.InsertColumns(Column1, Column2 - Column1 + 1);
            return true;
        }

        /// <summary>Merges the range, replacing the merges it overlaps.</summary>
        public void Merge(object Across = null)
        {
            lock (sheet)
            {
                sheet.Merges.RemoveAll(m => m[0] <= Row2 && m[2] >= Row1 && m[1] <= Column2 && m[3] >= Column1);
                sheet.Merges.Add(new[] { Row1, Column1, Row2, Column2 });
            }
            sheet.Changed();
        }

        public object Select()
        {
            sheet.Activate();
            // Only the top-left cell becomes the selection, where Excel selects the whole range.
            sheet.Selected = new[] { Row1, Column1 };
            return true;
        }

        internal object GetFormat(string key)
        {
            lock (sheet)
            {
                Cell cell = sheet.GetCell(Row1, Column1, false);
                string value;
                return cell != null && cell.Format.TryGetValue(key, out value) ? value : null;
            }
        }

        internal void SetFormat(string key, object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (WholeColumns)
                ForColumns(info => info.Format[key] = text);
            ForCells(cell => cell.Format[key] = text, true);
        }

        /// <summary>
        /// Runs the action on this range's cells: every cell of an ordinary range (made when
        /// create is set), the existing cells of whole rows or columns.
        /// </summary>
        internal void ForCells(Action<Cell> action, bool create)
        {
            lock (sheet)
            {
                if (WholeColumns || WholeRows)
                {
                    foreach (KeyValuePair<Tuple<int, int>, Cell> c in sheet.Cells_.Where(c => c.Key.Item1 >= Row1 && c.Key.Item1 <= Row2 && c.Key.Item2 >= Column1 && c.Key.Item2 <= Column2).ToList())
                        action(c.Value);
                }
                else
                {
                    for (int r = Row1; r <= Row2; r++)
                    {
                        for (int c = Column1; c <= Column2; c++)
                        {
                            Cell cell = sheet.GetCell(r, c, create);
                            if (cell != null)
                                action(cell);
                        }
                    }
                }
            }
            sheet.Changed();
        }

        private void ForColumns(Action<ColumnInfo> action)
        {
            lock (sheet)
            {
                // At most 1001 columns from Column1 are changed, where Excel applies the change to
                // every column of the range.
                for (int c = Column1; c <= Math.Min(Column2, Column1 + 1000); c++)
                    action(sheet.GetColumn(c));
            }
            sheet.Changed();
        }

        private static object Normalize(object value)
        {
            if (value == null || value == Missing.Value || (value is string && ((string)value).Length == 0))
                return null;
            if (value is string)
                return value;
            if (value is DateTime)
                return ((DateTime)value).ToOADate();
            // Booleans are stored as the strings True and False, where Excel keeps them as boolean
            // values.
            if (value is bool)
                return value.ToString();
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    public class Hyperlinks
    {
        private readonly Range range;

        internal Hyperlinks(Range range)
        {
            this.range = range;
        }

        /// <summary>Links the anchor's cells to Address, showing TextToDisplay (or the address).</summary>
        public object Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            string text = TextToDisplay is string ? (string)TextToDisplay : Address;
            ((Range)Anchor).ForCells(cell =>
            {
                cell.Link = Address;
                cell.SubAddress = SubAddress as string ?? "";
                cell.Value = string.IsNullOrEmpty(text) ? null : text;
            }, true);
            // The anchor range is returned, where Excel returns the new Hyperlink object.
            return Anchor;
        }

        /// <summary>Removes the links and keeps the cells' values.</summary>
        public void Delete()
        {
            range.ForCells(cell => cell.Link = null, false);
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Bold
        {
            get { return range.GetFormat("Font.Bold"); }
            set { range.SetFormat("Font.Bold", value); }
        }

        public object Name
        {
            get { return range.GetFormat("Font.Name"); }
            set { range.SetFormat("Font.Name", value); }
        }

        public object Size
        {
            get { return range.GetFormat("Font.Size"); }
            set { range.SetFormat("Font.Size", value); }
        }

        public object Color
        {
            get { return range.GetFormat("Font.Color"); }
            set { range.SetFormat("Font.Color", value); }
        }

        public object Underline
        {
            get { return range.GetFormat("Font.Underline"); }
            set { range.SetFormat("Font.Underline", value); }
        }
    }

    public class Interior
    {
        private readonly Range range;

        internal Interior(Range range)
        {
            this.range = range;
        }

        public object Color
        {
            get { return range.GetFormat("Interior.Color"); }
            set { range.SetFormat("Interior.Color", value); }
        }

        public object Pattern
        {
            get { return range.GetFormat("Interior.Pattern"); }
            set { range.SetFormat("Interior.Pattern", value); }
        }
    }

    public class Borders
    {
        private readonly Range range;

        internal Borders(Range range)
        {
            this.range = range;
        }

        public object Color
        {
            get { return range.GetFormat("Borders.Color"); }
            set { range.SetFormat("Borders.Color", value); }
        }

        public object LineStyle
        {
            get { return range.GetFormat("Borders.LineStyle"); }
            set { range.SetFormat("Borders.LineStyle", value); }
        }
    }
}
