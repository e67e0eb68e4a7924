using System;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region SLEntry Class
    /// <summary>
    /// Encapsulates the pointer to data block containing HID references for all messages.
    ///
    /// It is referenced by a bid in the BTH table child referenced by the tpidLTPRowID key in the SearchFolderProperties.Content table.
    /// </summary>
    public class SLEntry
    {
        #region Members
        /// <summary>
        /// Low five bits hold the node type and the rest the NID, e.g. raw 0x122 gives NID 9 with
        /// type 2.
        /// </summary>
        private ulong m64NIDraw;
        private ulong m64BIDrawData;
        /// <summary>
        /// Zero means the message has no child block.
        /// </summary>
        private ulong m64BIDrawSub;
        #endregion //Members

        /// <summary>
        /// Instantiates a new SLEntry.
        /// </summary>
        public SLEntry(ulong ui64NIDraw, ulong ui64BIDrawData, ulong ui64BIDrawSub)
        {
            // Values are stored as read; no flag bits are checked or cleared here.
            this.m64NIDraw = ui64NIDraw;
            this.m64BIDrawData = ui64BIDrawData;
            this.m64BIDrawSub = ui64BIDrawSub;
        }

        #region Properties
        /// <summary>
        /// Gets the NID referencing the message object for which this SLEntry points to the data block containing HIDs referencing value data for                properties of interest.
        /// </summary>
        public ulong NIDraw { get { return m64NIDraw; } }
        /// <summary>
        /// Get the NID for reporting purposes.
        /// </summary>
        public ulong NID { get { return m64NIDraw >> 5; } }
        /// <summary>
        /// Gets the NID type for reporting purposes.
        /// </summary>
        public NIDTypes NIDType { get { return (NIDTypes)(byte)(m64NIDraw & 0x1F); } }
        /// <summary>
        /// Gets the BBT bid referencing block containing HIDs referencing value data for properties of interest.
        /// 
        /// All bids have 
        /// bit1 = 0 indicating the block is not internal.
        /// bit0 = 0 indicating the continuation is not reserved.
        /// </summary>
        public ulong BIDrawData { get { return m64BIDrawData; } }
        /// <summary>
        /// Get the block count; for reporting purposes.
        /// </summary>
        public ulong BIDData { get { return m64BIDrawData >> 2; } }
        /// <summary>
        /// Gets whether the bid reference is reserved.
        /// </summary>
        public bool ReservedData { get { return Convert.ToBoolean(this.m64BIDrawData & 0x1); } }
        /// <summary>
        /// Gets whether the bid reference is internal.
        /// </summary>
        public bool InternalData { get { return Convert.ToBoolean((this.m64BIDrawData & 0x2) >> 1); } }
        /// <summary>
        /// Gets the BBT bid referencing block containing child information, or 0 if there is no child.
        /// 
        /// All bids have 
        /// bit1 = 0 indicating the block is not internal.
        /// bit0 = 0 indicating the continuation is not reserved.
        /// </summary>
        public ulong BIDrawSub { get { return m64BIDrawSub; } }
        /// <summary>
        /// Get the block count; for reporting purposes.
        /// </summary>
        public ulong BIDSub { get { return m64BIDrawSub >> 2; } }
        /// <summary>
        /// Gets whether the bid reference is reserved.
        /// </summary>
        public bool ReservedSub { get { return Convert.ToBoolean(this.m64BIDrawSub & 0x1); } }
        /// <summary>
        /// Gets whether the bid reference is internal.
        /// </summary>
        public bool InternalSub { get { return Convert.ToBoolean((this.m64BIDrawSub & 0x2) >> 1); } }
        #endregion //Properties
    }
    #endregion //SLEntry Class
}
