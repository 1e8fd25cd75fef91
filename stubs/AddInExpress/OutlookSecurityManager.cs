// Stand-in for the Outlook security manager of Add-in Express, which switches off Outlook's
// object-model security prompts. The Outlook stand-in shows no such prompts, so this only records
// the values it is given.
namespace AddInExpress
{
    public class OutlookSecurityManager
    {
        public object ConnectedTo { get; private set; }

        public bool DisableOOMWarnings { get; set; }

        public void ConnectTo(object OutlookApp)
        {
            ConnectedTo = OutlookApp;
        }
    }

    public class OutlookSecurityManagerClass : OutlookSecurityManager
    {
    }
}
