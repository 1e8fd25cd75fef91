// Stand-in for Excel's main window: the open workbooks' sheets as read-only grids, one tab per
// sheet, under the menu bar and toolbars of the Application's command bars. Visible may be set from
// a worker thread: the window then opens on the thread of the program's open window, else on the
// calling thread, whose message loop must run. It redraws when a workbook changes; closing it
// quits that Excel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    internal class ExcelWindow : Form
    {
        private static readonly Dictionary<Application, ExcelWindow> windows = new Dictionary<Application, ExcelWindow>();

        private readonly Application application;
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        private string shown = "";

        private ExcelWindow(Application application)
        {
            this.application = application;
            Text = "Excel";
            Size = new Size(1000, 640);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(tabs);
            application.CommandBars.Attach(this);
            timer.Tick += (s, e) => Redraw();
            timer.Start();
            Redraw();
            FormClosed += (s, e) =>
            {
                timer.Stop();
                lock (windows)
                    windows.Remove(application);
                application.WindowClosed();
            };
        }

        internal static void Open(Application application)
        {
            Run(() =>
            {
                ExcelWindow window = new ExcelWindow(application);
                lock (windows)
                    windows[application] = window;
                window.Show();
                window.Activate();
            });
        }

        internal static void CloseFor(Application application)
        {
            ExcelWindow window;
            lock (windows)
                windows.TryGetValue(application, out window);
            if (window != null)
                Run(() => window.Close());
        }

        /// <summary>Runs the action on the thread of the program's open window, if there is one.</summary>
        private static void Run(Action action)
        {
            Form owner = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is ExcelWindow) && f.IsHandleCreated);
            if (owner != null && owner.InvokeRequired)
                owner.Invoke(action);
            else
                action();
        }

        private void Redraw()
        {
            List<Worksheet> sheets = application.Workbooks.List.SelectMany(b => b.Worksheets.List).ToList();
            string state = string.Join("|", sheets.Select(s => s.Workbook.Name + "/" + s.Name + "/" + s.Workbook.Version));
            if (state == shown)
                return;
            shown = state;
            Workbook active = application.ActiveWorkbook;
            Text = (active == null ? "" : active.Name + " - ") + "Excel";
            int selected = tabs.SelectedIndex;
            tabs.TabPages.Clear();
            foreach (Worksheet sheet in sheets)
            {
                TabPage page = new TabPage(application.Workbooks.Count > 1 ? sheet.Workbook.Name + " - " + sheet.Name : sheet.Name);
                page.Controls.Add(Grid(sheet));
                tabs.TabPages.Add(page);
            }
            if (selected >= 0 && selected < tabs.TabPages.Count)
                tabs.SelectedIndex = selected;
        }

        /// <summary>
        /// The grid is read-only and ignores the sheet's merges, frozen panes and most formats, so
        /// unlike Excel its cells can't be edited and merged ranges show as separate cells.
        /// </summary>
        private static DataGridView Grid(Worksheet sheet)
        {
            DataGridView grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersWidth = 50
            };
            lock (sheet)
            {
                Range used = sheet.UsedRange;
                // At least 20 rows and 10 columns are drawn and nothing past the used range, where
                // Excel's grid runs on to the sheet's last row and column.
                int rows = Math.Max(used.Row2, 20), columns = Math.Max(used.Column2, 10);
                for (int c = 1; c <= columns; c++)
                {
                    ColumnInfo info;
                    sheet.ColumnInfos.TryGetValue(c, out info);
                    DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn
                    {
                        HeaderText = Worksheet.ColumnLetters(c),
                        SortMode = DataGridViewColumnSortMode.NotSortable,
                        Width = info != null && info.Width.HasValue ? (int)(info.Width.Value * 7) + 5 : 64,
                        Visible = info == null || !info.Hidden
                    };
                    column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                    grid.Columns.Add(column);
                }
                grid.Rows.Add(rows);
                foreach (KeyValuePair<Tuple<int, int>, Cell> c in sheet.Cells_)
                {
                    if (c.Key.Item1 > rows || c.Key.Item2 > columns)
                        continue;
                    DataGridViewCell cell = grid.Rows[c.Key.Item1 - 1].Cells[c.Key.Item2 - 1];
                    cell.Value = Show(c.Value);
                    string value;
                    if (c.Value.Link != null)
                        cell.Style.ForeColor = Color.Blue;
                    if (c.Value.Format.TryGetValue("Font.Bold", out value) && value == "True")
                        cell.Style.Font = new System.Drawing.Font(grid.Font, FontStyle.Bold);
                    if (c.Value.Format.TryGetValue("Interior.Color", out value) && value != "16777215" && value != Color.White.ToArgb().ToString(CultureInfo.InvariantCulture))
                        cell.Style.BackColor = ToColor(value);
                }
                for (int r = 0; r < rows; r++)
                    grid.Rows[r].HeaderCell.Value = (r + 1).ToString(CultureInfo.InvariantCulture);
            }
            return grid;
        }

        private static string Show(Cell cell)
        {
            string format;
            if (cell.Value is double && cell.Format.TryGetValue("NumberFormat", out format) && format.Contains("yyyy"))
                return DateTime.FromOADate((double)cell.Value).ToString("M-d-yyyy H:mm", CultureInfo.InvariantCulture);
            return Convert.ToString(cell.Value, CultureInfo.CurrentCulture);
        }

        /// <summary>Excel colours are BGR numbers; ARGB ones (negative) come from Color.ToArgb.</summary>
        private static Color ToColor(string value)
        {
            int n = int.Parse(value, CultureInfo.InvariantCulture);
            return n < 0 ? Color.FromArgb(n) : Color.FromArgb(n & 0xFF, (n >> 8) & 0xFF, (n >> 16) & 0xFF);
        }
    }
}
