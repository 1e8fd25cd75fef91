// Stand-in for Excel's worksheets and ranges (Microsoft.Office.Interop.Excel): cells with values
// (text or numbers), hyperlinks and formats, column widths and hidden columns, merges, custom
// properties and row and column inserts that move the cells after them. UsedRange starts at A1
// and ends at the last cell holding a value or a link; formats alone do not extend it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    internal class Cell
    {
        internal object Value;
        internal string Link;
        internal string SubAddress;
        internal readonly Dictionary<string, string> Format = new Dictionary<string, string>();

        internal bool Used
        {
            get { return Value != null || Link != null; }
        }
    }

    internal class ColumnInfo
    {
        internal double? Width;
        internal bool Hidden;
        internal readonly Dictionary<string, string> Format = new Dictionary<string, string>();
    }

    public class Worksheet
    {
        internal const int MaxRow = 1048576;
        internal const int MaxColumn = 16384;

        internal readonly Dictionary<Tuple<int, int>, Cell> Cells_ = new Dictionary<Tuple<int, int>, Cell>();
        internal readonly Dictionary<int, ColumnInfo> ColumnInfos = new Dictionary<int, ColumnInfo>();
        internal readonly List<int[]> Merges = new List<int[]>();
        internal int[] Selected = { 1, 1 };
        internal int[] Freeze;

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            CustomProperties = new CustomProperties();
        }

        internal Workbook Workbook { get; private set; }

        public string Name { get; set; }

        public CustomProperties CustomProperties { get; private set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, MaxRow, MaxColumn, Range.Kind.Cells); }
        }

        public Range Rows
        {
            get { return new Range(this, 1, 1, MaxRow, MaxColumn, Range.Kind.Rows); }
        }

        public Range Columns
        {
            get { return new Range(this, 1, 1, MaxRow, MaxColumn, Range.Kind.Columns); }
        }

        /// <summary>From A1 to the last row and column holding a value or a link (A1 when empty).</summary>
        public Range UsedRange
        {
            get
            {
                lock (this)
                {
                    List<Tuple<int, int>> used = Cells_.Where(c => c.Value.Used).Select(c => c.Key).ToList();
                    int rows = used.Count == 0 ? 1 : used.Max(k => k.Item1);
                    int columns = used.Count == 0 ? 1 : used.Max(k => k.Item2);
                    return new Range(this, 1, 1, rows, columns, Range.Kind.Cells);
                }
            }
        }

        /// <summary>The rectangle spanned by two cells (ranges or A1 addresses).</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Range first = ToRange(Cell1);
            Range second = Cell2 == null || Cell2 == Missing.Value ? first : ToRange(Cell2);
            return new Range(this, Math.Min(first.Row1, second.Row1), Math.Min(first.Column1, second.Column1),
                Math.Max(first.Row2, second.Row2), Math.Max(first.Column2, second.Column2), Range.Kind.Cells);
        }

        public void Activate()
        {
            Workbook.Worksheets.Active = this;
        }

        private Range ToRange(object cell)
        {
            if (cell is Range)
                return (Range)cell;
            string[] parts = cell.ToString().Split(':');
            int[] a = Address(parts[0]);
            int[] b = parts.Length > 1 ? Address(parts[1]) : a;
            return new Range(this, a[0], a[1], b[0], b[1], Range.Kind.Cells);
        }

        private static int[] Address(string address)
        {
            // Only an address of letters then digits parses, with any dollar signs dropped. A
            // whole column or row such as A:A or 3:3, or a defined name, fails the match and makes
            // int.Parse throw, while Excel accepts them.
            Match m = Regex.Match(address.Replace("$", ""), @"^([A-Za-z]+)(\d+)$");
            return new[] { int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), ColumnNumber(m.Groups[1].Value) };
        }

        internal static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters.ToUpperInvariant())
                n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        internal static string ColumnLetters(int column)
        {
            string letters = "";
            for (; column > 0; column = (column - 1) / 26)
                letters = (char)('A' + (column - 1) % 26) + letters;
            return letters;
        }

        internal Cell GetCell(int row, int column, bool create)
        {
            Tuple<int, int> key = Tuple.Create(row, column);
            Cell cell;
            if (!Cells_.TryGetValue(key, out cell) && create)
            {
                cell = new Cell();
                ColumnInfo info;
                if (ColumnInfos.TryGetValue(column, out info))
                {
                    foreach (KeyValuePair<string, string> f in info.Format)
                        cell.Format[f.Key] = f.Value;
                }
                Cells_[key] = cell;
            }
            return cell;
        }

        internal ColumnInfo GetColumn(int column)
        {
            ColumnInfo info;
            if (!ColumnInfos.TryGetValue(column, out info))
                ColumnInfos[column] = info = new ColumnInfo();
            return info;
        }

        internal void Changed()
        {
            Workbook.Version++;
        }

        /// <summary>Opens count blank rows at row, moving the rows from there down.</summary>
        internal void InsertRows(int row, int count)
        {
            lock (this)
            {
                // Cells and merges pushed past MaxRow keep row numbers beyond the sheet, and the
                // opened rows stay blank with no format. Excel refuses an insert that would push
                // nonblank cells off the sheet, and by default gives inserted rows the format of
                // the row above.
                foreach (KeyValuePair<Tuple<int, int>, Cell> c in Cells_.Where(c => c.Key.Item1 >= row).OrderByDescending(c => c.Key.Item1).ToList())
                {
                    Cells_.Remove(c.Key);
                    Cells_[Tuple.Create(c.Key.Item1 + count, c.Key.Item2)] = c.Value;
                }
                foreach (int[] m in Merges)
                {
                    if (m[0] >= row)
                        m[0] += count;
                    if (m[2] >= row)
                        m[2] += count;
                }
            }
            Changed();
        }

        /// <summary>Opens count blank columns at column, moving the columns from there right.</summary>
        internal void InsertColumns(int column, int count)
        {
            lock (this)
            {
                // As with rows, cells, column settings and merges may move past MaxColumn, and the
                // opened columns get no format. Excel refuses to push nonblank cells off the
                // sheet, and by default copies the format of the column to the left.
                foreach (KeyValuePair<Tuple<int, int>, Cell> c in Cells_.Where(c => c.Key.Item2 >= column).OrderByDescending(c => c.Key.Item2).ToList())
                {
                    Cells_.Remove(c.Key);
                    Cells_[Tuple.Create(c.Key.Item1, c.Key.Item2 + count)] = c.Value;
                }
                foreach (int key in ColumnInfos.Keys.Where(k => k >= column).OrderByDescending(k => k).ToList())
                {
                    ColumnInfos[key + count] = ColumnInfos[key];
                    ColumnInfos.Remove(key);
                }
                foreach (int[] m in Merges)
                {
                    if (m[1] >= column)
                        m[1] += count;
                    if (m[3] >= column)
                        m[3] += count;
                }
            }
            Changed();
        }

        internal void Save(XmlElement e)
        {
            lock (this)
            {
                e.SetAttribute("Name", Name);
                if (Freeze != null)
                    e.SetAttribute("Freeze", Freeze[0] + "," + Freeze[1]);
                foreach (CustomProperty p in CustomProperties.List)
                {
                    XmlElement pe = Child(e, "Property");
                    pe.SetAttribute("Name", p.Name);
                    pe.SetAttribute("Value", Convert.ToString(p.Value, CultureInfo.InvariantCulture));
                }
                foreach (KeyValuePair<int, ColumnInfo> c in ColumnInfos.OrderBy(c => c.Key))
                {
                    XmlElement ce = Child(e, "Column");
                    ce.SetAttribute("Index", c.Key.ToString(CultureInfo.InvariantCulture));
                    if (c.Value.Width.HasValue)
                        ce.SetAttribute("Width", c.Value.Width.Value.ToString("R", CultureInfo.InvariantCulture));
                    if (c.Value.Hidden)
                        ce.SetAttribute("Hidden", "true");
                    SaveFormat(ce, c.Value.Format);
                }
                foreach (int[] m in Merges)
                    Child(e, "Merge").SetAttribute("Area", string.Join(",", m));
                foreach (KeyValuePair<Tuple<int, int>, Cell> c in Cells_.OrderBy(c => c.Key.Item1).ThenBy(c => c.Key.Item2))
                {
                    XmlElement ce = Child(e, "Cell");
                    ce.SetAttribute("Row", c.Key.Item1.ToString(CultureInfo.InvariantCulture));
                    ce.SetAttribute("Column", c.Key.Item2.ToString(CultureInfo.InvariantCulture));
                    if (c.Value.Value is double)
                        ce.SetAttribute("Number", ((double)c.Value.Value).ToString("R", CultureInfo.InvariantCulture));
                    else if (c.Value.Value != null)
                        ce.SetAttribute("Text", c.Value.Value.ToString());
                    if (c.Value.Link != null)
                    {
                        ce.SetAttribute("Link", c.Value.Link);
                        ce.SetAttribute("SubAddress", c.Value.SubAddress ?? "");
                    }
                    SaveFormat(ce, c.Value.Format);
                }
            }
        }

        internal void Load(XmlElement e)
        {
            if (e.HasAttribute("Freeze"))
                Freeze = e.GetAttribute("Freeze").Split(',').Select(int.Parse).ToArray();
            foreach (XmlElement pe in e.SelectNodes("Property"))
                CustomProperties.Add(pe.GetAttribute("Name"), pe.GetAttribute("Value"));
            foreach (XmlElement ce in e.SelectNodes("Column"))
            {
                ColumnInfo info = GetColumn(int.Parse(ce.GetAttribute("Index"), CultureInfo.InvariantCulture));
                if (ce.HasAttribute("Width"))
                    info.Width = double.Parse(ce.GetAttribute("Width"), CultureInfo.InvariantCulture);
                info.Hidden = ce.GetAttribute("Hidden") == "true";
                LoadFormat(ce, info.Format);
            }
            foreach (XmlElement me in e.SelectNodes("Merge"))
                Merges.Add(me.GetAttribute("Area").Split(',').Select(int.Parse).ToArray());
            foreach (XmlElement ce in e.SelectNodes("Cell"))
            {
                Cell cell = new Cell();
                if (ce.HasAttribute("Number"))
                    cell.Value = double.Parse(ce.GetAttribute("Number"), CultureInfo.InvariantCulture);
                else if (ce.HasAttribute("Text"))
                    cell.Value = ce.GetAttribute("Text");
                if (ce.HasAttribute("Link"))
                {
                    cell.Link = ce.GetAttribute("Link");
                    cell.SubAddress = ce.GetAttribute("SubAddress");
                }
                LoadFormat(ce, cell.Format);
                Cells_[Tuple.Create(int.Parse(ce.GetAttribute("Row"), CultureInfo.InvariantCulture), int.Parse(ce.GetAttribute("Column"), CultureInfo.InvariantCulture))] = cell;
            }
        }

        private static void SaveFormat(XmlElement e, Dictionary<string, string> format)
        {
            foreach (KeyValuePair<string, string> f in format)
            {
                XmlElement fe = Child(e, "Format");
                fe.SetAttribute("Name", f.Key);
                fe.SetAttribute("Value", f.Value);
            }
        }

        private static void LoadFormat(XmlElement e, Dictionary<string, string> format)
        {
            foreach (XmlElement fe in e.SelectNodes("Format"))
                format[fe.GetAttribute("Name")] = fe.GetAttribute("Value");
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }
    }
}
