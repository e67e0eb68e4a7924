/*
 * Reads a BTH header from the block stored for a given HID and flattens the tree below it into one
 * list of leaf records. The caller supplies every block as a byte array keyed by raw HID. The
 * constructor reads the key size, entry size, index depth and root HID. LoadBTHLeaves then walks
 * down from the root, one level per unit of index depth, and gathers leaf records in the order the
 * index records list them. The set of loaded HIDs is shared across the whole recursion, so a HID
 * reached twice is read only once.
 */
using System.Collections.Generic;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTBTH Class
    internal class PSTBTH
    {
        #region Members
        private byte mbType;
        private byte mbKeySize;
        private byte mbEntrySize;
        private byte mbIndexDepth;
        private uint m32HIDrawRoot;
        private List<PSTBTHLeaf> mlpblBTHLeaves;
        private HashSet<uint> mhsLoadedHIDs = new HashSet<uint>();
        #endregion //Members

        #region Constructors and Destructors
        internal PSTBTH(uint u32HIDraw, SortedList<uint, byte[]> slbaBlock)
        {
            // The indexer throws KeyNotFoundException when the header HID is absent, whereas
            // absent child HIDs are later skipped.
            MemoryStream msBlockData = new MemoryStream(slbaBlock[u32HIDraw]);
            BinaryReader brBlockReader = new BinaryReader(msBlockData);

            this.mbType = brBlockReader.ReadByte();
            this.mbKeySize = brBlockReader.ReadByte();
            this.mbEntrySize = brBlockReader.ReadByte();
            this.mbIndexDepth = brBlockReader.ReadByte();
            // BinaryReader reads little-endian, so these fields come from the block's first eight
            // bytes in this order.
            this.m32HIDrawRoot = brBlockReader.ReadUInt32();

            // Must run after the header fields are set, since the key and entry sizes drive every
            // record read below.
            this.mlpblBTHLeaves = LoadBTHLeaves(this.m32HIDrawRoot, this.mbIndexDepth, slbaBlock);

            if(msBlockData != null)
            {
                msBlockData.Flush();
                msBlockData.Close();
            }
            msBlockData = null;

            if (brBlockReader != null)
                brBlockReader.Close();
            brBlockReader = null;
        }
        #endregion //Constructors and Destructors

        #region Properties
        internal byte Type { get { return this.mbType; } }
        internal byte KeySize { get { return this.mbKeySize; } }
        internal byte EntrySize { get { return this.mbEntrySize; } }
        internal byte IndexDepth { get { return this.mbIndexDepth; } }
        internal uint HIDrawRoot { get { return this.m32HIDrawRoot; } }
        /// <summary>
        /// Index lives in bits 5 to 15, e.g. raw 0x00010040 gives HID 2, type 0 and block index 1.
        /// </summary>
        internal ushort HID { get { return (ushort)((this.m32HIDrawRoot >> 5) & 0x7FF); } }
        internal byte UserRootHIDType { get { return (byte)(this.m32HIDrawRoot & 0x1F); } }
        internal ushort HIDBlockIndex { get { return (ushort)(this.m32HIDrawRoot >> 16); } }
        internal List<PSTBTHLeaf> BTHLeaves { get { return this.mlpblBTHLeaves; } }
        #endregion //Properties

        private List<PSTBTHLeaf> LoadBTHLeaves(uint u32HIDraw, byte bIndexDepth, SortedList<uint, byte[]> slbaBlock)
        {
            List<PSTBTHLeaf> lpblReturnLeaves = new List<PSTBTHLeaf>();
            // HashSet.Add returns false for a HID already loaded, so a repeated or cyclic
            // reference yields an empty list instead of rereading the block or recursing forever;
            // an absent HID also yields an empty list.
            if (slbaBlock.ContainsKey(u32HIDraw) && this.mhsLoadedHIDs.Add(u32HIDraw))
            {
                MemoryStream msBlockData = new MemoryStream(slbaBlock[u32HIDraw]);
                BinaryReader brBlockReader = new BinaryReader(msBlockData);

                if (bIndexDepth > 0)
                {
                    List<PSTBTHLeaf> lpblInternalLeaves = new List<PSTBTHLeaf>();
                    do
                    {
                        // C# evaluates arguments left to right, so each index record is KeySize
                        // key bytes followed by a four-byte child HID; with KeySize 2, a 12-byte
                        // block holds two records, and trailing bytes too short for the HID make
                        // ReadUInt32 throw EndOfStreamException.
                        lpblInternalLeaves.Add(new PSTBTHLeaf(brBlockReader.ReadBytes(this.mbKeySize), brBlockReader.ReadUInt32()));
                    } while (brBlockReader.BaseStream.Position < brBlockReader.BaseStream.Length);

                    foreach (PSTBTHLeaf plBTHLeaf in lpblInternalLeaves)
                        lpblReturnLeaves.AddRange(LoadBTHLeaves(plBTHLeaf.HIDraw, ((byte)(bIndexDepth - 1)), slbaBlock));
                }
                else
                {
                    do
                    {
                        long lngLeafStart = brBlockReader.BaseStream.Position;
                        // Each leaf record is KeySize key bytes then EntrySize value bytes;
                        // ReadBytes returns a shorter array rather than throwing when the block
                        // ends early.
                        lpblReturnLeaves.Add(new PSTBTHLeaf(brBlockReader.ReadBytes(this.mbKeySize), brBlockReader.ReadBytes(this.mbEntrySize)));
                        // If the reads did not advance the stream, as when both sizes are zero,
                        // the loop would never reach the end, so it stops here.
                        if (brBlockReader.BaseStream.Position == lngLeafStart)
                            break;
                    } while (brBlockReader.BaseStream.Position < brBlockReader.BaseStream.Length);
                }

                if (msBlockData != null)
                {
                    msBlockData.Flush();
                    msBlockData.Close();
                }
                msBlockData = null;

                if (brBlockReader != null)
                    brBlockReader.Close();
                brBlockReader = null;
            }
            return lpblReturnLeaves;
        }
    }
    #endregion //PSTBTH Class
}
