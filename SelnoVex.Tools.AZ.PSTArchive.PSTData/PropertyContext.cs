using System;
using System.Collections.Generic;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PropertyContext Class
    /// <summary>
    /// Reads a property context (MS-PST 2.3.3): a BTH on the heap whose records are a 2-byte
    /// property id and 6 bytes of property type and value or HNID.
    /// </summary>
    public class PropertyContext
    {
        #region Internal Methods
        /// <summary>
        /// Reads the properties of the PC whose BTHHEADER is at hidUserRoot, keyed by full tag.
        /// </summary>
        internal static SortedList<uint, PropertyValue> LoadProperties(PSTHeap phHeap, uint u32HIDUserRoot, SortedList<uint, byte[]> slbaSubNodes)
        {
            SortedList<uint, PropertyValue> slpvProperties = new SortedList<uint, PropertyValue>();
            if (!phHeap.Allocations.ContainsKey(u32HIDUserRoot))
                return slpvProperties;

            PSTBTH pbPropertyTree = new PSTBTH(u32HIDUserRoot, phHeap.Allocations);
            foreach (PSTBTHLeaf pblRecord in pbPropertyTree.BTHLeaves)
            {
                if (pblRecord.Key.Length < 2 || pblRecord.Value == null || pblRecord.Value.Length < 6)
                    continue;
                ushort u16PropType = BitConverter.ToUInt16(pblRecord.Value, 0);
                uint u32Tag = (uint)BitConverter.ToUInt16(pblRecord.Key, 0) << 16 | u16PropType;
                int intSize = PropertyValue.FixedSize(u16PropType);
                byte[] baData;
                if (intSize > 0 && intSize <= 4)
                {
                    // Values of up to 4 bytes stand in dwValueHnid itself.
                    baData = new byte[intSize];
                    Array.Copy(pblRecord.Value, 2, baData, 0, intSize);
                }
                else
                    baData = phHeap.GetHNIDData(BitConverter.ToUInt32(pblRecord.Value, 2), slbaSubNodes);
                slpvProperties[u32Tag] = new PropertyValue(u32Tag, baData);
            }
            return slpvProperties;
        }
        #endregion //Internal Methods
    }
    #endregion //PropertyContext Class
}
