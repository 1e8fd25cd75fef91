using System;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZenmeNex.GarneVo.Active
{
    /// <summary>
    /// Internal, because the Outlook add-in imports this namespace together with the library's
    /// public Utils.
    /// </summary>
    internal static class Utils
    {
        private static readonly ResourceManager messages = new ResourceManager("ZenmeNex.GarneVo.Active.Messages", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Looks a numeric message id up in the wizard's messages; an unknown id gives the id
        /// itself, never null.
        /// </summary>
        public static string GetMessage(string id)
        {
            string message = messages.GetString(id, System.Threading.Thread.CurrentThread.CurrentCulture);
            return message ?? id;
        }

        public static void ShowError(Exception ex)
        {
            try
            {
                MessageBox.Show(ex.Message, GetMessage("60036"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
            }
        }

        public static string GetStrRegVal(RegistryKey root, string subKey, string name, string defaultValue)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? defaultValue : value.ToString();
            }
        }

        /// <summary>
        /// Creates the key when it is missing.
        /// </summary>
        public static void SetRegVal(RegistryKey root, string subKey, string name, string value)
        {
            using (RegistryKey key = root.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Upper-case hex MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string GetMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder result = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    result.Append(b.ToString("X2"));
                }
                return result.ToString();
            }
        }
    }
}
