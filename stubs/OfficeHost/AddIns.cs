// Stand-in for Office's add-in loading: finds the add-in classes (IDTExtensibility2 with a ProgId)
// in the assemblies beside the host, loads those whose LoadBehavior under
// HKCU\Software\Microsoft\Office\<host>\Addins\<ProgId> is 3, and connects them after startup.
// An add-in not listed under any Office program is listed first, as its setup would list it:
// under Excel when its assembly uses Excel's object model, else under Outlook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;

namespace OfficeHost
{
    internal class AddIns
    {
        private readonly List<AddIn> loaded = new List<AddIn>();

        public AddIns(string host, object application)
        {
            foreach (Type type in AddInTypes())
            {
                string progId = ((ProgIdAttribute)type.GetCustomAttributes(typeof(ProgIdAttribute), false)[0]).Value;
                if (!IsListed("Outlook", progId) && !IsListed("Excel", progId))
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath(UsesExcel(type.Assembly) ? "Excel" : "Outlook", progId)))
                    {
                        key.SetValue("FriendlyName", progId);
                        key.SetValue("LoadBehavior", 3);
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(host, progId)))
                {
                    if (key == null || Convert.ToInt32(key.GetValue("LoadBehavior", 0)) != 3)
                        continue;
                }
                AddIn addIn = new AddIn((IDTExtensibility2)Activator.CreateInstance(type));
                loaded.Add(addIn);
                addIn.Start(application);
            }
        }

        /// <summary>Disconnects every connected add-in as the host shuts down.</summary>
        public void Shutdown()
        {
            foreach (AddIn addIn in loaded)
                addIn.Stop(ext_DisconnectMode.ext_dm_HostShutdown);
        }

        private static IEnumerable<Type> AddInTypes()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll").Distinct(StringComparer.OrdinalIgnoreCase))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IDTExtensibility2).IsAssignableFrom(t) && t.IsDefined(typeof(ProgIdAttribute), false)))
                    yield return type;
            }
        }

        private static bool UsesExcel(Assembly assembly)
        {
            return assembly.GetReferencedAssemblies().Any(a => a.Name == "Excel");
        }

        private static string KeyPath(string host, string progId)
        {
            return @"Software\Microsoft\Office\" + host + @"\Addins\" + progId;
        }

        private static bool IsListed(string host, string progId)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath(host, progId)))
                return key != null;
        }

        /// <summary>One add-in and its COMAddIn handle: setting Connect to false unloads it.</summary>
        private class AddIn : COMAddIn
        {
            private readonly IDTExtensibility2 instance;
            private object application;
            private bool connected;

            public AddIn(IDTExtensibility2 instance)
            {
                this.instance = instance;
            }

            public bool Connect
            {
                get { return connected; }
                set
                {
                    if (value && !connected)
                        Start(application);
                    else if (!value && connected)
                        Stop(ext_DisconnectMode.ext_dm_UserClosed);
                }
            }

            public void Start(object application)
            {
                this.application = application;
                Array custom = new object[0];
                connected = true;
                // Every connect passes ext_cm_AfterStartup, and OnStartupComplete is never called.
                // Office passes ext_cm_Startup to an add-in it loads as the host starts, and then
                // calls that add-in's OnStartupComplete.
                instance.OnConnection(application, ext_ConnectMode.ext_cm_AfterStartup, this, ref custom);
            }

            public void Stop(ext_DisconnectMode mode)
            {
                if (!connected)
                    return;
                Array custom = new object[0];
                connected = false;
                if (mode == ext_DisconnectMode.ext_dm_HostShutdown)
                    instance.OnBeginShutdown(ref custom);
                instance.OnDisconnection(mode, ref custom);
            }
        }
    }
}
