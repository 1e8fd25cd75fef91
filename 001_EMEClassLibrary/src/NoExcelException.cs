/*
 * Defines an exception type derived from ApplicationException whose constructors only forward to
 * the matching base constructors.
 */
using System;

namespace EMEClassLibrary
{
    /// <summary>
    /// With no access modifier the class is internal, so it can be caught by type only inside this
    /// assembly.
    /// </summary>
    class NoExcelException : ApplicationException
    {
        public NoExcelException()
            : base()
        {
        }

         /// <summary>
         /// Create a new NoExcel Exception
         /// </summary>
        public NoExcelException(string message)
            : base(message)
        {
        }

        public NoExcelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that rebuilds the exception from SerializationInfo.
        /// </summary>
        protected NoExcelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    }
}
