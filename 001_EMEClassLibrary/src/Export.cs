using System.Collections;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace EMEClassLibrary
{
    public class Export
    {
		#region Public Method

		public static void DoExport(Enums.ExportMode ExportMode, string workingFolder, string storeID, Enums.EmailType emailType)
        {
            try
            {
				//don't allow second export before first ends
				if (Utils.ExortStarting)
					return;

				// The flag is set here and cleared here only when starting fails, so the worker must
				// reset it when the export ends or every later call returns early.
				Utils.ExortStarting = true;

				//  Check license
				bool actived = Utils.CheckIsActived();
				string messageAddRow = "";
				if (!actived)
				{
					// An unlicensed run still exports; the notice text is passed to the worker as
					// an extra row.
					messageAddRow = Utils.GetMessage("message016");
				}

                //do export
                ExportBackgroundWorker ExportThrd = new ExportBackgroundWorker();
                ExportThrd.DoExport(ExportMode, messageAddRow, workingFolder, storeID, emailType);
            }
            catch
            {
                Utils.ExortStarting = false;
                throw;
            }
        }

		/// <summary>
		/// Same guard and license check as the other overload, but exports the given selection
		/// instead of a mode-driven set.
		/// </summary>
		public static void DoExport(ArrayList selection, Enums.ExportMode ExportMode, string workingFolder, string storeID)
        {
            try
            {
				//don't allow second export before first ends
				if (Utils.ExortStarting)
					return;

				Utils.ExortStarting = true;

				//  Check license
				bool actived = Utils.CheckIsActived();
				string messageAddRow = "";
				if (!actived)
				{
					messageAddRow = Utils.GetMessage("message016");
				}

                //do export

                ExportBackgroundWorker ExportThrd = new ExportBackgroundWorker();

                // Argument order differs from the other overload: storeID comes before
                // workingFolder here.
                ExportThrd.DoExport(selection, ExportMode, messageAddRow, storeID, workingFolder);
            }
            catch
            {
                Utils.ExortStarting = false;
                throw;
            }
        }

		#endregion

    }
}
