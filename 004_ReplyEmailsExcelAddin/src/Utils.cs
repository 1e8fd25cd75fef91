using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace ReplyEmailsExcelAddin
{
    internal static class Utils
    {
        private static readonly ResourceManager messages = new ResourceManager("ReplyEmailsExcelAddin.Messages", Assembly.GetExecutingAssembly());

        /// <summary>
        /// How a column of the participants list is sorted.
        /// </summary>
        public enum ColumnType { Text, DateTime }

        /// <summary>
        /// The message in the add-in's culture; an unknown id gives the id.
        /// </summary>
        public static string GetMessage(string id)
        {
            return messages.GetString(id, new CultureInfo(Properties.Settings.Default.DefaultCulture)) ?? id;
        }

        public static bool IsValidEmail(string address)
        {
            return address != null && Regex.IsMatch(address.Trim(), @"^[\w.+'-]+@[\w-]+(\.[\w-]+)+$");
        }
    }
}
