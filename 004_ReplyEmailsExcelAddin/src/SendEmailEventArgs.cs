/*
 * Event data for the reply run. SendEmailEventArgs carries either a row's subject, its 1-based
 * position and the total, or only a count. SendEmailCompleteEventArgs carries the final failure
 * and success tallies.
 */
using System;

namespace ReplyEmailsExcelAddin
{
    internal class SendEmailEventArgs:EventArgs
    {
        readonly string subject;

		readonly int index;

		readonly int count;

        /// <summary>
        /// Count-only form, used for the start event and for the progress dialog's cancel report;
        /// Subject stays null and Index stays 0.
        /// </summary>
        public SendEmailEventArgs(int currentCount)
        {
            count = currentCount;
        }

		public SendEmailEventArgs(string currentSubject,int currentIndex,int currentCount)
        {
			subject = currentSubject;
			index = currentIndex;
            count = currentCount;
        }

        public string Subject
        {
            get { return subject; }
        }

		public int Index
		{
			get { return index; }
		}

        public int Count
        {
            get { return count; }
        }
    }
    internal class SendEmailCompleteEventArgs : EventArgs
    {
        readonly int failedTotal;

        readonly int successfullTotal;

        public SendEmailCompleteEventArgs(int failedCount, int successfullCount)
        {
            failedTotal = failedCount;
            successfullTotal = successfullCount;
        }

        public int FailedTotal
        {
            get
            {
                return failedTotal;
            }
        }

        public int SuccessfullTotal
        {
            get
            {
                return successfullTotal;
            }
        }
    }
}
