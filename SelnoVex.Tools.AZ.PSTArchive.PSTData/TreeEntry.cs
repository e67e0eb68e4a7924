using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    #region TreeEntry Class
    /// <summary>
    /// Encapsulates the position at which an entry to the PST appears.
    /// Tree entries are considered valid when output in a listing before performing any data integrity checks.
    /// </summary>
    public class TreeEntry
    {
        #region Members
        /// <summary>
        /// Path and start address are fixed at construction; nothing in this class changes them
        /// afterwards.
        /// </summary>
        private string mstrEntryPath;
        private long mlngEntryAddress;
        /// <summary>
        /// True for the two-argument constructor; only the four-argument form can record an invalid
        /// entry.
        /// </summary>
        private bool mblnValid;
        /// <summary>
        /// Stays null for entries made by the two-argument constructor.
        /// </summary>
        private string mstrErrorString;
        #endregion //Members

        #region Constructors and Destructors
        /// <summary>
        /// Instantiates a new valid TreeEntry.
        /// </summary>
        /// <param name="strPath">Path to which the listing entry is bound.</param>
        /// <param name="lngEntryAddress">Address at which the entry started.</param>
        public TreeEntry(string strPath, long lngEntryAddress)
        {
            this.mstrEntryPath = strPath;
            this.mlngEntryAddress = lngEntryAddress;
            this.mblnValid = true;
        }
        /// <summary>
        /// Instantiates a new TreeEntry.
        /// </summary>
        /// <param name="strPath">Path to which the listing entry is bound.</param>
        /// <param name="lngEntryAddress">Address at which the entry started.</param>
        /// <param name="blnValid">Whether the branch corresponding to the TreeEntry is valid.</param>
        /// <param name="strErrorString">Information about the problem with the TreeEntry.</param>
        public TreeEntry(string strPath, long lngEntryAddress, bool blnValid, string strErrorString)
        {
            // Callers pass blnValid false with a message to keep a broken branch in the listing
            // rather than dropping it.
            this.mstrEntryPath = strPath;
            this.mlngEntryAddress = lngEntryAddress;
            this.mblnValid = blnValid;
            this.mstrErrorString = strErrorString;
        }
        #endregion //Constructors and Destructors

        #region Properties
        /// <summary>
        /// Gets the path of the tree entry.
        /// </summary>
        public string EntryPath { get { return this.mstrEntryPath; } }
        /// <summary>
        /// Gets the starting address of the tree entry.
        /// </summary>
        public long EntryAddress { get { return this.mlngEntryAddress; } }
        /// <summary>
        /// Gets whether the tree entry is considered valid.
        /// </summary>
        public bool Valid { get { return this.mblnValid; } }
        /// <summary>
        /// Gets any error string associated with an invalid tree entry.
        /// </summary>
        public string ErrorString { get { return this.mstrErrorString; } }
        #endregion //Properties
    }
    #endregion //TreeEntry Class
}
