/*
 * Stores one table-context column description as values fixed at construction, with no setters: a
 * 32-bit tag, a 16-bit data offset, a byte size and a bit index.
 */
using System;

#pragma warning disable 01591

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    /// <summary>
    /// Column description of a table context
    /// </summary>
    public class TCColumnDescription
    {
        #region Fields
        private UInt32 m32Tag;
        private UInt16 m16DataOffset;
        private Byte mbDataSize;
        private Byte mbIBit;
        #endregion

        #region Public Methods
        public TCColumnDescription(UInt32 u32Tag, UInt16 u16DataOffset, Byte bDataSize, Byte bIBit)
        {
            m32Tag = u32Tag;
            m16DataOffset = u16DataOffset;
            mbDataSize = bDataSize;
            mbIBit = bIBit;
        }

        public UInt32 Tag { get { return m32Tag; } }
        public UInt16 DataOffset { get { return m16DataOffset; } }
        public Byte DataSize { get { return mbDataSize; } }

        /// <summary>
        /// Returns the bIBit value passed to the constructor.
        /// </summary>
        public Byte BitmapIndex { get { return mbIBit; } }
        #endregion
    }
}
