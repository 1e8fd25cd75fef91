// Stand-in for the Office host programs: "outlook MAILBOX.xml" plays Outlook on a mailbox file,
// "excel WORKBOOK.xls" plays Excel on a workbook. Either loads the add-ins beside it as Office does.
using System;
using System.IO;
using System.Reflection;

namespace OfficeHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "outlook" && args[0] != "excel") || !File.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: OfficeHost.exe outlook MAILBOX.xml | excel WORKBOOK.xls");
                return 2;
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            if (args[0] == "outlook")
            {
                OutlookWindow.Run(args[1]);
            }
            else
            {
                RunExcel(args[1]);
            }
            return 0;
        }

        /// <summary>
        /// Opens the workbook in a new Excel, shows its window, loads the Excel add-ins and runs
        /// until the window is closed.
        /// </summary>
        private static void RunExcel(string file)
        {
            Microsoft.Office.Interop.Excel.Application excel = new Microsoft.Office.Interop.Excel.Application();
            excel.Workbooks.Open(Path.GetFullPath(file), Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            excel.Visible = true;
            AddIns addIns = new AddIns("Excel", excel);
            System.Windows.Forms.Application.Run(new System.Windows.Forms.ApplicationContext(System.Windows.Forms.Application.OpenForms[0]));
            addIns.Shutdown();
        }
    }
}
