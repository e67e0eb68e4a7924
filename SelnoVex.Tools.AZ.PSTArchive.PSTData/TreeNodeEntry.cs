/*
 * Reads a node's data and subnode blocks from the file and sorts them into heaps or joined byte
 * arrays. LoadData looks up the node's data and sub BIDs in the block map, calls LoadBlocks for
 * each and merges the results by key. LoadBlocks seeks the shared reader and checks the block
 * trailer. It then either decrypts a leaf block or reads an XBlock, SLBLOCK or SIBLOCK listing and
 * calls itself for each entry. The fields mhs64BlocksInPath and mslsltbaLocalSubNodes carry state
 * across those recursive calls and are reset at the start of LoadData. SIEntry decodes one SIBLOCK
 * entry's raw IDs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    public class TreeNodeEntry : TreeEntry
    {
        #region Fields
        private UInt64 m64NIDraw;
        private UInt64 m64BIDrawData;
        private Int64 mlngDataAddress;
        private Int16 mshtDataLength;
        private UInt64 m64BIDrawSub;
        private Int64 mlngSubAddress;
        private Int16 mshtSubLength;
        private UInt64 m64NIDrawParent;
        /// <summary>
        /// Starts with the base class EntryPath, which the constructor adds.
        /// </summary>
        private List<String> mlstrPath = new List<string>();
        /// <summary>
        /// Holds the concatenated bytes for each subnode key whose blocks are not a heap. LoadData
        /// sets it to null when any heap was built, so ByteData then returns null.
        /// </summary>
        private SortedList<UInt32, Byte[]> mslbaSubNodes = new SortedList<UInt32, Byte[]>();
        /// <summary>
        /// Holds one PSTHeap for each key whose first block has 0xEC at offset 2; LoadData fills
        /// it.
        /// </summary>
        private SortedList<UInt32, PSTHeap> mslphHeaps = new SortedList<UInt32, PSTHeap>();
        /// <summary>
        /// Raw block IDs on the current LoadBlocks recursion chain. An ID is added on entry and
        /// removed on return, so only a block reached again through its own descendants is refused,
        /// not one shared by two branches.
        /// </summary>
        private HashSet<UInt64> mhs64BlocksInPath = new HashSet<UInt64>();
        /// <summary>
        /// Keyed by the NID of an SLBLOCK entry whose own sub block was loaded. Each value maps
        /// that subnode's nested keys to their block lists, and LoadData uses it instead of
        /// ByteData when that subnode's heap is processed.
        /// </summary>
        private SortedList<UInt32, SortedList<UInt32, List<Byte[]>>> mslsltbaLocalSubNodes = new SortedList<UInt32, SortedList<UInt32, List<Byte[]>>>();
        #endregion

        #region Public Methods
        /// <summary>
        /// strPath and lngEntryAddress go to TreeEntry. The raw IDs are stored as given, and block
        /// addresses stay unset until LoadData runs.
        /// </summary>
        public TreeNodeEntry(UInt64 ui64NIDraw, UInt64 ui64BIDrawData, UInt64 ui64BIDrawSub, UInt64 ui64NIDrawParent, String strPath, Int64 lngEntryAddress) 
            : base(strPath, lngEntryAddress)
        {
            m64NIDraw = ui64NIDraw;
            m64BIDrawData = ui64BIDrawData;
            m64BIDrawSub = ui64BIDrawSub;
            m64NIDrawParent = ui64NIDrawParent;

            mlstrPath.Add(EntryPath);
            
        }

        public UInt64 NIDraw { get { return m64NIDraw; } }

        /// <summary>
        /// Example: NIDraw 0x122 gives NID 9 (0x122 &gt;&gt; 5) and NIDType 0x02,
        /// NORMAL_FOLDER_PROPERTIES (0x122 &amp; 0x1f).
        /// </summary>
        public UInt64 NID { get { return (m64NIDraw >> 5); } }

        public NIDTypes NIDType { get { return (NIDTypes)(Byte)(m64NIDraw & 0x1f); } }

        public UInt64 BIDrawData { get { return m64BIDrawData; } }

        /// <summary>
        /// DataAddress and DataLength stay 0 until LoadData finds BIDrawData in the block map;
        /// SubAddress and SubLength behave the same way with BIDrawSub.
        /// </summary>
        public Int64 DataAddress { get { return mlngDataAddress; } }

        public Int16 DataLength { get { return mshtDataLength; } }

        public UInt64 BIDrawSub { get { return m64BIDrawSub; } }

        public Int64 SubAddress { get { return mlngSubAddress; } }

        public Int16 SubLength { get { return mshtSubLength; } }

        public UInt64 NIDrawParent { get { return m64NIDrawParent; } }

        public UInt64 NIDParent { get { return (m64NIDrawParent >> 5); } }
        public NIDTypes NIDParentType { get { return (NIDTypes)(Byte)(m64NIDrawParent & 0x1f); } }

        public List<String> PathList { get { return mlstrPath; } }

        internal SortedList<UInt32, Byte[]> ByteData { get { return mslbaSubNodes; } set { mslbaSubNodes = value; } }

        internal SortedList<UInt32, PSTHeap> Heaps { get { return mslphHeaps; } set { mslphHeaps = value; } }


        /// <summary>
        /// Moves the shared reader. Returns the current GC heap size without forcing a collection,
        /// so a caller can watch memory as nodes load.
        /// </summary>
        public Int64 LoadData(BinaryReader brReader, Boolean blnUnicode, SortedList<UInt64, TreeBlockEntry> sltbeBlockEntries, Byte bCryptMethod)
        {
            // Holds the merged block lists of the data and sub blocks, keyed the way LoadBlocks
            // assigns keys: the node's type byte for its own data and a subnode NIDraw for subnode
            // data.
            SortedList<UInt32, List<Byte[]>> sltbaSubNodes = new SortedList<UInt32, List<byte[]>>();
            // Both are reset per call because LoadBlocks adds to them while recursing; a stale
            // entry in mhs64BlocksInPath would make a block look as if it refers back to itself.
            mhs64BlocksInPath.Clear();
            mslsltbaLocalSubNodes.Clear();

            // A BID missing from the map leaves the data empty instead of throwing. This lookup
            // uses the raw BID without masking.
            if (sltbeBlockEntries.ContainsKey(m64BIDrawData))
            {
                TreeBlockEntry tbeDecoderBlock = sltbeBlockEntries[m64BIDrawData];
                mlngDataAddress = tbeDecoderBlock.BlockAddress;
                mshtDataLength = tbeDecoderBlock.BlockLength;


                // Read the Data Block
                sltbaSubNodes = LoadBlocks(brReader, blnUnicode, tbeDecoderBlock, sltbeBlockEntries, (Byte)NIDType, bCryptMethod);
            }

            // Lists from the sub block are appended after the data block's lists under the same
            // key, so the data block's bytes come first.
            if (sltbeBlockEntries.ContainsKey(m64BIDrawSub))
            {


                TreeBlockEntry tbeDecoderBlock = sltbeBlockEntries[m64BIDrawSub];
                mlngSubAddress = tbeDecoderBlock.BlockAddress;
                mshtSubLength = tbeDecoderBlock.BlockLength;

                // Read the Sub Block
                SortedList<UInt32, List<Byte[]>> sltbaSubs = LoadBlocks(brReader, blnUnicode, tbeDecoderBlock, sltbeBlockEntries, (Byte)NIDType, bCryptMethod);
                foreach (KeyValuePair<UInt32, List<Byte[]>> kvpBlockKVP in sltbaSubs)	// the SortedList (1 per item)
                {
                    if (sltbaSubNodes.ContainsKey(kvpBlockKVP.Key))
                    {
                        sltbaSubNodes[kvpBlockKVP.Key].AddRange(kvpBlockKVP.Value);
                    }
                    else
                    {
                        sltbaSubNodes.Add(kvpBlockKVP.Key, kvpBlockKVP.Value);
                    }
                }
            }

            foreach (KeyValuePair<UInt32, List<Byte[]>> kvpBlockKVP in sltbaSubNodes)	// the SortedList (1 per item)
            {
                // Only the first block of a key is tested. If its third byte is 0xEC, all blocks
                // of that key go to one PSTHeap. The length and null checks keep a short or
                // missing first block from being indexed out of range.
                if (kvpBlockKVP.Value.Count > 0 && kvpBlockKVP.Value[0] != null && kvpBlockKVP.Value[0].Length > 2 && kvpBlockKVP.Value[0][2] == 0xEC)	// LTP
                {
                    if (!mslphHeaps.ContainsKey(kvpBlockKVP.Key))
                    {
                        mslphHeaps.Add(kvpBlockKVP.Key, new PSTHeap(kvpBlockKVP.Value));
                    }
                    else
                    {
                        // For a key already in Heaps, the new blocks are dropped and only a trace
                        // is written.
                        System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} ERROR:  Heap Exists for HNID 0x{1:x8}", NIDraw, kvpBlockKVP.Key));
                    }
                }
                else
                {
                    // Otherwise the blocks are joined in list order, and bytes for a key already
                    // in ByteData are appended to its array.
                    foreach (Byte[] baBlock in kvpBlockKVP.Value)	// the value of each item
                    {
                        if (mslbaSubNodes.ContainsKey(kvpBlockKVP.Key))
                        {                            
                            Byte[] baPrevious = mslbaSubNodes[kvpBlockKVP.Key];
                            Int32 dwOldLength = baPrevious.Length;

                            // Resize the array to add
                            Array.Resize<Byte>(ref baPrevious, baPrevious.Length + baBlock.Length);
                            // Example: an existing 100-byte array and a 40-byte block become one
                            // 140-byte array, with the block starting at offset 100.
                            Array.Copy(baBlock, 0, baPrevious, dwOldLength, baBlock.Length);

                            mslbaSubNodes[kvpBlockKVP.Key] = baPrevious;
                        }
                        else
                        {
                            mslbaSubNodes.Add(kvpBlockKVP.Key, baBlock);
                        }
                    }
                }
            }

            // Drops the merged lists; the heaps keep their own references to their blocks.
            sltbaSubNodes = null;

            foreach (KeyValuePair<UInt32, PSTHeap> kvpPH in mslphHeaps)
            {
                // Each heap gets, as its subnode data, the joined local subnodes of its own key
                // when LoadBlocks stored any, and the node's ByteData otherwise.
                kvpPH.Value.ProcessHeap(NIDraw, kvpPH.Key, mslsltbaLocalSubNodes.ContainsKey(kvpPH.Key) ? JoinBlocks(mslsltbaLocalSubNodes[kvpPH.Key]) : mslbaSubNodes, blnUnicode);
            }

            // Once heaps exist, the raw arrays are released; a node with no heap keeps its
            // ByteData.
            if (mslphHeaps.Count > 0) mslbaSubNodes = null;

            return GC.GetTotalMemory(false);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads one block and, for an internal block, every block it lists, returning block lists
        /// keyed by subnode. u32HNID is the key a leaf's bytes are filed under: XBlock children
        /// keep the caller's key, while SLBLOCK and SIBLOCK children get the entry's NIDraw
        /// truncated to 32 bits. Lists from children under the same key are appended in listing
        /// order.
        /// </summary>
        private SortedList<UInt32, List<Byte[]>> LoadBlocks(BinaryReader brReader, Boolean blnUnicode, TreeBlockEntry tbeEntry, SortedList<UInt64, TreeBlockEntry> sltbeEntries, 
                                                            UInt32 u32HNID, Byte bCryptMethod)
        {
            Byte bType = 0;
            Byte bLevel = 0;
            Int16 shtNumberOfEntries = 0;
            // Stays -1 when no reference length is read, as for ANSI SLBLOCK and SIBLOCK blocks,
            // and the trace below then shows -1.
            Int32 dwReferenceLength = -1;

            Int64 lngSubBLKCurrentPosition = 0;
            Int64 lngBlockEndPosition = 0;
            SortedList<UInt32, List<byte[]>> sltbaSubNodes = new SortedList<uint, List<byte[]>>();

            // A block that is already being loaded further up the chain would lead back to itself
            if (!mhs64BlocksInPath.Add(tbeEntry.BIDraw))
            {
                // Returning an empty list ends the cycle, and the caller merges nothing for this
                // block.
                System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} Block load failed:  Block refers back to itself BIDraw:  0x{1:x8}", NIDraw, tbeEntry.BIDraw));
                return sltbaSubNodes;
            }

            // Cleared when the trailer's BID does not match. This only adds detail to a later
            // trace; loading continues either way.
            Boolean blnProcessNodeTrailer = true;

            // The code counts 16 trailer bytes for Unicode and 12 for ANSI and pads data plus
            // trailer to a multiple of 64. Example: a 100-byte Unicode block gives (100 + 16) % 64
            // = 52, so 12 padding bytes and 100 + 12 + 16 = 128 in all. A remainder of 0 means no
            // padding.
            Int32 intPadding = (tbeEntry.BlockLength + (blnUnicode ? 0x10 : 12)) % 64;
            Int32 intPaddingBytes = (intPadding > 0 ? 64 - intPadding : intPadding);

            brReader.BaseStream.Seek(tbeEntry.BlockAddress + tbeEntry.BlockLength, SeekOrigin.Begin);
            
            // Skipping the padding puts the reader at the trailer. The position is kept only for
            // the trace.
            brReader.ReadBytes(intPaddingBytes);
            lngBlockEndPosition = brReader.BaseStream.Position;

            PSTBlockTrailer pbtTrailer = new PSTBlockTrailer(brReader, blnUnicode);

            // On a mismatch, the trace also lists every other map entry that shares this block
            // address.
            if (pbtTrailer.BIDraw != tbeEntry.BIDraw)
            {
                blnProcessNodeTrailer = false;
                System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} ERROR:  *********\nBIDraw:  0x{1:x8}; Address:  0x{2:x8}; Length:  0x{3:x8}; Entry Address:  0x{4:x8}; Path:  {5}\nTrailer:  BIDraw:  0x{6:x8}; Address:  0x{7:x8}; Remainder:  {8}; Padding:  {9}"
                    , NIDraw, tbeEntry.BIDraw, tbeEntry.BlockAddress, tbeEntry.BlockLength, tbeEntry.EntryAddress, tbeEntry.EntryPath
                    , pbtTrailer.BIDraw, lngBlockEndPosition, intPadding, intPaddingBytes));

                List<TreeBlockEntry> lstFounds = new List<TreeBlockEntry>();
                lstFounds.AddRange(sltbeEntries.Values);

                List<TreeBlockEntry> lstResults = lstFounds.FindAll(tbeFoundEntry => tbeFoundEntry.BlockAddress == tbeEntry.BlockAddress && !(tbeFoundEntry.BIDraw == tbeEntry.BIDraw));
                foreach (TreeBlockEntry tbeResult in lstResults)
                {
                    System.Diagnostics.Trace.Write(String.Format("Block Address Match:  BIDraw:  0x{0:x8}; Address:  0x{1:x8}; Length:  0x{2:x8}; Entry Address:  0x{3:x8}; Path:  {4}", tbeResult.BIDraw, tbeResult.BlockAddress, tbeResult.BlockLength, tbeResult.EntryAddress, tbeResult.EntryPath));
                }
            }

            // Returns to the block start, since reading the trailer moved the reader past the
            // block.
            brReader.BaseStream.Seek(tbeEntry.BlockAddress, SeekOrigin.Begin);

            {
                // Is this a Decoding Block pointing to other Blocks?
                if (tbeEntry.Internal)
                {
                    // Internal blocks start with type, level and entry count. Type 1 is read as an
                    // XBlock; any other type is read by level, with 0 as SLBLOCK and anything else
                    // as SIBLOCK.
                    bType = brReader.ReadByte();
                    bLevel = brReader.ReadByte();
                    shtNumberOfEntries = brReader.ReadInt16();
                    List<UInt64> lst64BIDListing = new List<UInt64>();

                    if (bType == 1) // XBlock
                    {
                        dwReferenceLength = brReader.ReadInt32();
                        // Entries are read until the number of non-zero BIDs reaches the entry
                        // count. Zero BIDs are skipped and do not count, and the do-while reads
                        // one entry even when the count is zero.
                        do
                        {
                            // Unicode files store 8-byte BIDs; ANSI files store 4-byte ones,
                            // widened here to 64 bits.
                            UInt64 ui64BIDEntry = (blnUnicode ? brReader.ReadUInt64() : Convert.ToUInt64(brReader.ReadUInt32()));
                            if (ui64BIDEntry > 0)
                            {
                                lst64BIDListing.Add(ui64BIDEntry);
                            }
                        }
                        while (lst64BIDListing.Count < shtNumberOfEntries);

                        // Remembers the end of the listing, because the recursive loads below move
                        // the shared reader.
                        lngSubBLKCurrentPosition = brReader.BaseStream.Position;

                        foreach (UInt64 ui64BID in lst64BIDListing)
                        {
                            // Reserved bit mask (which includes the Internal bit mask)
                            if (sltbeEntries.ContainsKey((ui64BID & 0xfffffffe)))
                            {
                                // Example: a listed BID 0x25 is looked up as 0x24. The found
                                // entry's own Internal flag decides how the recursive call reads
                                // it.
                                TreeBlockEntry tbeSubItem = sltbeEntries[(ui64BID & 0xfffffffe)];
                                // Gather block data Recursively
                                SortedList<UInt32, List<Byte[]>> sltbaBlocks = LoadBlocks(brReader, blnUnicode, tbeSubItem, sltbeEntries, u32HNID, bCryptMethod);

                                // Add to byte array
                                foreach (KeyValuePair<UInt32, List<Byte[]>> k in sltbaBlocks)
                                {
                                    if (sltbaSubNodes.ContainsKey(k.Key))
                                    {
                                        foreach (Byte[] baBlock in k.Value)
                                        {
                                            sltbaSubNodes[k.Key].Add(baBlock);
                                        }
                                    }
                                    else
                                    {
                                        sltbaSubNodes.Add(k.Key, k.Value);
                                    }
                                }
                            }
                            else
                            {
                                // A zero BID is not reported; other missing BIDs are traced
                                // together with whether bit 1 is set.
                                if (ui64BID != 0)
                                {
                                    System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} Block load failed:  Block not found BIDraw:  0x{1:x8}; Reserved Bit Masked BID Entry:  0x{2:x8}; {3} Node"
                                        , NIDraw, ui64BID, (ui64BID & 0xfffffffe), ((ui64BID & 0x2) == 0x2 ? "Internal" : "External")));
                                }
                            }
                        }
                        // Leaves the reader just after the listing rather than wherever the last
                        // child ended.
                        brReader.BaseStream.Seek(lngSubBLKCurrentPosition, SeekOrigin.Begin);
                    }
                    else
                    {
                        // For non-XBlock internal blocks, only Unicode files carry the 4-byte
                        // reference length before the entries.
                        if (blnUnicode)
                        {
                            dwReferenceLength = brReader.ReadInt32(); // 32 bit value for Unicode
                        }

                        if (bLevel == 0)    // SLBLOCK Entries
                        {
                            List<SLEntry> lstSLEntries = new List<SLEntry>();
                            do
                            {
                                // Each SLBLOCK entry is a 4-byte NID, 4 more bytes in Unicode,
                                // then data and sub BIDs of 8 bytes (Unicode) or 4 (ANSI), giving
                                // 24 or 12 bytes per entry.
                                UInt64 ui64NIDrawEntry = Convert.ToUInt64(brReader.ReadUInt32());
                                if (blnUnicode)
                                {
                                    Int32 dwPadding = brReader.ReadInt32();
                                }
                                UInt64 ui64BIDrawEntry = (blnUnicode ? brReader.ReadUInt64() : Convert.ToUInt64(brReader.ReadUInt32()));
                                UInt64 ui64BIDrawSubEntry = (blnUnicode ? brReader.ReadUInt64() : Convert.ToUInt64(brReader.ReadUInt32()));

                                SLEntry sleNew = new SLEntry(ui64NIDrawEntry, ui64BIDrawEntry, ui64BIDrawSubEntry);
                                // Entries with a zero NID are dropped and not counted, so reading
                                // goes on until the count of non-zero entries is reached.
                                if (sleNew.NIDraw > 0) lstSLEntries.Add(sleNew);
                            }
                            while (lstSLEntries.Count < shtNumberOfEntries);
                            lngSubBLKCurrentPosition = brReader.BaseStream.Position;

                            foreach (SLEntry wslEntry in lstSLEntries)
                            {
                                // Load Data section if available
                                if (sltbeEntries.ContainsKey((wslEntry.BIDrawData & 0xfffffffe)))
                                {
                                    // The subnode's data is filed under its own NIDraw, so its
                                    // leaf bytes are keyed by subnode rather than by the caller's
                                    // key.
                                    TreeBlockEntry tbeSubDataItem = sltbeEntries[(wslEntry.BIDrawData & 0xfffffffe)];
                                    // Gather block data Recursively
                                    SortedList<UInt32, List<Byte[]>> sltbaBlocks = LoadBlocks(brReader, blnUnicode, tbeSubDataItem, sltbeEntries, Convert.ToUInt32(wslEntry.NIDraw), bCryptMethod);

                                    // Add to byte array
                                    foreach (KeyValuePair<UInt32, List<Byte[]>> k in sltbaBlocks)
                                    {
                                        if (sltbaSubNodes.ContainsKey(k.Key))
                                        {
                                            foreach (Byte[] baBlock in k.Value)
                                            {
                                                sltbaSubNodes[k.Key].Add(baBlock);
                                            }
                                        }
                                        else
                                        {
                                            sltbaSubNodes.Add(k.Key, k.Value);
                                        }
                                    }
                                }
                                else
                                {
                                    // Check to see if there is an error which needs to be reported
                                    if (wslEntry.BIDrawData != 0)
                                    {
                                        System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} Block load failed:  Block not found BIDraw:  0x{1:x8}; Reserved Bit Masked BID Entry:  0x{2:x8}; {3} Node"
                                           , NIDraw, wslEntry.BIDrawData, (wslEntry.BIDrawData & 0xfffffffe), ((wslEntry.BIDrawData & 0x2) == 0x2 ? "Internal" : "External")));
                                    }
                                }

                                // Load Sub section if available
                                if (sltbeEntries.ContainsKey((wslEntry.BIDrawSub & 0xfffffffe)))
                                {
                                    // The subnode's sub block is loaded the same way, but the
                                    // result replaces any earlier local entry for that NID and is
                                    // not merged into the returned lists.
                                    TreeBlockEntry tbeSubSubItem = sltbeEntries[(wslEntry.BIDrawSub & 0xfffffffe)];
                                    // Gather block data Recursively
                                    SortedList<UInt32, List<Byte[]>> sltbaBlocks = LoadBlocks(brReader, blnUnicode, tbeSubSubItem, sltbeEntries, Convert.ToUInt32(wslEntry.NIDraw), bCryptMethod);

                                    // A subnode's own subnodes are local to it (their NIDs repeat those of other subnodes), so they are kept apart
                                    mslsltbaLocalSubNodes[Convert.ToUInt32(wslEntry.NIDraw)] = sltbaBlocks;
                                }
                                else
                                {
                                    // Check to see if there is an error which needs to be reported
                                    if (wslEntry.BIDrawSub != 0)
                                    {
                                        System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} Block load failed:  Block not found BIDraw:  0x{1:x8}; Reserved Bit Masked BID Entry:  0x{2:x8}; {3} Node"
                                           , NIDraw, wslEntry.BIDrawSub, (wslEntry.BIDrawSub & 0xfffffffe), ((wslEntry.BIDrawSub & 0x2) == 0x2 ? "Internal" : "External")));
                                    }
                                }
                            }
                            brReader.BaseStream.Seek(lngSubBLKCurrentPosition, SeekOrigin.Begin);
                        }
                        else // SIBLOCK Entries
                        {
                            // Pointers to blocks that point to these blocks (NBT -> BBT -> Block)
                            List<SIEntry> lstSIEntries = new List<SIEntry>();
                            do
                            {
                                // Each SIBLOCK entry is a 4-byte NID, 4 padding bytes in Unicode,
                                // then one BID, giving 16 or 8 bytes per entry.
                                UInt64 ui64NIDrawEntry = Convert.ToUInt64(brReader.ReadUInt32());

                                if (blnUnicode)
                                {
                                    Int32 dwPadding = brReader.ReadInt32();
                                }
                                UInt64 ui64BIDrawEntry = (blnUnicode ? brReader.ReadUInt64() : Convert.ToUInt64(brReader.ReadUInt32()));

                                SIEntry sieNew = new SIEntry(ui64NIDrawEntry, ui64BIDrawEntry);
                                if (ui64NIDrawEntry > 0) lstSIEntries.Add(sieNew);
                            }
                            while (lstSIEntries.Count < shtNumberOfEntries);
                            lngSubBLKCurrentPosition = brReader.BaseStream.Position;

                            foreach (SIEntry wsiEntry in lstSIEntries)
                            {
                                // Load Data section if available
                                if (sltbeEntries.ContainsKey((wsiEntry.BIDraw & 0xfffffffe)))
                                {
                                    // Each referenced block is loaded with the entry's NIDraw as
                                    // key, though an internal child then keys its own leaves by
                                    // its own entries.
                                    TreeBlockEntry tbeSubDataItem = sltbeEntries[(wsiEntry.BIDraw & 0xfffffffe)];
                                    // Gather block data Recursively
                                    SortedList<UInt32, List<Byte[]>> sltbaBlocks = LoadBlocks(brReader, blnUnicode, tbeSubDataItem, sltbeEntries, Convert.ToUInt32(wsiEntry.NIDraw), bCryptMethod);

                                    // Add to byte array
                                    foreach (KeyValuePair<UInt32, List<Byte[]>> k in sltbaBlocks)
                                    {
                                        if (sltbaSubNodes.ContainsKey(k.Key))
                                        {
                                            foreach (Byte[] baBlock in k.Value)
                                            {
                                                sltbaSubNodes[k.Key].Add(baBlock);
                                            }
                                        }
                                        else
                                        {
                                            sltbaSubNodes.Add(k.Key, k.Value);
                                        }
                                    }
                                }
                                else
                                {
                                    // Check to see if there is an error which needs to be reported
                                    if (wsiEntry.BIDraw != 0)
                                    {
                                        System.Diagnostics.Trace.Write(String.Format("*******NID 0x{0:x8} Block load failed:  Block not found BIDraw:  0x{1:x8}; Reserved Bit Masked BID Entry:  0x{2:x8}; {3} Node" 
                                            , NIDraw, wsiEntry.BIDraw, (wsiEntry.BIDraw & 0xfffffffe), ((wsiEntry.BIDraw & 0x2) == 0x2 ? "Internal" : "External")));
                                    }
                                }
                            }
                            brReader.BaseStream.Seek(lngSubBLKCurrentPosition, SeekOrigin.Begin);
                        }
                        // Only after a trailer mismatch are the header values traced, and only for
                        // SLBLOCK and SIBLOCK blocks; XBlocks skip this trace.
                        if (!blnProcessNodeTrailer)
                        {
                            System.Diagnostics.Trace.Write(String.Format("Type:  0x{0:X2}; Level:  0x{1:X2}; SubBlockEntries:  {2}; Reference Length:  0x{3:x8}({3})", bType, bLevel, shtNumberOfEntries, dwReferenceLength));
                        }
                    }
                } // Leaf node is a data block
                else
                {
                    // If not internal pointers then direct data blocks
                    List<Byte[]> lstBlockData = new List<byte[]>();
                    // A leaf reads exactly BlockLength bytes. The low 32 bits of the raw BID go to
                    // Crypto.Decrypt as the key, and bCryptMethod selects the method.
                    lstBlockData.Add(DecryptBlock(brReader.ReadBytes(tbeEntry.BlockLength), unchecked((Int32)tbeEntry.BIDraw), bCryptMethod));

                    // The new list is the only entry returned for a leaf.
                    sltbaSubNodes.Add(u32HNID, lstBlockData);
                }
            }

            // Removed only after all children have finished, so the whole chain stays guarded
            // while they run.
            mhs64BlocksInPath.Remove(tbeEntry.BIDraw);

            return sltbaSubNodes;
        }

        /// <summary>
        /// Joins each subnode's blocks end to end.
        /// </summary>
        private static SortedList<UInt32, Byte[]> JoinBlocks(SortedList<UInt32, List<Byte[]>> sltbaSubNodes)
        {
            // Example: a key with blocks of 3 and 5 bytes becomes one 8-byte array, in list order.
            SortedList<UInt32, Byte[]> slbaJoined = new SortedList<UInt32, Byte[]>();
            foreach (KeyValuePair<UInt32, List<Byte[]>> kvpBlockKVP in sltbaSubNodes)
            {
                List<Byte> lbJoined = new List<Byte>();
                foreach (Byte[] baBlock in kvpBlockKVP.Value)
                    lbJoined.AddRange(baBlock);
                slbaJoined.Add(kvpBlockKVP.Key, lbJoined.ToArray());
            }
            return slbaJoined;
        }

        private Byte[] DecryptBlock(Byte[] baBlock, Int32 intBID, Byte bAlgorithm)
        {
            // A null block passes through as null without calling Crypto.Decrypt.
            Byte[] baDecBlock = (baBlock != null ? Crypto.Decrypt(baBlock, baBlock.Length, intBID, bAlgorithm) : null);
            return (baDecBlock);
        }
        #endregion

    }

    /// <summary>
    /// Holds one SIBLOCK entry as read by LoadBlocks, which uses only NIDraw and BIDraw.
    /// </summary>
    public class SIEntry
    {
        #region Fields
        private UInt64 m64NIDraw;
        private UInt64 m64BIDraw;
        #endregion

        #region Public Methods

        public SIEntry(UInt64 ui64NIDraw, UInt64 ui64BIDraw)
        {
            m64NIDraw = ui64NIDraw;
            m64BIDraw = ui64BIDraw;
        }

        public UInt64 NIDraw { get { return m64NIDraw; } }

        public UInt64 NID { get { return (m64NIDraw >> 5); } }

        public NIDTypes NIDType { get { return (NIDTypes)(Byte)(m64NIDraw & 0x1f); } }

        public UInt64 BIDraw { get { return m64BIDraw; } }

        /// <summary>
        /// Example: BIDraw 0x26 gives BID 9 (0x26 &gt;&gt; 2), Reserved false (bit 0 clear) and
        /// Internal true (bit 1 set).
        /// </summary>
        public UInt64 BID { get { return (m64BIDraw >> 2); } }

        public Boolean Reserved { get { return Convert.ToBoolean(m64BIDraw & 0x1); } }

        public Boolean Internal { get { return Convert.ToBoolean((m64BIDraw & 0x2) >> 0x1); } }

        #endregion

    }
}
