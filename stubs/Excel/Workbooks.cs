// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): the Application, its
// workbooks and their sheets, with only the members the export library and the Excel add-in call.
// A workbook is kept in memory and written to one XML file (SaveAs/Save) that Open reads back
// with its properties, sheets, custom properties, cells, links, formats and merges. An open
// workbook keeps its file in use until it is closed. Visible shows a plain window (ExcelWindow.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlInsertShiftDirection
    {
        xlShiftToRight = -4161,
        xlShiftDown = -4121
    }

    public enum XlHAlign
    {
        xlHAlignGeneral = 1,
        xlHAlignCenter = -4108,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }

    public enum XlVAlign
    {
        xlVAlignTop = -4160,
        xlVAlignCenter = -4108,
        xlVAlignBottom = -4107
    }

    public enum XlPattern
    {
        xlPatternSolid = 1
    }

    public enum XlLineStyle
    {
        xlContinuous = 1
    }

    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143
    }

    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3
    }

    public class Application
    {
        private bool visible;

        public Application()
        {
            Workbooks = new Workbooks(this);
            CommandBars = new CommandBars();
        }

        public Workbooks Workbooks { get; private set; }

        /// <summary>Excel's menu bar and toolbars, drawn on its window.</summary>
        public CommandBars CommandBars { get; private set; }

        public Workbook ActiveWorkbook
        {
            get { return Workbooks.Active; }
        }

        public Window ActiveWindow
        {
            get { return ActiveWorkbook == null ? null : ActiveWorkbook.Window; }
        }

        /// <summary>Shows or hides Excel's window; false again once the user has closed it.</summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (value && !visible)
                    ExcelWindow.Open(this);
                else if (!value && visible)
                    ExcelWindow.CloseFor(this);
                visible = value;
            }
        }

        internal void WindowClosed()
        {
            visible = false;
            Quit();
        }

        /// <summary>Closes every workbook without saving.</summary>
        public void Quit()
        {
            foreach (Workbook book in Workbooks.List.ToList())
                book.Close(false, Type.Missing, Type.Missing);
            if (visible)
                Visible = false;
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application application;
        internal readonly List<Workbook> List = new List<Workbook>();

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        internal Workbook Active { get; set; }

        public int Count
        {
            get { return List.Count; }
        }

        public Workbook this[object Index]
        {
            // Only a number is accepted here; Excel also finds a workbook by its name, which in
            // this stub fails in Convert.ToInt32.
            get { return List[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new workbook with one blank sheet.</summary>
        public Workbook Add(object Template)
        {
            // Template is ignored, so every new workbook starts with one blank sheet, where Excel
            // would base the workbook on the template.
            Workbook book = new Workbook(application, "Book" + (List.Count + 1));
            book.Worksheets.AddSheet("Sheet1");
            List.Add(book);
            Active = book;
            return book;
        }

        /// <summary>Opens a file written by SaveAs or Save; read-only when another holds it open.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            // Every parameter after Filename is ignored, and only the XML that this stub's Write
            // produces can be read, not a real Excel file.
            string path = System.IO.Path.GetFullPath(Filename);
            Workbook book = new Workbook(application, System.IO.Path.GetFileName(path));
            book.Load(path);
            List.Add(book);
            Active = book;
            return book;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    public class Workbook
    {
        private readonly Application application;
        private FileStream lockStream;

        internal Workbook(Application application, string name)
        {
            this.application = application;
            Name = name;
            FullName = name;
            Worksheets = new Sheets(this);
            Window = new Window(this);
            Comments = "";
            Subject = "";
            Title = "";
            Keywords = "";
        }

        public string Name { get; private set; }

        /// <summary>The file's path once saved or opened, else the workbook's name.</summary>
        public string FullName { get; private set; }

        public string Comments { get; set; }

        public string Subject { get; set; }

        public string Title { get; set; }

        public string Keywords { get; set; }

        public Sheets Worksheets { get; private set; }

        internal Window Window { get; private set; }

        internal bool ReadOnly { get; private set; }

        /// <summary>Counts changes, so the window knows when to redraw.</summary>
        internal int Version;

        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, object AccessMode = null, object ConflictResolution = null,
            object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            // Only Filename is used: the file is always this stub's XML whatever FileFormat says,
            // and Password, AccessMode and the other arguments have no effect, unlike Excel.
            string path = System.IO.Path.GetFullPath(Filename.ToString());
            if (lockStream == null || !string.Equals(path, FullName, StringComparison.OrdinalIgnoreCase))
            {
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                Release();
                lockStream = stream;
            }
            FullName = path;
            Name = System.IO.Path.GetFileName(path);
            ReadOnly = false;
            Write();
        }

        public void Save()
        {
            if (lockStream == null)
                throw new COMException("'" + Name + "' is read-only.");
            Write();
        }

        /// <summary>Closes the workbook without saving and lets go of its file.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // SaveChanges and Filename are ignored, so nothing is saved even when SaveChanges is
            // true, where Excel would save first.
            Release();
            application.Workbooks.List.Remove(this);
            if (application.Workbooks.Active == this)
                application.Workbooks.Active = application.Workbooks.List.LastOrDefault();
        }

        private void Release()
        {
            if (lockStream != null)
                lockStream.Dispose();
            lockStream = null;
        }

        internal void Load(string path)
        {
            try
            {
                lockStream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
            }
            catch (IOException)
            {
                ReadOnly = true;
            }
            FullName = path;
            XmlDocument doc = new XmlDocument();
            using (FileStream read = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (XmlReader reader = XmlReader.Create(read, new XmlReaderSettings { CheckCharacters = false }))
                doc.Load(reader);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "Workbook")
                throw new COMException("'" + path + "' is not a workbook.");
            Comments = root.GetAttribute("Comments");
            Subject = root.GetAttribute("Subject");
            Title = root.GetAttribute("Title");
            Keywords = root.GetAttribute("Keywords");
            foreach (XmlElement s in root.SelectNodes("Worksheet"))
                Worksheets.AddSheet(s.GetAttribute("Name")).Load(s);
            if (root.HasAttribute("ActiveSheet"))
                Worksheets.Active = Worksheets.List[Convert.ToInt32(root.GetAttribute("ActiveSheet")) - 1];
        }

        private void Write()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Workbook");
            doc.AppendChild(root);
            root.SetAttribute("Comments", Comments ?? "");
            root.SetAttribute("Subject", Subject ?? "");
            root.SetAttribute("Title", Title ?? "");
            root.SetAttribute("Keywords", Keywords ?? "");
            root.SetAttribute("ActiveSheet", (Worksheets.List.IndexOf(Worksheets.Active) + 1).ToString(CultureInfo.InvariantCulture));
            foreach (Worksheet sheet in Worksheets.List)
                sheet.Save((XmlElement)root.AppendChild(doc.CreateElement("Worksheet")));
            lockStream.SetLength(0);
            using (XmlWriter writer = XmlWriter.Create(lockStream, new XmlWriterSettings { Indent = true, CheckCharacters = false, CloseOutput = false }))
                doc.Save(writer);
            lockStream.Flush();
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;
        internal readonly List<Worksheet> List = new List<Worksheet>();

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        internal Worksheet Active { get; set; }

        public int Count
        {
            get { return List.Count; }
        }

        /// <summary>A sheet by 1-based position.</summary>
        public object this[object Index]
        {
            // Only a number is accepted; Excel also takes a sheet's name, which fails here in
            // Convert.ToInt32.
            get { return List[Convert.ToInt32(Index) - 1]; }
        }

        /// <summary>A new blank sheet after After (or before Before), else at the end.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so exactly one worksheet is added, where Excel adds
            // Count sheets of the given type.
            int index = After is Worksheet ? List.IndexOf((Worksheet)After) + 1 : Before is Worksheet ? List.IndexOf((Worksheet)Before) : List.Count;
            int n = List.Count + 1;
            while (List.Any(s => s.Name == "Sheet" + n))
                n++;
            Worksheet sheet = new Worksheet(workbook, "Sheet" + n);
            List.Insert(index, sheet);
            Active = sheet;
            return sheet;
        }

        internal Worksheet AddSheet(string name)
        {
            Worksheet sheet = new Worksheet(workbook, name);
            List.Add(sheet);
            if (Active == null)
                Active = sheet;
            return sheet;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    public class Window
    {
        private readonly Workbook workbook;

        internal Window(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>Freezes the active sheet's panes above and left of its selected cell.</summary>
        public bool FreezePanes
        {
            get { return workbook.Worksheets.Active != null && workbook.Worksheets.Active.Freeze != null; }
            set
            {
                Worksheet sheet = workbook.Worksheets.Active;
                if (sheet != null)
                    sheet.Freeze = value ? sheet.Selected : null;
            }
        }
    }

    public class CustomProperties : IEnumerable
    {
        internal readonly List<CustomProperty> List = new List<CustomProperty>();

        public int Count
        {
            get { return List.Count; }
        }

        public CustomProperty this[object Index]
        {
            get { return List[Convert.ToInt32(Index) - 1]; }
        }

        public CustomProperty Add(string Name, object Value)
        {
            CustomProperty property = new CustomProperty(Name, Value);
            List.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }

    public class CustomProperty
    {
        internal CustomProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }
}
