namespace ZenmeNex.GarneVo.Active
{
    internal class Constants
    {
        /// <summary>
        /// Answers of the activation service's CheckSerialNo.
        /// </summary>
        public enum CheckSerialnoReturn { SUCCESS = 0, KEYUSED = 1, NOBODY = 2, NOEDITION = 3 }
    }
}
