using System;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTPageTrailer Class
    /// <summary>
    /// Encapsulates MS-PST documentation padding.
    /// </summary>
    public class PSTPageTrailer
    {
        #region Members
        private PageTypes mptType;
        private PageTypes mptTypeRepeat;
        private ushort m16PageSignature;
        private uint m32CRC;
        private ulong m64BIDraw;
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new PSTPageTrailer.
        /// </summary>
        public PSTPageTrailer(BinaryReader brReader, bool blnUnicode)
        {
            // Type is read twice; both bytes are kept so callers can compare them.
            this.mptType = (PageTypes)brReader.ReadByte();
            this.mptTypeRepeat = (PageTypes)brReader.ReadByte();
            this.m16PageSignature = brReader.ReadUInt16();
            // Same Unicode and ANSI ordering rule as the block trailer: CRC before a 64-bit BID,
            // or a 32-bit BID before the CRC.
            if (blnUnicode)
                this.m32CRC = brReader.ReadUInt32();
            this.m64BIDraw = blnUnicode ? brReader.ReadUInt64() : Convert.ToUInt64(brReader.ReadUInt32());
            if (!blnUnicode)
                this.m32CRC = brReader.ReadUInt32();
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the type of the block, ignoring padding.
        /// </summary>
        public PageTypes ptType { get { return this.mptType; } }
        /// <summary>
        /// Gets a copy of the type of the block.
        /// </summary>
        public PageTypes ptTypeRepeat { get { return this.mptTypeRepeat; } }
        /// <summary>
        /// Gets the block signature.
        /// </summary>
        public ushort PageSignature { get { return this.m16PageSignature; } }
        /// <summary>
        /// Gets the CRC value validating the block structure.
        /// </summary>
        public uint CRC { get { return this.m32CRC; } }
        /// <summary>
        /// Gets the BBT bid referencing this block.
        /// </summary>
        public ulong BIDraw { get { return this.m64BIDraw; } }
        #endregion //Properties
    }
    #endregion //PSTPageTrailer Class
}
