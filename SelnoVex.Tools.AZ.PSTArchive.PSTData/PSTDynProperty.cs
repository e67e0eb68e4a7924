/*
 * Loads property definitions from property.xml, beside the executing assembly, into a static
 * sorted list the first time DynProps is used. The static constructor deserializes the file into
 * an IntProperty root whose Property list holds DynProperty items, each filled from hex strings
 * through the *String properties. Every definition is keyed with its property ID in the upper 16
 * bits and its type ID in the lower 16. Failures are caught there: Loaded stays false and Error
 * holds the exception message, so callers check Loaded rather than catching.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using System.Reflection;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    public static class DynProps
    {
        /// <summary>
        /// Example key: ID 0x1234 with type 0x0003 gives 0x12340003, so entries sort by ID first,
        /// then by type.
        /// </summary>
        static private SortedList<UInt32, DynProperty> mslProps = new SortedList<UInt32,DynProperty>();
        static private Boolean mblnPropsLoaded;
        static private String mstrErrorString;
        static DynProps()
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(IntProperty));
                IntProperty epReader;
                // The using block closes the file even when it cannot be read.
                using (StreamReader srReader = new StreamReader(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\property.xml"))
                {
                    XmlReaderSettings xrsSettings = new XmlReaderSettings();
                    // DTDs are ignored and no resolver is set, so the reader fetches no external
                    // entities or documents.
                    xrsSettings.DtdProcessing = DtdProcessing.Ignore;
                    xrsSettings.XmlResolver = null;
                    XmlReader xrReader = XmlReader.Create(srReader, xrsSettings);
                    epReader = (IntProperty)xs.Deserialize(xrReader);
                }

                foreach (DynProperty wdpProp in epReader.Property)
                {
                    // Add throws on a duplicate key. The catch then leaves the entries added
                    // before it in the list while Loaded stays false.
                    mslProps.Add(Convert.ToUInt32(wdpProp.PropertyID) << 16 | Convert.ToUInt32(wdpProp.PropertyTypeID), wdpProp);
                }

                mblnPropsLoaded = true;
            }
            catch (Exception ex)
            {
                // Only the message is kept, and Props may still hold a partial set.
                mstrErrorString = String.Format("{0}", ex.Message);
            }
        }
        static public SortedList<UInt32, DynProperty> Props { get { return mslProps; } }

        static public Boolean Loaded { get { return mblnPropsLoaded; } }

        static public String Error { get { return mstrErrorString; } }
    }

    /// <summary>
    /// Root of the property definition file
    /// </summary>
    [XmlRoot(ElementName = "dataroot")]
    public class IntProperty
    {
        private List<DynProperty> madpProperties;
        /// <summary>
        /// Constructor
        /// </summary>
        public IntProperty()
        {
        }

        /// <summary>
        /// Returns / Sets the Properties collection.
        /// </summary>
        [XmlElement]	
        public List<DynProperty> Property
        {
            get { return madpProperties; }
            set { madpProperties = value; }
        }
    }
    /// <summary>
    /// Property definition read from the property definition file
    /// </summary>
    public class DynProperty
    {
        #region Fields
        private UInt16 mu16PropertyID;
        private UInt16 mu16PropertyTypeID;
        private String mstrDisplayName;
        private String mstrTagName;
        private String mstrDescription;
        private String mstrReference;
        #endregion

        #region Public Methods
        public DynProperty() { }
        public DynProperty(UInt16 u16PropertyID, UInt16 u16PropertyTypeID, String strDisplayName, String strTagName, String strDescription, String strReference)
        {
            mu16PropertyID = u16PropertyID;
            mu16PropertyTypeID = u16PropertyTypeID;
            mstrDisplayName = strDisplayName;
            mstrTagName = strTagName;
            mstrDescription = strDescription;
            mstrReference = strReference;
        }
        /// <summary>
        /// Excluded from XML; the file's PropertyID element maps to PropertyIDString instead.
        /// </summary>
        [XmlIgnore]	
        public UInt16 PropertyID { get { return mu16PropertyID; } set { mu16PropertyID = value; } }

        [XmlElement("PropertyID")]	
        public String PropertyIDString
        {
            // Written as four upper-case hex digits, e.g. 26 becomes "001A".
            get { return mu16PropertyID.ToString("X4"); }
            // Parsed as bare hex such as "1A2B". A "0x" prefix throws FormatException and a value
            // over FFFF throws OverflowException; either one ends the whole load through the catch
            // in the static constructor.
            set { mu16PropertyID = UInt16.Parse(value, NumberStyles.HexNumber); }
        }

        [XmlIgnore]	
        public UInt16 PropertyTypeID { get { return mu16PropertyTypeID; } set { mu16PropertyTypeID = value; } }

        [XmlElement("PropertyTypeID")]
        public String PropertyTypeIDString
        {
            get { return mu16PropertyTypeID.ToString("X4"); }
            set { mu16PropertyTypeID = UInt16.Parse(value, NumberStyles.HexNumber); }
        }
        public String DisplayName { get { return mstrDisplayName; } set { mstrDisplayName = value; } }

        public String TagName { get { return mstrTagName; } set { mstrTagName = value; } }

        public String Description { get { return mstrDescription; } set { mstrDescription = value; } }

        public String Reference { get { return mstrReference; } set { mstrReference = value; } }
        #endregion
    }
}
