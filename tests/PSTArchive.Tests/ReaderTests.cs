/*
 * Checks the PST reading classes on their own, without the engine. The tests cover header and
 * density-list parsing along with the bytes each consumes, B-tree page validation against the
 * entry that points to the page, the three block decodings, typed property values and their XML
 * text, and a table context read from a heap built byte by byte. The ANSI header and the table
 * heap are assembled in memory; the other tests read the sample store that ExtractTests locates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SelnoVex.Tools.AZ.PSTArchive.PSTData;
using Xunit;

namespace SelnoVex.Tools.AZ.PSTArchive.Tests
{
    /// <summary>
    /// The rules of the PST reader that the export rests on.
    /// </summary>
    public class ReaderTests
    {
        [Fact]
        public void HeaderAndDensityListConsumeTheirFormatSizes()
        {
            // This is an ANSI header: wVer 14 is an ANSI version number, and every field not set
            // stays zero.
            byte[] baAnsi = new byte[512];
            Encoding.ASCII.GetBytes("!BDN").CopyTo(baAnsi, 0);
            BitConverter.GetBytes((ushort)14).CopyTo(baAnsi, 10);                    // wVer
            BitConverter.GetBytes(0x1234u).CopyTo(baAnsi, 24);                       // bidNextB
            // An ANSI BREF is a 4-byte BID followed by a 4-byte file offset. That puts the node
            // tree's BID at 184 and its address at 188, with the block tree's pair at 192 and 196.
            BitConverter.GetBytes(0x21u).CopyTo(baAnsi, 184);                        // BREFNBT
            BitConverter.GetBytes(0x4600u).CopyTo(baAnsi, 188);
            BitConverter.GetBytes(0x25u).CopyTo(baAnsi, 192);                        // BREFBBT
            BitConverter.GetBytes(0x4800u).CopyTo(baAnsi, 196);
            baAnsi[460] = 0x80;                                                       // bSentinel
            baAnsi[461] = 0x02;                                                       // bCryptMethod
            BitConverter.GetBytes(0xABCDu).CopyTo(baAnsi, 472);                      // dwReserved
            BinaryReader brAnsi = new BinaryReader(new MemoryStream(baAnsi));
            PSTHeader phAnsi = new PSTHeader(brAnsi);
            // The reader must stop exactly at the end of the 512-byte ANSI header.
            Assert.Equal(512, brAnsi.BaseStream.Position);
            Assert.False(phAnsi.Unicode);
            // The 4-byte ANSI fields come back widened to the ulong BIDs and long addresses used
            // by the Unicode layout.
            Assert.Equal(new object[] { 0x1234ul, 0x21ul, 0x4600L, 0x25ul, 0x4800L, (byte)0x80, (byte)2, 0xABCDu },
                new object[] { phAnsi.BIDrawNext, phAnsi.BIDrawNodeBT, phAnsi.lngNodeBTAddress, phAnsi.BIDrawBlockBT, phAnsi.lngBlockBTAddress, phAnsi.bSentinel, phAnsi.bCryptMethod, phAnsi.dwCRCFull });

            using (BinaryReader brUnicode = new BinaryReader(File.OpenRead(ExtractTests.SamplePST)))
            {
                PSTHeader phUnicode = new PSTHeader(brUnicode);
                // The Unicode header is 564 bytes, and the reader must consume exactly that many.
                Assert.Equal(564, brUnicode.BaseStream.Position);
                Assert.True(phUnicode.Unicode);
                // The sample is a Unicode store using permutation encoding (bCryptMethod 1). These
                // root and next-BID values are those of that file.
                Assert.Equal(new object[] { 0x5A1Aul, 0xD45A00L, 0x5A34ul, 0xD47400L, (byte)1, (byte)2, 0x2BF4ul },
                    new object[] { phUnicode.BIDrawNodeBT, phUnicode.lngNodeBTAddress, phUnicode.BIDrawBlockBT, phUnicode.lngBlockBTAddress, phUnicode.bCryptMethod, phUnicode.fAllocationMapValid, phUnicode.BIDrawNext });

                // A Unicode store keeps its density list at 0x4200. The list fills one 512-byte
                // page (0x4400 - 0x4200 = 0x200), and the reader consumes that page whole.
                brUnicode.BaseStream.Seek(0x4200, SeekOrigin.Begin);
                PSTDensityList pdlList = new PSTDensityList(brUnicode, true);
                Assert.Equal(0x4400, brUnicode.BaseStream.Position);
                Assert.Equal(0xF80, pdlList.Entries.Single().dwFreeSlots);
            }
        }

        [Fact]
        public void BTreePageThatDoesNotMatchItsEntryIsKeptAsInvalid()
        {
            using (BinaryReader brReader = new BinaryReader(File.OpenRead(ExtractTests.SamplePST)))
            {
                PSTHeader phHeader = new PSTHeader(brReader);
                // The header's node B-tree root is read three ways: with a BID 4 too high, with
                // the block tree type, and exactly as described.
                PSTBTreePage pbtpWrongBID = new PSTBTreePage(brReader, 0, phHeader.BIDrawNodeBT + 4, phHeader.lngNodeBTAddress, PageTypes.NodeBTree, 0xFF, true, "NodeRoot", phHeader.lngNodeBTAddress);
                PSTBTreePage pbtpWrongTree = new PSTBTreePage(brReader, 0, phHeader.BIDrawNodeBT, phHeader.lngNodeBTAddress, PageTypes.BlockBTree, 0xFF, true, "BlockRoot", phHeader.lngNodeBTAddress);
                PSTBTreePage pbtpRoot = new PSTBTreePage(brReader, 0, phHeader.BIDrawNodeBT, phHeader.lngNodeBTAddress, PageTypes.NodeBTree, 0xFF, true, "NodeRoot", phHeader.lngNodeBTAddress);

                // A mismatched page does not throw. It is kept with a single sub-entry that is
                // marked invalid and carries an error naming the BID.
                Assert.False(pbtpWrongBID.SubEntries.Single().Valid);
                Assert.Contains("BID", pbtpWrongBID.SubEntries.Single().ErrorString);
                Assert.False(pbtpWrongTree.SubEntries.Single().Valid);
                // The correctly described root gives only valid sub-entries, and at least one, so
                // the invalid results above come from the altered arguments.
                Assert.All(pbtpRoot.SubEntries, e => Assert.True(e.Valid));
                Assert.NotEmpty(pbtpRoot.SubEntries);
            }
        }

        [Fact]
        public void CryptoDecodesEachMethod()
        {
            // Decrypt takes the bytes, their length, a key and a method number: 0 for none, 1 for
            // permutation, 2 for cyclic.
            byte[] baPlain = Encoding.ASCII.GetBytes("Permuted block");
            // mpbbR of MS-PST 5.1 encodes 0, 1, 2 as 65, 54, 19
            Assert.Equal(new byte[] { 0, 1, 2 }, Crypto.Decrypt(new byte[] { 65, 54, 19 }, 3, 0, 1));
            // Method 0 returns the bytes unchanged.
            Assert.Equal(baPlain, Crypto.Decrypt(baPlain, baPlain.Length, 0, 0));
            // The cyclic method is its own inverse for one key, and differs by key
            byte[] baCyclic = Crypto.Decrypt(baPlain, baPlain.Length, 0x1234567, 2);
            Assert.NotEqual(baPlain, baCyclic);
            // Keys that differ by one must give different output.
            Assert.NotEqual(baCyclic, Crypto.Decrypt(baPlain, baPlain.Length, 0x1234568, 2));
            Assert.Equal(baPlain, Crypto.Decrypt(baCyclic, baCyclic.Length, 0x1234567, 2));
        }

        [Fact]
        public void PropertyValueDecodesByTypeAndEscapesWhatXmlForbids()
        {
            // 0x0037001F splits into property ID 0x0037 and type 0x001F, a UTF-16 string. The
            // trailing NUL is not part of the value.
            PropertyValue pvSubject = new PropertyValue(0x0037001F, Encoding.Unicode.GetBytes("\u0001\u0001Tom & <Jerry>\0"));
            Assert.Equal("PidTagSubject", pvSubject.Name);
            // The two U+0001 characters, which XML 1.0 forbids, set InvalidChars. XMLValue then
            // writes them as _x0001_ and also turns &, < and > into entities.
            Assert.True(pvSubject.InvalidChars);
            Assert.Equal("_x0001__x0001_Tom &amp; &lt;Jerry&gt;", pvSubject.XMLValue);

            PropertyValue pvPlain = new PropertyValue(0x0037001F, Encoding.Unicode.GetBytes("Tom & <Jerry>"));
            Assert.False(pvPlain.InvalidChars);
            // Without forbidden characters, the value is returned as it is, with &, < and > left
            // unescaped.
            Assert.Equal("Tom & <Jerry>", pvPlain.XMLValue);

            // Type 0x0040 is a FILETIME. It becomes a UTC DateTime, and its XML text is ISO 8601
            // with a Z suffix.
            PropertyValue pvTime = new PropertyValue(0x0E060040, BitConverter.GetBytes(new DateTime(2001, 10, 15, 8, 30, 0, DateTimeKind.Utc).ToFileTimeUtc()));
            Assert.Equal(new DateTime(2001, 10, 15, 8, 30, 0, DateTimeKind.Utc), pvTime.Value);
            Assert.Equal("2001-10-15T08:30:00Z", pvTime.XMLValue);
            // Type 0x000B is a boolean read from one byte.
            Assert.Equal(true, new PropertyValue(0x360A000B, new byte[] { 1 }).Value);
            // An ID without a known name is shown as Tag followed by the full tag in eight hex
            // digits. Type 0x0003 is a signed 32-bit integer, so -5 round-trips.
            Assert.Equal("Tag12340003", new PropertyValue(0x12340003, BitConverter.GetBytes(-5)).Name);
            Assert.Equal(-5, new PropertyValue(0x12340003, BitConverter.GetBytes(-5)).Value);

            // PtypMultipleString: ulCount, an offset per item, then the items
            byte[] baMulti = new byte[] { 2, 0, 0, 0, 12, 0, 0, 0, 14, 0, 0, 0, (byte)'a', 0, (byte)'b', 0, (byte)'c', 0 };
            // Type 0x101F is a multi-valued UTF-16 string. The count 2 is followed by offsets 12
            // and 14, so the first item is bytes 12 to 13, "a", and the last runs from 14 to the
            // end, "bc".
            Assert.Equal(new object[] { "a", "bc" }, new PropertyValue(0x3A54101F, baMulti).Value);
        }

        [Fact]
        public void TableContextReadsExistingCellsOfEachRowAcrossRowMatrixBlocks()
        {
            // One heap block: TCINFO (HID 0x20), the RowIndex BTHHEADER (0x40) and its records (0x60).
            List<byte> lbHeap = new List<byte>(new byte[] { 0, 0, 0xEC, 0x7C, 0x20, 0, 0, 0, 0, 0, 0, 0 });
            // lintItems records where each heap item begins; the first starts at 12, right after
            // the 12-byte heap header. A HID's item index sits above its low 5 bits, so 0x20, 0x40
            // and 0x60 are items 1, 2 and 3.
            List<int> lintItems = new List<int> { lbHeap.Count };
            // rgib sets the row layout: 4-byte columns end at 8, the 2-byte and 1-byte groups add
            // nothing, and the cell-existence bitmap takes byte 8. The row ID sits at offset 0.
            lbHeap.AddRange(new byte[] { 0x7C, 2, 8, 0, 8, 0, 8, 0, 9, 0 });           // bType, cCols, rgib (row of 9 bytes)
            lbHeap.AddRange(BitConverter.GetBytes(0x40u));                                 // hidRowIndex
            // 0x3F has non-zero low 5 bits, so it is a NID naming a subnode rather than a HID. The
            // matching subnode data is passed to ProcessHeap.
            lbHeap.AddRange(BitConverter.GetBytes(0x3Fu));                                 // hnidRows: a subnode
            lbHeap.AddRange(BitConverter.GetBytes(0u));
            // Each column descriptor holds a tag, a 2-byte offset, a size and a bit in the bitmap.
            // 0x67F20003 sits at offset 0, where the row ID is, with bit 0; 0x36020003 sits at
            // offset 4 with bit 1.
            lbHeap.AddRange(BitConverter.GetBytes(0x67F20003u)); lbHeap.AddRange(new byte[] { 0, 0, 4, 0 });
            lbHeap.AddRange(BitConverter.GetBytes(0x36020003u)); lbHeap.AddRange(new byte[] { 4, 0, 4, 1 });
            lintItems.Add(lbHeap.Count);
            // The BTH header gives 4-byte keys, 4-byte data, no index levels, and records at HID
            // 0x60.
            lbHeap.AddRange(new byte[] { 0xB5, 4, 4, 0, 0x60, 0, 0, 0 });
            lintItems.Add(lbHeap.Count);
            // The records map row ID 100 + r to row index r, so IDs 100, 101 and 1008 point to
            // rows 0, 1 and 908.
            foreach (uint u32Row in new uint[] { 0, 1, 908 })
            {
                lbHeap.AddRange(BitConverter.GetBytes(100 + u32Row));
                lbHeap.AddRange(BitConverter.GetBytes(u32Row));
            }
            lintItems.Add(lbHeap.Count);
            // ibHnpm is the offset of the page map, which starts right after the last item.
            lbHeap[0] = (byte)lbHeap.Count;                                                // ibHnpm
            lbHeap[1] = (byte)(lbHeap.Count >> 8);
            lbHeap.AddRange(new byte[] { 3, 0, 0, 0 });                                    // cAlloc, cFree
            // cAlloc 3 needs four offsets, the start of each item plus the end of the last: 12,
            // the end of TCINFO, the end of the BTH header and the end of the records.
            lintItems.ForEach(i => lbHeap.AddRange(BitConverter.GetBytes((ushort)i)));

            // 908 rows of 9 bytes fill the first 8176-byte block; row 908 starts the second block.
            byte[] baRows = new byte[8176 + 9];
            // Writes one row: the ID at its offset, the second column's 4-byte value at +4, and
            // the bitmap byte at +8, where 0x80 is bit 0 and 0x40 is bit 1.
            Action<int, uint, int, byte> actRow = (intOffset, u32RowID, intCount, bCEB) =>
            {
                BitConverter.GetBytes(u32RowID).CopyTo(baRows, intOffset);
                BitConverter.GetBytes(intCount).CopyTo(baRows, intOffset + 4);
                baRows[intOffset + 8] = bCEB;
            };
            // Row 0 has both bits set, so both columns exist. Row 1 has only bit 0, so its second
            // column is absent even though 9 is stored there.
            actRow(0, 100, 7, 0xC0);
            actRow(9, 101, 9, 0x80);
            // 908 × 9 = 8172, which leaves 4 unused bytes in the first block. Row 908 therefore
            // starts at 8176, not 8172, and the reader must step into the next block to find it.
            actRow(8176, 1008, 11, 0xC0);

            PSTHeap phTable = new PSTHeap(new List<byte[]> { lbHeap.ToArray() });
            // The heap is given as a list holding its one block, with the subnode data keyed by
            // NID.
            phTable.ProcessHeap(0x1E4, 0x0E, new SortedList<uint, byte[]> { { 0x3F, baRows } }, true);

            Assert.Equal(ContextType.Table, phTable.Context);
            // The table keys are the row indices taken from the BTH records, not the row IDs.
            Assert.Equal(new uint[] { 0, 1, 908 }, phTable.Table.Keys);
            Assert.Equal(7, phTable.Table[0][0x36020003].Value);
            Assert.False(phTable.Table[1].ContainsKey(0x36020003));
            // Row 908's first column reads its row ID, 1008, back from the second block.
            Assert.Equal(1008, phTable.Table[908][0x67F20003].Value);
            Assert.Equal(11, phTable.Table[908][0x36020003].Value);
        }
    }
}
