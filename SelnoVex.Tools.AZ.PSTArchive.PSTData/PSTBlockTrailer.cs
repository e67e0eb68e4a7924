using System;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTBlockTrailer Class
    /// <summary>
    /// Encapsulates MS-PST documentation size tag 1.
    /// </summary>
    public class PSTBlockTrailer
    {
        #region Members
        private short mshtBlockLength;
        private short mshtBlockSignature;
        private int mintCRC;
        private ulong m64BIDraw;
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new PSTBlockTrailer.
        /// </summary>
        public PSTBlockTrailer(BinaryReader brReader, bool blnUnicode)
        {
            // Field order differs by format: Unicode files put the CRC before a 64-bit BID, ANSI
            // files put a 32-bit BID before the CRC.
            this.mshtBlockLength = brReader.ReadInt16();
            this.mshtBlockSignature = brReader.ReadInt16();
            // Reads must keep this order, since each one advances the shared reader.
            if (blnUnicode)
                this.mintCRC = brReader.ReadInt32();
            // An ANSI BID is widened to 64 bits so both formats use the same property types.
            this.m64BIDraw = blnUnicode ? brReader.ReadUInt64() : Convert.ToUInt64(brReader.ReadUInt32());
            if (!blnUnicode)
                this.mintCRC = brReader.ReadInt32();
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the length of the block, ignoring padding.
        /// </summary>
        public short BlockLength { get { return this.mshtBlockLength; } }
        /// <summary>
        /// Gets the block signature.
        /// </summary>
        public short BlockSignature { get { return this.mshtBlockSignature; } }
        /// <summary>
        /// Gets the CRC value validating the block structure.
        /// </summary>
        public int CRC { get { return this.mintCRC; } }
        /// <summary>
        /// Gets the BBT bid referencing this block.
        /// </summary>
        public ulong BIDraw { get { return this.m64BIDraw; } }
        /// <summary>
        /// Gets the BBT bid referencing this block for reporting purposes only.
        /// </summary>
        public ulong BID { get { return this.m64BIDraw >> 2; } }
        /// <summary>
        /// Gets the BID reservation status for reporting purposes.
        /// </summary>
        public bool Reserved { get { return Convert.ToBoolean(this.m64BIDraw & 0x1); } }
        /// <summary>
        /// Gets the BID origin status for reporting purposes.
        /// </summary>
        public bool Internal { get { return Convert.ToBoolean((this.m64BIDraw & 0x2) >> 1); } }
        #endregion //Properties
    }
    #endregion //PSTBlockTrailer Class
}
