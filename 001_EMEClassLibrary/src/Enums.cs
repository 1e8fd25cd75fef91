using Outlook = Microsoft.Office.Interop.Outlook;

namespace EMEClassLibrary
{
	public class Enums
	{
        public enum ExportMode { Email, Thread, CombineThread, MailAppend, ThreadAppend, EmailOneRow }
		/// <summary>
		/// Email thread types, independent of ExportMode.
		/// </summary>
		public enum EmailType {Normal, GarneVoThread, EasyCombineMailThread}
        /// <summary>
        /// Internal, so callers outside this library cannot pick spreadsheet type or format.
        /// </summary>
        internal enum ExcelType { XLS, CSV };
        internal enum ExcelFormat { Excel2003, Excel2007 };
        public enum DisplayOrder { Ascending, Descending }
        /// <summary>
        /// Export methods as stored in the registry; ExportMail branches on these values.
        /// </summary>
        public enum EmailExportMode { EmailExportSmart = 0, ManualExport = 1, EmailExportSmartMultiFile = 2, OneFilePerMail = 5 }

		public Enums()
		{
		}
	}
}
