// Stand-in for the activation web service client that the wizard calls as ActiveService.Service.
// The real one talks to a licence server; this one always refuses: no key is ever accepted,
// no registration is stored and no activation is recorded.
namespace ZenmeNex.GarneVo.Active.ActiveService
{
    public class Service
    {
        /// <summary>
        /// The wizard's Constants.CheckSerialnoReturn value NOBODY (SUCCESS 0, KEYUSED 1,
        /// NOBODY 2, NOEDITION 3): no such key.
        /// </summary>
        private const int NOBODY = 2;

        public int CheckSerialNo(string serialNo, string macAddress, int version, string edition)
        {
            return NOBODY;
        }

        public bool Registration(string serialNo, string firstName, string lastName, string organization,
            string address1, string address2, string phone, string email, string url,
            string reserved1, string reserved2, string reserved3, string reserved4, string reserved5,
            string macAddress, int version, string edition)
        {
            return false;
        }

        public string GetERMGoogleAppURL(string serialNo)
        {
            return "";
        }

        public void ActiveSerialNo(string serialNo, string macAddress, int version, string edition)
        {
        }
    }
}
