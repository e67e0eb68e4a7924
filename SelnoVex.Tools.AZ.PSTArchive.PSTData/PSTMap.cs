/*
 * Holds one map page of a PST file: a fixed-size bitmap plus its page trailer. The reading
 * constructor records where the page began, reads 4 padding bytes first only for ANSI files, then
 * 0x1f0 bitmap bytes, then the trailer, leaving the reader just after it. The other constructor
 * only wraps a given bitmap, so its type stays 0, its trailer null and its padding four zero
 * bytes.
 */
using System;
using System.IO;

#pragma warning disable 01591

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    public class PSTMap
    {
        #region Fields
        private PageTypes mptType;
        private Int64 mlngInitialOffset;
        private Byte[] mrgbMapBits;
        private PSTPageTrailer mptTrailer;
        private Byte[] mdwPadding = new byte[4];
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor for Basemap
        /// </summary>
        public PSTMap(Byte[] baBaseMap)
        {
            mrgbMapBits = baBaseMap;
        }

        /// <summary>
        /// Load the page structures from the PST file.
        /// </summary>
        public PSTMap(BinaryReader brReader, PageTypes ptType, Boolean blnUnicode)
        {
            mptType = ptType;
            mlngInitialOffset = brReader.BaseStream.Position;
            if (!blnUnicode) dwPadding = brReader.ReadBytes(4);

            // BinaryReader.ReadBytes returns fewer bytes near the end of the stream instead of
            // throwing.
            rgbMapBits = brReader.ReadBytes(0x1f0);

            PageTrailer = new PSTPageTrailer(brReader, blnUnicode);
        }

        public Byte[] dwPadding { get { return mdwPadding; } set { mdwPadding = value; } }


        /// <summary>
        /// Bitmap for RgbMap
        /// </summary>
        public Byte[] rgbMapBits
        {
            get { return mrgbMapBits; }
            set { mrgbMapBits = value; }
        }

        /// <summary>
        /// Trailer of the page
        /// </summary>
        public PSTPageTrailer PageTrailer
        {
            get { return mptTrailer; }
            set { mptTrailer = value; }
        }
        #endregion
        

    }
}
