using System.Collections.Generic;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTBTreePage Class
    /// <summary>
    /// Encapsulates one BTPAGE of the block or node B-tree (MS-PST 2.2.2.7.7) with the entries below
    /// it: a child page for each BTENTRY of an intermediate page, a TreeBlockEntry for each BBTENTRY
    /// and a TreeNodeEntry for each NBTENTRY of a leaf page.
    /// </summary>
    public class PSTBTreePage
        : TreeEntry
    {
        #region Members
        /// <summary>
        /// A child page that does not match its BTENTRY is kept here as an invalid TreeEntry, so one
        /// broken branch does not stop the read of the rest.
        /// </summary>
        private List<TreeEntry> mlteSubEntries = new List<TreeEntry>();
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new PSTBTreePage and reads the pages below it.
        /// </summary>
        /// <param name="brReader">Reader of the PST file.</param>
        /// <param name="intDepth">Depth of the page below the root.</param>
        /// <param name="ui64BIDraw">BID of the page, as the entry pointing here gives it.</param>
        /// <param name="lngPageAddress">File offset of the page.</param>
        /// <param name="ptType">Tree the page belongs to: BlockBTree or NodeBTree.</param>
        /// <param name="bLevel">Level the page is expected to have; 0xFF when not known.</param>
        /// <param name="blnUnicode">Whether the file is in the Unicode format.</param>
        /// <param name="strPath">Path of the page, for messages.</param>
        /// <param name="lngEntryAddress">File offset of the entry that pointed here.</param>
        public PSTBTreePage(BinaryReader brReader, int intDepth, ulong ui64BIDraw, long lngPageAddress, PageTypes ptType, byte bLevel, bool blnUnicode, string strPath, long lngEntryAddress)
            : this(brReader, intDepth, ui64BIDraw, lngPageAddress, ptType, bLevel, blnUnicode, strPath, lngEntryAddress, new HashSet<long>())
        {
        }

        private PSTBTreePage(BinaryReader brReader, int intDepth, ulong ui64BIDraw, long lngPageAddress, PageTypes ptType, byte bLevel, bool blnUnicode, string strPath, long lngEntryAddress, HashSet<long> hslngPagesInPath)
            : base(strPath, lngEntryAddress)
        {
            string strError = CheckPage(brReader, ui64BIDraw, lngPageAddress, ptType, bLevel, blnUnicode);
            if (strError != null)
            {
                this.mlteSubEntries.Add(new TreeEntry(strPath, lngEntryAddress, false, strError));
                return;
            }
            hslngPagesInPath.Add(lngPageAddress);

            brReader.BaseStream.Seek(lngPageAddress, SeekOrigin.Begin);
            byte[] rgentries = brReader.ReadBytes(blnUnicode ? 488 : 496);
            byte cEnt = brReader.ReadByte();
            brReader.ReadByte();                                // cEntMax
            byte cbEnt = brReader.ReadByte();
            byte cLevel = brReader.ReadByte();

            BinaryReader brEntries = new BinaryReader(new MemoryStream(rgentries));
            for (int intEntry = 0; intEntry < cEnt && (intEntry + 1) * cbEnt <= rgentries.Length; intEntry++)
            {
                brEntries.BaseStream.Seek(intEntry * cbEnt, SeekOrigin.Begin);
                long lngSubEntryAddress = lngPageAddress + intEntry * cbEnt;
                if (cLevel > 0)
                {
                    // BTENTRY: btkey, then the BREF of the child page
                    ReadSized(brEntries, blnUnicode);
                    ulong ui64ChildBIDraw = ReadSized(brEntries, blnUnicode);
                    long lngChildAddress = (long)ReadSized(brEntries, blnUnicode);
                    string strChildPath = string.Format("{0}\\0x{1:x}", strPath, ui64ChildBIDraw);
                    if (hslngPagesInPath.Contains(lngChildAddress))
                        this.mlteSubEntries.Add(new TreeEntry(strChildPath, lngSubEntryAddress, false, string.Format("Page at 0x{0:x8} is already on the path {1}", lngChildAddress, strPath)));
                    else
                        this.mlteSubEntries.Add(new PSTBTreePage(brReader, intDepth + 1, ui64ChildBIDraw, lngChildAddress, ptType, (byte)(cLevel - 1), blnUnicode, strChildPath, lngSubEntryAddress, hslngPagesInPath));
                }
                else if (ptType == PageTypes.BlockBTree)
                {
                    // BBTENTRY: BREF of the block, cb, cRef
                    ulong ui64BlockBIDraw = ReadSized(brEntries, blnUnicode);
                    long lngBlockAddress = (long)ReadSized(brEntries, blnUnicode);
                    short shtBlockLength = brEntries.ReadInt16();
                    short shtBlockReferenceCount = brEntries.ReadInt16();
                    this.mlteSubEntries.Add(new TreeBlockEntry(ui64BlockBIDraw, lngBlockAddress, shtBlockLength, shtBlockReferenceCount, strPath, lngSubEntryAddress));
                }
                else
                {
                    // NBTENTRY: nid (4 bytes, widened to 8 in Unicode), bidData, bidSub, nidParent
                    ulong ui64NIDraw = brEntries.ReadUInt32();
                    if (blnUnicode)
                        brEntries.ReadUInt32();
                    ulong ui64BIDrawData = ReadSized(brEntries, blnUnicode);
                    ulong ui64BIDrawSub = ReadSized(brEntries, blnUnicode);
                    ulong ui64NIDrawParent = brEntries.ReadUInt32();
                    this.mlteSubEntries.Add(new TreeNodeEntry(ui64NIDraw, ui64BIDrawData, ui64BIDrawSub, ui64NIDrawParent, strPath, lngSubEntryAddress));
                }
            }
            brEntries.Close();
            hslngPagesInPath.Remove(lngPageAddress);
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the entries of the page: child pages, block entries or node entries.
        /// </summary>
        public List<TreeEntry> SubEntries { get { return this.mlteSubEntries; } }
        #endregion //Properties

        #region Private Methods
        /// <summary>
        /// Reads the level and trailer of a page; returns why it does not match what points to it,
        /// or null when it matches.
        /// </summary>
        private static string CheckPage(BinaryReader brReader, ulong ui64BIDraw, long lngPageAddress, PageTypes ptType, byte bLevel, bool blnUnicode)
        {
            if (lngPageAddress < 0 || lngPageAddress + 512 > brReader.BaseStream.Length)
                return string.Format("Page at 0x{0:x8} lies outside the file", lngPageAddress);

            brReader.BaseStream.Seek(lngPageAddress + (blnUnicode ? 491 : 499), SeekOrigin.Begin);
            byte cLevel = brReader.ReadByte();
            brReader.BaseStream.Seek(lngPageAddress + 512 - (blnUnicode ? 16 : 12), SeekOrigin.Begin);
            PSTPageTrailer ptTrailer = new PSTPageTrailer(brReader, blnUnicode);

            if (ptTrailer.ptType != ptType || ptTrailer.ptTypeRepeat != ptType)
                return string.Format("Page at 0x{0:x8} has type 0x{1:x2} instead of 0x{2:x2}", lngPageAddress, (byte)ptTrailer.ptType, (byte)ptType);
            if (ptTrailer.BIDraw != ui64BIDraw)
                return string.Format("Page at 0x{0:x8} has BID 0x{1:x8} instead of 0x{2:x8}", lngPageAddress, ptTrailer.BIDraw, ui64BIDraw);
            if (bLevel != 0xFF && cLevel != bLevel)
                return string.Format("Page at 0x{0:x8} has level {1} instead of {2}", lngPageAddress, cLevel, bLevel);
            return null;
        }

        /// <summary>
        /// Reads a BID, IB or btkey: 8 bytes in a Unicode file, 4 in an ANSI file.
        /// </summary>
        private static ulong ReadSized(BinaryReader brReader, bool blnUnicode)
        {
            return blnUnicode ? brReader.ReadUInt64() : brReader.ReadUInt32();
        }
        #endregion //Private Methods
    }
    #endregion //PSTBTreePage Class
}
