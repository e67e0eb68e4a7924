using System;
using System.Collections.Generic;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region TreeBlockEntry Class
    /// <summary>
    /// Encapsulates the reference to the block that houses data associated with a specified path.
    /// </summary>
    public class TreeBlockEntry
        : TreeEntry
    {
        #region Members
        /// <summary>
        /// Low two bits are flag bits and the rest is the block count, so BID is BIDraw shifted
        /// right by two, e.g. raw 0x26 gives BID 9 with Internal set and Reserved clear.
        /// </summary>
        private ulong m64BIDraw;
        private long mlngBlockAddress;
        private short mshtBlockLength;
        private short mshtBlockReferenceCount;
        /// <summary>
        /// Starts with this entry's own path; further paths that share the same block are added
        /// through PathList.
        /// </summary>
        private List<string> mlstrPath = new List<string>();
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new TreeBlockEntry.
        /// </summary>
        public TreeBlockEntry(ulong ui64BIDraw, long lngBlockAddress, short shtBlockLength, short shtBlockReferenceCount, string strPath, long lngEntryAddress)
            : base(strPath, lngEntryAddress)
        {
            this.m64BIDraw = ui64BIDraw;
            this.mlngBlockAddress = lngBlockAddress;
            this.mshtBlockLength = shtBlockLength;
            this.mshtBlockReferenceCount = shtBlockReferenceCount;
            // Uses the path stored by the base constructor so both views hold the same string.
            this.mlstrPath.Add(base.EntryPath);
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the BBT bid referencing block containing pst data for this entry.
        /// 
        /// All bids have 
        /// bit1 = 0 indicating the block is not internal.
        /// bit0 = 0 indicating the continuation is not reserved.
        /// </summary>
        public ulong BIDraw { get { return m64BIDraw; } }
        /// <summary>
        /// Get the block count; for reporting purposes.
        /// </summary>
        public ulong BID { get { return m64BIDraw >> 2; } }
        /// <summary>
        /// Gets whether the bid reference is reserved.
        /// </summary>
        public bool Reserved { get { return Convert.ToBoolean(this.m64BIDraw & 0x1); } }
        /// <summary>
        /// Gets whether the bid reference is internal.
        /// </summary>
        public bool Internal { get { return Convert.ToBoolean((this.m64BIDraw & 0x2) >> 1); } }
        /// <summary>
        /// Gets the address of the referenced data block in the PST.
        /// </summary>
        public long BlockAddress { get { return this.mlngBlockAddress; } }
        /// <summary>
        /// Gets the length of the referenced data block in bytes.
        /// </summary>
        public short BlockLength { get { return this.mshtBlockLength; } }
        /// <summary>
        /// Gets the number of references to the referenced data block.
        /// </summary>
        public short BlockReferenceCount { get { return this.mshtBlockReferenceCount; } }
        /// <summary>
        /// Gets a list of paths referencing this block.
        /// </summary>
        public List<string> PathList { get { return this.mlstrPath; } }
        #endregion //Properties
    }
    #endregion //TreeBlockEntry Class
}
