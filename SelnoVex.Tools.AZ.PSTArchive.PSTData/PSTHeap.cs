using System;
using System.Collections.Generic;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTHeap Class
    /// <summary>
    /// Encapsulates a heap-on-node (MS-PST 2.3.1) over a node's data blocks, and the property or
    /// table context built on it (2.3.3, 2.3.4).
    /// </summary>
    internal class PSTHeap
    {
        #region Members
        private ContextType mctContext;
        private uint mu32HIDUserRoot;
        /// <summary>
        /// Every heap item keyed by its HID: block index in the high 16 bits, 1-based item index in
        /// bits 5 to 15, e.g. HID 0x20 is the first item of block 0.
        /// </summary>
        private SortedList<uint, byte[]> mslbaAllocations = new SortedList<uint, byte[]>();
        private SortedList<uint, PropertyValue> mslpvProperties = new SortedList<uint, PropertyValue>();
        /// <summary>
        /// Rows of a table context keyed by their index in the row matrix, each row's values keyed
        /// by tag.
        /// </summary>
        private SortedList<uint, SortedList<uint, PropertyValue>> mslslpvTable = new SortedList<uint, SortedList<uint, PropertyValue>>();
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Maps the heap items of the node's data blocks, in order; the first block starts with the
        /// HNHDR, later ones with an HNPAGEHDR or HNBITMAPHDR, all of which begin with ibHnpm.
        /// </summary>
        internal PSTHeap(List<byte[]> lbaBlocks)
        {
            byte[] baFirst = lbaBlocks[0];
            this.mctContext = (ContextType)baFirst[3];
            this.mu32HIDUserRoot = baFirst.Length >= 8 ? BitConverter.ToUInt32(baFirst, 4) : 0;

            for (int intBlock = 0; intBlock < lbaBlocks.Count; intBlock++)
            {
                byte[] baBlock = lbaBlocks[intBlock];
                if (baBlock == null || baBlock.Length < 2)
                    continue;
                int ibHnpm = BitConverter.ToUInt16(baBlock, 0);
                if (ibHnpm + 4 > baBlock.Length)
                    continue;
                // HNPAGEMAP: cAlloc, cFree, then cAlloc + 1 offsets
                int cAlloc = BitConverter.ToUInt16(baBlock, ibHnpm);
                for (int intItem = 0; intItem < cAlloc && ibHnpm + 8 + intItem * 2 <= baBlock.Length; intItem++)
                {
                    int intStart = BitConverter.ToUInt16(baBlock, ibHnpm + 4 + intItem * 2);
                    int intEnd = BitConverter.ToUInt16(baBlock, ibHnpm + 6 + intItem * 2);
                    if (intEnd < intStart || intEnd > baBlock.Length)
                        continue;
                    byte[] baItem = new byte[intEnd - intStart];
                    Array.Copy(baBlock, intStart, baItem, 0, baItem.Length);
                    this.mslbaAllocations[(uint)intBlock << 16 | (uint)(intItem + 1) << 5] = baItem;
                }
            }
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the context the heap holds, from bClientSig.
        /// </summary>
        internal ContextType Context { get { return this.mctContext; } }
        /// <summary>
        /// Gets the heap items keyed by HID.
        /// </summary>
        internal SortedList<uint, byte[]> Allocations { get { return this.mslbaAllocations; } }
        /// <summary>
        /// Gets the properties of a property context; filled by ProcessHeap.
        /// </summary>
        internal SortedList<uint, PropertyValue> Properties { get { return this.mslpvProperties; } }
        /// <summary>
        /// Gets the rows of a table context; filled by ProcessHeap.
        /// </summary>
        internal SortedList<uint, SortedList<uint, PropertyValue>> Table { get { return this.mslslpvTable; } }
        #endregion //Properties

        #region Internal Methods
        /// <summary>
        /// Reads the property or table context of the heap.
        /// </summary>
        /// <param name="u64NIDraw">NID of the node the heap belongs to.</param>
        /// <param name="u32Key">Key of the heap in the node: its node type, or its subnode's NID.</param>
        /// <param name="slbaSubNodes">The node's other subnodes by NID, their blocks joined.</param>
        /// <param name="blnUnicode">Whether the file is in the Unicode format.</param>
        internal void ProcessHeap(ulong u64NIDraw, uint u32Key, SortedList<uint, byte[]> slbaSubNodes, bool blnUnicode)
        {
            if (this.mctContext == ContextType.Property)
                this.mslpvProperties = PropertyContext.LoadProperties(this, this.mu32HIDUserRoot, slbaSubNodes);
            else if (this.mctContext == ContextType.Table && this.mslbaAllocations.ContainsKey(this.mu32HIDUserRoot))
                LoadTable(slbaSubNodes, blnUnicode);
        }

        /// <summary>
        /// Gets the data an HNID points to: a heap item when its type is 0, else a subnode; empty when
        /// neither holds it.
        /// </summary>
        internal byte[] GetHNIDData(uint u32HNID, SortedList<uint, byte[]> slbaSubNodes)
        {
            if ((u32HNID & 0x1F) == 0)
                return this.mslbaAllocations.ContainsKey(u32HNID) ? this.mslbaAllocations[u32HNID] : new byte[0];
            return slbaSubNodes != null && slbaSubNodes.ContainsKey(u32HNID) ? slbaSubNodes[u32HNID] : new byte[0];
        }
        #endregion //Internal Methods

        #region Private Methods
        /// <summary>
        /// Reads TCINFO and its column descriptions, then each row that the RowIndex BTH names from
        /// the row matrix, keeping the columns whose cell-existence bit is set.
        /// </summary>
        private void LoadTable(SortedList<uint, byte[]> slbaSubNodes, bool blnUnicode)
        {
            byte[] baTCInfo = this.mslbaAllocations[this.mu32HIDUserRoot];
            if (baTCInfo.Length < 22)
                return;
            int cCols = baTCInfo[1];
            int intCEBStart = BitConverter.ToUInt16(baTCInfo, 6);      // rgib[TCI_1b]
            int intRowSize = BitConverter.ToUInt16(baTCInfo, 8);       // rgib[TCI_bm]
            uint u32HIDRowIndex = BitConverter.ToUInt32(baTCInfo, 10);
            uint u32HNIDRows = BitConverter.ToUInt32(baTCInfo, 14);
            List<TCColumnDescription> ltcdColumns = new List<TCColumnDescription>();
            for (int intColumn = 0; intColumn < cCols && 22 + intColumn * 8 + 8 <= baTCInfo.Length; intColumn++)
            {
                int intOffset = 22 + intColumn * 8;
                ltcdColumns.Add(new TCColumnDescription(BitConverter.ToUInt32(baTCInfo, intOffset), BitConverter.ToUInt16(baTCInfo, intOffset + 4), baTCInfo[intOffset + 6], baTCInfo[intOffset + 7]));
            }
            if (intRowSize == 0 || !this.mslbaAllocations.ContainsKey(u32HIDRowIndex))
                return;

            byte[] baRowMatrix = GetHNIDData(u32HNIDRows, slbaSubNodes);
            // Rows never straddle a data block, so a block of the joined matrix holds a whole number
            // of rows and its unused end is skipped.
            int intBlockSize = 8192 - (blnUnicode ? 16 : 12);
            int intRowsPerBlock = Math.Max(1, intBlockSize / intRowSize);

            PSTBTH pbRowIndex = new PSTBTH(u32HIDRowIndex, this.mslbaAllocations);
            foreach (PSTBTHLeaf pblRowID in pbRowIndex.BTHLeaves)
            {
                if (pblRowID.Value == null || pblRowID.Value.Length < 2)
                    continue;
                uint u32RowIndex = pblRowID.Value.Length >= 4 ? BitConverter.ToUInt32(pblRowID.Value, 0) : BitConverter.ToUInt16(pblRowID.Value, 0);
                long lngRowStart = (long)(u32RowIndex / intRowsPerBlock) * intBlockSize + (u32RowIndex % intRowsPerBlock) * intRowSize;
                if (lngRowStart + intRowSize > baRowMatrix.Length || this.mslslpvTable.ContainsKey(u32RowIndex))
                    continue;

                SortedList<uint, PropertyValue> slpvRow = new SortedList<uint, PropertyValue>();
                foreach (TCColumnDescription tcdColumn in ltcdColumns)
                {
                    int intCEBByte = (int)lngRowStart + intCEBStart + tcdColumn.BitmapIndex / 8;
                    if (intCEBByte >= lngRowStart + intRowSize || (baRowMatrix[intCEBByte] & (1 << (7 - tcdColumn.BitmapIndex % 8))) == 0)
                        continue;
                    if (tcdColumn.DataOffset + tcdColumn.DataSize > intRowSize)
                        continue;
                    byte[] baCell = new byte[tcdColumn.DataSize];
                    Array.Copy(baRowMatrix, lngRowStart + tcdColumn.DataOffset, baCell, 0, baCell.Length);
                    ushort u16Type = (ushort)(tcdColumn.Tag & 0xFFFF);
                    int intSize = PropertyValue.FixedSize(u16Type);
                    // Values of up to 8 bytes stand in the row; others are an HNID.
                    if ((intSize == 0 || intSize > 8) && baCell.Length >= 4)
                        baCell = GetHNIDData(BitConverter.ToUInt32(baCell, 0), slbaSubNodes);
                    slpvRow[tcdColumn.Tag] = new PropertyValue(tcdColumn.Tag, baCell);
                }
                this.mslslpvTable.Add(u32RowIndex, slpvRow);
            }
        }
        #endregion //Private Methods
    }
    #endregion //PSTHeap Class
}
