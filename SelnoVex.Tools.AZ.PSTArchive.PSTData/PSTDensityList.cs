using System.Collections.Generic;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PSTDensityList Class
    /// <summary>
    /// Encapsulates the DLISTPAGE at offset 0x4200 (MS-PST 2.2.2.7.4): the AMap pages ordered by
    /// their free space. Reading it consumes the whole 512-byte page in both formats.
    /// </summary>
    public class PSTDensityList
    {
        #region Members
        private List<PSTDensityListPage> mlpdlpEntries = new List<PSTDensityListPage>();
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new PSTDensityList from the reader's position.
        /// </summary>
        public PSTDensityList(BinaryReader brReader, bool blnUnicode)
        {
            brReader.ReadByte();                                // bFlags
            byte cEntDList = brReader.ReadByte();
            brReader.ReadUInt16();                              // wPadding
            brReader.ReadUInt32();                              // ulCurrentPage

            // The entries fill the page up to its trailer; only cEntDList of them are in use.
            byte[] rgDListPageEnt = brReader.ReadBytes(512 - 8 - (blnUnicode ? 16 : 12));
            for (int intEntry = 0; intEntry < cEntDList && (intEntry + 1) * 4 <= rgDListPageEnt.Length; intEntry++)
            {
                uint u32Entry = System.BitConverter.ToUInt32(rgDListPageEnt, intEntry * 4);
                PSTDensityListPage pdlpEntry = new PSTDensityListPage();
                pdlpEntry.dwPageNumber = (int)(u32Entry & 0xFFFFF);
                pdlpEntry.dwFreeSlots = (int)(u32Entry >> 20);
                this.mlpdlpEntries.Add(pdlpEntry);
            }
            new PSTPageTrailer(brReader, blnUnicode);
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the AMap pages in ascending order of density.
        /// </summary>
        public List<PSTDensityListPage> Entries { get { return this.mlpdlpEntries; } }
        #endregion //Properties
    }
    #endregion //PSTDensityList Class
}
