using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region PropertyValue Class
    /// <summary>
    /// Encapsulates one property of a property context or one cell of a table context: its tag, its
    /// value as the .NET type of its property type (MS-PST 2.1.1), and the element name and text
    /// that the value gets in exported XML.
    /// </summary>
    public class PropertyValue
    {
        #region Members
        /// <summary>
        /// Property id in the high 16 bits and property type in the low 16, e.g. 0x3001001F.
        /// </summary>
        private uint m32Tag;
        private object moValue;
        private string mstrXMLValue;
        private bool mblnInvalidChars;
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new PropertyValue from the raw data of the value.
        /// </summary>
        /// <param name="u32Tag">Full property tag.</param>
        /// <param name="baData">The value's bytes: inline data, or the heap item or subnode that held it.</param>
        internal PropertyValue(uint u32Tag, byte[] baData)
        {
            this.m32Tag = u32Tag;
            this.moValue = Decode((ushort)(u32Tag & 0xFFFF), baData ?? new byte[0]);
            this.mstrXMLValue = ToXMLText(this.moValue, out this.mblnInvalidChars);
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the full property tag.
        /// </summary>
        public uint Tag { get { return this.m32Tag; } }
        /// <summary>
        /// Gets the value: string, int, bool, DateTime, byte[] and so on by property type; an array
        /// for multi-valued types.
        /// </summary>
        public object Value { get { return this.moValue; } }
        /// <summary>
        /// Gets the XML element name: the TagName of the property definition with the same tag, or a
        /// name made from the tag.
        /// </summary>
        public string Name
        {
            get
            {
                if (DynProps.Props.ContainsKey(this.m32Tag) && !string.IsNullOrEmpty(DynProps.Props[this.m32Tag].TagName))
                    return DynProps.Props[this.m32Tag].TagName;
                return string.Format("Tag{0:X8}", this.m32Tag);
            }
        }
        /// <summary>
        /// Gets the value as XML text; already escaped when InvalidChars is true.
        /// </summary>
        public string XMLValue { get { return this.mstrXMLValue; } }
        /// <summary>
        /// Gets whether the value holds characters that XML 1.0 does not allow, so that XMLValue
        /// must be written raw.
        /// </summary>
        public bool InvalidChars { get { return this.mblnInvalidChars; } }
        #endregion //Properties

        #region Internal Methods
        /// <summary>
        /// Gets the size of a fixed-size property type, or 0 for a variable-size or multi-valued
        /// type.
        /// </summary>
        internal static int FixedSize(ushort u16Type)
        {
            switch (u16Type)
            {
                case 0x000B: return 1;                          // PtypBoolean
                case 0x0002: return 2;                          // PtypInteger16
                case 0x0003:                                    // PtypInteger32
                case 0x0004:                                    // PtypFloating32
                case 0x000A: return 4;                          // PtypErrorCode
                case 0x0005:                                    // PtypFloating64
                case 0x0006:                                    // PtypCurrency
                case 0x0007:                                    // PtypFloatingTime
                case 0x0014:                                    // PtypInteger64
                case 0x0040: return 8;                          // PtypTime
                case 0x0048: return 16;                         // PtypGuid
                default: return 0;
            }
        }
        #endregion //Internal Methods

        #region Private Methods
        private static object Decode(ushort u16Type, byte[] baData)
        {
            int intSize = FixedSize(u16Type);
            if (intSize > 0 && baData.Length < intSize)
                Array.Resize(ref baData, intSize);
            switch (u16Type)
            {
                case 0x0002: return BitConverter.ToInt16(baData, 0);
                case 0x0003: return BitConverter.ToInt32(baData, 0);
                case 0x0004: return BitConverter.ToSingle(baData, 0);
                case 0x0005: return BitConverter.ToDouble(baData, 0);
                case 0x0006: return BitConverter.ToInt64(baData, 0) / 10000m;
                case 0x0007:
                    double dblOADate = BitConverter.ToDouble(baData, 0);
                    // An OLE date outside DateTime's range reads as MinValue.
                    return dblOADate > -657435.0 && dblOADate < 2958466.0 ? DateTime.FromOADate(dblOADate) : DateTime.MinValue;
                case 0x000A: return BitConverter.ToInt32(baData, 0);
                case 0x000B: return baData[0] != 0;
                case 0x0014: return BitConverter.ToInt64(baData, 0);
                // Strings drop the terminating null that some writers store with them.
                case 0x001E: return Encoding.Default.GetString(baData).TrimEnd('\0');
                case 0x001F: return Encoding.Unicode.GetString(baData).TrimEnd('\0');
                case 0x0040:
                    long lngFileTime = BitConverter.ToInt64(baData, 0);
                    // FILETIME counts 100 ns from 1601; a value past DateTime's range reads as MinValue.
                    return lngFileTime >= 0 && lngFileTime <= DateTime.MaxValue.Ticks - 504911232000000000L ? DateTime.FromFileTimeUtc(lngFileTime) : DateTime.MinValue;
                case 0x0048: return new Guid(SubArray(baData, 0, 16));
            }
            if ((u16Type & 0x1000) != 0)
            {
                ushort u16BaseType = (ushort)(u16Type & 0x0FFF);
                List<object> loValues = new List<object>();
                int intBaseSize = FixedSize(u16BaseType);
                if (intBaseSize > 0)
                {
                    for (int intOffset = 0; intOffset + intBaseSize <= baData.Length; intOffset += intBaseSize)
                        loValues.Add(Decode(u16BaseType, SubArray(baData, intOffset, intBaseSize)));
                }
                else if (baData.Length >= 4)
                {
                    // ulCount, then an offset per item; the last item runs to the end of the data.
                    int intCount = BitConverter.ToInt32(baData, 0);
                    for (int intItem = 0; intItem < intCount && 4 + (long)intCount * 4 <= baData.Length; intItem++)
                    {
                        int intStart = BitConverter.ToInt32(baData, 4 + intItem * 4);
                        int intEnd = intItem + 1 < intCount ? BitConverter.ToInt32(baData, 8 + intItem * 4) : baData.Length;
                        if (intStart < 0 || intEnd > baData.Length || intEnd < intStart)
                            break;
                        loValues.Add(Decode(u16BaseType, SubArray(baData, intStart, intEnd - intStart)));
                    }
                }
                return loValues.ToArray();
            }
            // PtypBinary, PtypObject and any other type keep their bytes.
            return baData;
        }

        private static byte[] SubArray(byte[] baData, int intOffset, int intLength)
        {
            byte[] baPart = new byte[intLength];
            Array.Copy(baData, intOffset, baPart, 0, intLength);
            return baPart;
        }

        private static string ToText(object oValue)
        {
            if (oValue is string)
                return (string)oValue;
            if (oValue is byte[])
                return Convert.ToBase64String((byte[])oValue);
            if (oValue is DateTime)
                return XmlConvert.ToString((DateTime)oValue, XmlDateTimeSerializationMode.Utc);
            if (oValue is bool)
                return XmlConvert.ToString((bool)oValue);
            if (oValue is object[])
                return string.Join("; ", Array.ConvertAll((object[])oValue, ToText));
            if (oValue is IFormattable)
                return ((IFormattable)oValue).ToString(null, CultureInfo.InvariantCulture);
            return Convert.ToString(oValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives the value as XML text. Text with characters that XML 1.0 does not allow comes back
        /// escaped: the markup characters as entities, and the disallowed ones as _xHHHH_, since not
        /// even a character reference may stand for them.
        /// </summary>
        private static string ToXMLText(object oValue, out bool blnInvalidChars)
        {
            string strText = ToText(oValue);
            blnInvalidChars = false;
            for (int intIndex = 0; intIndex < strText.Length && !blnInvalidChars; intIndex++)
                blnInvalidChars = !IsXmlChar(strText, intIndex);
            if (!blnInvalidChars)
                return strText;

            StringBuilder sbEscaped = new StringBuilder(strText.Length + 16);
            for (int intIndex = 0; intIndex < strText.Length; intIndex++)
            {
                char c = strText[intIndex];
                if (c == '&') sbEscaped.Append("&amp;");
                else if (c == '<') sbEscaped.Append("&lt;");
                else if (c == '>') sbEscaped.Append("&gt;");
                else if (!IsXmlChar(strText, intIndex)) sbEscaped.AppendFormat("_x{0:X4}_", (int)c);
                else if (char.IsHighSurrogate(c))
                {
                    sbEscaped.Append(c).Append(strText[intIndex + 1]);
                    intIndex++;
                }
                else sbEscaped.Append(c);
            }
            return sbEscaped.ToString();
        }

        /// <summary>
        /// Whether the character at intIndex is allowed by XML 1.0; a surrogate only as half of a pair.
        /// </summary>
        private static bool IsXmlChar(string strText, int intIndex)
        {
            char c = strText[intIndex];
            if (char.IsHighSurrogate(c))
                return intIndex + 1 < strText.Length && char.IsLowSurrogate(strText[intIndex + 1]);
            if (char.IsLowSurrogate(c))
                return intIndex > 0 && char.IsHighSurrogate(strText[intIndex - 1]);
            return c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c <= 0xFFFD);
        }
        #endregion //Private Methods
    }
    #endregion //PropertyValue Class
}
