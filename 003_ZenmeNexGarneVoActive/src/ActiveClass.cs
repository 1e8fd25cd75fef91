namespace ZenmeNex.GarneVo.Active
{
    /// <summary>
    /// Entry points of the activation part for the products that use it.
    /// </summary>
    public class ActiveClass
    {
        /// <summary>
        /// Opens the activation wizard for the product, or says that it is already activated.
        /// </summary>
        public static void ActiveProduct(string dllFile, string edition, string regKey)
        {
            using (frmActiveMain frm = new frmActiveMain(dllFile, edition, regKey))
            {
                frm.ShowActivation();
            }
        }

        /// <summary>
        /// The wizard's own activation check, for products that ask without opening it.
        /// </summary>
        public static bool IsActived(string dllFile, string edition, string regKey)
        {
            using (frmActiveMain frm = new frmActiveMain(dllFile, edition, regKey))
            {
                return frm.CheckIsActive();
            }
        }
    }
}
