namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTDensityListPage class
    /// <summary>
    /// Encapsulates the MS-PST object relating to which pages of the main 
    /// file contain free space, and to what degree, for the corresponding AMap.
    /// </summary>
    public class PSTDensityListPage
    {
        #region Members
        /// <summary>
        /// Plain settable holders; no range checks are made on page number or slot count.
        /// </summary>
        private int mdwPageNumber;
        private int mdwFreeSlots;
        #endregion //Members

        #region Properties
        /// <summary>
        /// Gets or sets the AMap page that contains references to pages that contain free slots.
        /// </summary>
        public int dwPageNumber { get { return this.mdwPageNumber; } set { this.mdwPageNumber = value; } }
        /// <summary>
        /// Gets or sets the number of free slots in the page.
        /// </summary>
        public int dwFreeSlots { get { return this.mdwFreeSlots; } set { this.mdwFreeSlots = value; } }
        #endregion //Properties
    }
    #endregion //PSTDensityListPage class
}
