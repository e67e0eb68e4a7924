/*
 * Records what was found for one folder: its raw node ID, name, path, the visible and hidden
 * message counts it declares, and whether it claims subfolders. It also keeps sorted lists of
 * subfolder and message entries keyed by ulong. The lists start empty and are handed out by
 * reference through their properties, so callers fill them after construction. The derived checks
 * only mean something once that filling is done: OnlyNormalSubfolders inspects node types in both
 * subfolder lists, and MessageCountsMatch compares collected messages with the declared counts.
 */
using System.Collections.Generic;

namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    internal class FolderStats
    {
        #region Members
        private ulong m64NIDraw;
        private string mstrName;
        private string mstrPath;
        private int mintContentCount = 0;
        private int mintHiddenCount = 0;
        private bool mbSubfoldersExist = false;
        /// <summary>
        /// Subfolders and empty subfolders are kept apart, but OnlyNormalSubfolders scans both
        /// lists.
        /// </summary>
        private SortedList<ulong, FolderStats> mslfsSubfolders = new SortedList<ulong, FolderStats>();
        private SortedList<ulong, FolderStats> mslfsEmptySubfolders = new SortedList<ulong, FolderStats>();
        private SortedList<ulong, MessageStats> mslmsMessages = new SortedList<ulong, MessageStats>();
        #endregion //Members

        #region Constructors and Destructors
        internal FolderStats(ulong u64NIDraw, string strName, string strPath, int intContentCount, int intHiddenCount, bool bSubfoldersExist)
        {
            this.m64NIDraw = u64NIDraw;
            this.mstrName = strName;
            this.mstrPath = strPath;
            this.mintContentCount = intContentCount;
            this.mintHiddenCount = intHiddenCount;
            this.mbSubfoldersExist = bSubfoldersExist;
        }
        #endregion //Constructors and Destructors

        #region Properties
        internal ulong NIDraw { get { return this.m64NIDraw; } }
        /// <summary>
        /// The node type is the low five bits of the raw NID, e.g. raw 0x22 gives 0x22 &amp; 0x1F =
        /// 0x02.
        /// </summary>
        internal NIDTypes NIDType { get { return (NIDTypes)(byte)(m64NIDraw & 0x1F); } }
        internal string Name { get { return this.mstrName; } }
        internal string Path { get { return this.mstrPath; } }
        internal int ContentCount { get { return this.mintContentCount; } }
        internal int HiddenCount { get { return this.mintHiddenCount; } }
        internal bool SubfoldersExist { get { return this.mbSubfoldersExist; } }
        internal bool OnlyNormalSubfolders
        {
            get
            {
                // True when every subfolder seen is a normal folder, and when there are no
                // subfolders at all.
                bool bOnlyNormal = true;
                    // Each loop stops at its first non-normal entry, and the empty-subfolder list
                    // is only scanned when every entry here passed.
                    foreach (FolderStats fsValue in this.mslfsSubfolders.Values)
                    {
                        if (fsValue.NIDType != NIDTypes.NORMAL_FOLDER_PROPERTIES)
                            bOnlyNormal = false;
                        if (!bOnlyNormal)
                            break;
                    }
                    if (bOnlyNormal)
                    {
                        foreach (FolderStats fsValue in this.mslfsEmptySubfolders.Values)
                        {
                            if (fsValue.NIDType != NIDTypes.NORMAL_FOLDER_PROPERTIES)
                                bOnlyNormal = false;
                            if (!bOnlyNormal)
                                break;
                        }
                    }
                return bOnlyNormal;
            }
        }
        /// <summary>
        /// Compares collected messages with declared visible plus hidden ones, e.g. content 3 and
        /// hidden 1 match only when Messages holds exactly 4 entries.
        /// </summary>
        internal bool MessageCountsMatch { get { return this.mslmsMessages.Count == this.mintContentCount + this.mintHiddenCount; } }
        /// <summary>
        /// Returns the live list, so entries added through it change this folder's state.
        /// </summary>
        internal SortedList<ulong, FolderStats> Subfolders { get { return this.mslfsSubfolders; } }
        internal SortedList<ulong, FolderStats> EmptySubfolders { get { return this.mslfsEmptySubfolders; } }
        internal SortedList<ulong, MessageStats> Messages { get { return this.mslmsMessages; } }
        #endregion //Properties
    }
}
