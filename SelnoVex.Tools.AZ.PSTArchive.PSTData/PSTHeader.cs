using System;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTHeader Class
    /// <summary>
    /// Encapsulates the HEADER at offset 0 of the PST with its ROOT (MS-PST 2.2.2.6, 2.2.2.5).
    /// Reading it consumes 564 bytes of a Unicode file and 512 bytes of an ANSI file.
    /// </summary>
    public class PSTHeader
    {
        #region Members
        private uint mdwMagic;
        private ushort mwMagicClient;
        private ushort mwVer;
        private ushort mwVerClient;
        private byte mbPlatformCreate;
        private byte mbPlatformAccess;
        private uint mdwReserved1OpenDBID;
        private uint mdwReserved2OpenClaimID;
        private ulong m64BIDrawNext;
        private ulong m64BIDrawNextPage;
        /// <summary>
        /// Unicode only; stays zero for ANSI files.
        /// </summary>
        private ulong m64qwUnusedAlign;
        private uint mdwRootReservedcOrphans;
        private ulong m64BIDrawNodeBT;
        private long mlngNodeBTAddress;
        private ulong m64BIDrawBlockBT;
        private long mlngBlockBTAddress;
        private byte mfAllocationMapValid;
        private byte mbRootReservedbARVec;
        private ushort mwRootReservedcARVec;
        /// <summary>
        /// Unicode only; stays zero for ANSI files.
        /// </summary>
        private uint mdwAlign;
        private byte[] mrgbFreeMap;
        private byte[] mrgbFreePageMap;
        private byte mbSentinel;
        private byte mbCryptMethod;
        private ushort mrgbReserved;
        /// <summary>
        /// Holds the dwReserved that ANSI files keep in its place.
        /// </summary>
        private uint mdwCRCFull;
        private byte[] mrgbReserved2;
        private byte mbReserved;
        private byte[] mrgbReserved3;
        private bool mblnUnicode;
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Reads the header from the reader's position; wVer 23 is read as Unicode, any other
        /// version as ANSI.
        /// </summary>
        public PSTHeader(BinaryReader brReader)
        {
            this.mdwMagic = brReader.ReadUInt32();
            brReader.ReadUInt32();                              // dwCRCPartial
            this.mwMagicClient = brReader.ReadUInt16();
            this.mwVer = brReader.ReadUInt16();
            this.mblnUnicode = this.mwVer == 0x17;
            this.mwVerClient = brReader.ReadUInt16();
            this.mbPlatformCreate = brReader.ReadByte();
            this.mbPlatformAccess = brReader.ReadByte();
            this.mdwReserved1OpenDBID = brReader.ReadUInt32();
            this.mdwReserved2OpenClaimID = brReader.ReadUInt32();
            if (this.mblnUnicode)
            {
                brReader.ReadUInt64();                          // bidUnused
                this.m64BIDrawNextPage = brReader.ReadUInt64();
            }
            else
            {
                this.m64BIDrawNext = brReader.ReadUInt32();
                this.m64BIDrawNextPage = brReader.ReadUInt32();
            }
            brReader.ReadUInt32();                              // dwUnique
            brReader.ReadBytes(128);                            // rgnid
            if (this.mblnUnicode)
                this.m64qwUnusedAlign = brReader.ReadUInt64();

            // ROOT: dwReserved, ibFileEof, ibAMapLast, cbAMapFree, cbPMapFree, BREFNBT, BREFBBT
            this.mdwRootReservedcOrphans = brReader.ReadUInt32();
            brReader.ReadBytes(this.mblnUnicode ? 32 : 16);
            this.m64BIDrawNodeBT = ReadSized(brReader);
            this.mlngNodeBTAddress = (long)ReadSized(brReader);
            this.m64BIDrawBlockBT = ReadSized(brReader);
            this.mlngBlockBTAddress = (long)ReadSized(brReader);
            this.mfAllocationMapValid = brReader.ReadByte();
            this.mbRootReservedbARVec = brReader.ReadByte();
            this.mwRootReservedcARVec = brReader.ReadUInt16();

            if (this.mblnUnicode)
                this.mdwAlign = brReader.ReadUInt32();
            this.mrgbFreeMap = brReader.ReadBytes(128);
            this.mrgbFreePageMap = brReader.ReadBytes(128);
            this.mbSentinel = brReader.ReadByte();
            this.mbCryptMethod = brReader.ReadByte();
            this.mrgbReserved = brReader.ReadUInt16();
            if (this.mblnUnicode)
                this.m64BIDrawNext = brReader.ReadUInt64();
            else
                brReader.ReadUInt64();                          // ullReserved
            this.mdwCRCFull = brReader.ReadUInt32();
            this.mrgbReserved2 = brReader.ReadBytes(3);
            this.mbReserved = brReader.ReadByte();
            this.mrgbReserved3 = brReader.ReadBytes(32);
        }
        #endregion //Constructors and Destructors

        #region Properties
        public uint dwMagic { get { return this.mdwMagic; } }
        public ushort wMagicClient { get { return this.mwMagicClient; } }
        public ushort wVer { get { return this.mwVer; } }
        public ushort wVerClient { get { return this.mwVerClient; } }
        public byte bPlatformCreate { get { return this.mbPlatformCreate; } }
        public byte bPlatformAccess { get { return this.mbPlatformAccess; } }
        public uint dwReserved1OpenDBID { get { return this.mdwReserved1OpenDBID; } }
        public uint dwReserved2OpenClaimID { get { return this.mdwReserved2OpenClaimID; } }
        /// <summary>
        /// Gets bidNextB, the BID of the next block to be allocated.
        /// </summary>
        public ulong BIDrawNext { get { return this.m64BIDrawNext; } }
        /// <summary>
        /// Gets bidNextP, the BID of the next page to be allocated.
        /// </summary>
        public ulong BIDrawNextPage { get { return this.m64BIDrawNextPage; } }
        public ulong qwUnusedAlign { get { return this.m64qwUnusedAlign; } }
        public uint dwRootReservedcOrphans { get { return this.mdwRootReservedcOrphans; } }
        public ulong BIDrawNodeBT { get { return this.m64BIDrawNodeBT; } }
        public long lngNodeBTAddress { get { return this.mlngNodeBTAddress; } }
        public ulong BIDrawBlockBT { get { return this.m64BIDrawBlockBT; } }
        public long lngBlockBTAddress { get { return this.mlngBlockBTAddress; } }
        public byte fAllocationMapValid { get { return this.mfAllocationMapValid; } }
        public byte bRootReservedbARVec { get { return this.mbRootReservedbARVec; } }
        public ushort wRootReservedcARVec { get { return this.mwRootReservedcARVec; } }
        public uint dwAlign { get { return this.mdwAlign; } }
        public byte[] rgbFreeMap { get { return this.mrgbFreeMap; } }
        public byte[] rgbFreePageMap { get { return this.mrgbFreePageMap; } }
        public byte bSentinel { get { return this.mbSentinel; } }
        public byte bCryptMethod { get { return this.mbCryptMethod; } }
        public ushort rgbReserved { get { return this.mrgbReserved; } }
        public uint dwCRCFull { get { return this.mdwCRCFull; } }
        public byte[] rgbReserved2 { get { return this.mrgbReserved2; } }
        public byte bReserved { get { return this.mbReserved; } }
        public byte[] rgbReserved3 { get { return this.mrgbReserved3; } }
        /// <summary>
        /// Gets whether the file is in the Unicode format (wVer 23).
        /// </summary>
        public bool Unicode { get { return this.mblnUnicode; } }
        #endregion //Properties

        /// <summary>
        /// Reads a BID or IB: 8 bytes in a Unicode file, 4 in an ANSI file.
        /// </summary>
        private ulong ReadSized(BinaryReader brReader)
        {
            return this.mblnUnicode ? brReader.ReadUInt64() : brReader.ReadUInt32();
        }
    }
    #endregion //PSTHeader Class
}
