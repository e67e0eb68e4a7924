/*
 * Declares the byte-sized codes that classify PST structures: page types, context types, node ID
 * types and encryption methods.
 */
namespace SelnoVex.Tools.AZ.PSTArchive.PSTData
{
    /// <summary>
    /// PSTMap stores whichever of these values is passed to its reading constructor.
    /// </summary>
    public enum PageTypes : byte
    {
        // Page types of the PST file format

        BlockBTree = 0x80,
        NodeBTree = 0x81,
        FreeMap = 0x82,
        PageMap = 0x83,
        AllocationMap = 0x84,
        FreePageMap = 0x85,
        DensityList = 0x86
    }

    public enum ContextType : byte
    {
        Table = 0x7c,
        Property = 0xbc
    }

    /// <summary>
    /// These values are compared with the low five bits of a raw node ID (NIDraw &amp; 0x1f), so
    /// every member lies in 0x00 to 0x1f. A raw value with no member here still casts without
    /// error.
    /// </summary>
    public enum NIDTypes : byte
    {
        HeapNode = 0x00,
        InternalNode = 0x01,
        NORMAL_FOLDER_PROPERTIES = 0x02,
        SearchFolder = 0x03,
        NORMAL_MESSAGE = 0x04,
        Attachment = 0x05,
        SearchUpdateQueue = 0x06,
        SearchCriteriaObject = 0x07,
        AssociatedMessageFAI = 0x08,
        ContentsTableIndex = 0x0a,
        InboxReceiveFolderTable = 0x0b,
        OutboxQueue = 0x0c,
        HIERARCHY_TABLE = 0x0d,
        CONTENTS_TABLE = 0x0e,
        AssociatedContentsTableFAI = 0x0f,
        SearchContentsTable = 0x10,
        ATTACHMENT_TABLE = 0x11,
        RECIPIENT_TABLE = 0x12,
        SearchTableIndex = 0x13,
        LTP = 0x1f
    }

    public enum EncryptionTypes : byte
    {
        None = 0x0,
        Permute = 0x1,
        Cyclic = 0x2
    }
}
