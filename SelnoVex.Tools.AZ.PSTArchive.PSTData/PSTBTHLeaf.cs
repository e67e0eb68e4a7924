/*
 * Holds one BTH record: a key paired with either a value or a child HID. PSTBTH builds index
 * records with the uint constructor and leaf records with the byte-array one, so HIDraw stays 0 on
 * leaves and Value stays null on index records.
 */
namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTBTHLeaf Class
    internal class PSTBTHLeaf
    {
        #region Members
        private byte[] mbaKey;
        private byte[] mbaValue;
        private uint mu32HIDraw;
        #endregion //Members

        #region Constructors and Destructors
        internal PSTBTHLeaf(byte[] baKey, byte[] baValue)
        {
            this.mbaKey = baKey;
            this.mbaValue = baValue;
        }
        internal PSTBTHLeaf(byte[] baKey, uint u32HIDraw)
        {
            this.mbaKey = baKey;
            this.mu32HIDraw = u32HIDraw;
        }
        #endregion //Constructors and Destructors

        #region Properties
        internal byte[] Key { get { return this.mbaKey; } }
        internal byte[] Value { get { return this.mbaValue; } }
        internal uint HIDraw { get { return this.mu32HIDraw; } }
        #endregion //Properties
    }
    #endregion //PSTBTHLeaf Class
}
