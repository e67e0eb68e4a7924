/*
 * Runs the FileEngine Extract plug-in end to end against a sample store on disk, then checks the
 * events it raised and the files it wrote. Every test calls Execute, which wires the three engine
 * events into a Run record, starts the engine and blocks until ExecutionComplete, then waits a
 * little longer for late progress events. The assertions read the collected Progress and
 * Exceptions lists, the CompleteEventArgs, and the output tree under a fresh temporary folder from
 * NewFolder. One test first builds a re-encoded copy of the sample by walking its block B-tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SelnoVex.Tools.AZ.PSTArchive.FileEngine;
using SelnoVex.Tools.AZ.PSTArchive.PSTData;
using Xunit;

namespace SelnoVex.Tools.AZ.PSTArchive.Tests
{
    /// <summary>
    /// The FileEngine plug-in run the way the window runs it.
    /// </summary>
    public class ExtractTests
    {
        /// <summary>
        /// The root is three folders above the test assembly's folder. SamplePST and the window
        /// tests' program folder are both found from here, so a change in the depth of the build
        /// output breaks every test that reads the sample.
        /// </summary>
        internal static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ExtractTests).Assembly.Location), "..", "..", ".."));
        internal static readonly string SamplePST = Path.Combine(RepositoryRoot, "testdata", "michelle_lokay_000_1_1_1_1.pst");

        /// <summary>
        /// Collects what one engine run raises. Progress and Exceptions are filled under a lock on
        /// the Run itself, because handlers can run on pool threads at the same time. Complete is
        /// written before Done is set, so code that has waited on Done sees it.
        /// </summary>
        private class Run
        {
            public List<ProgressEventArgs> Progress = new List<ProgressEventArgs>();
            public List<ProgressEventArgs> Exceptions = new List<ProgressEventArgs>();
            public CompleteEventArgs Complete;
            public ManualResetEvent Done = new ManualResetEvent(false);
        }

        /// <summary>
        /// Runs one extraction for a test and returns only after it has ended. strCancelOnStatus
        /// names a progress status at which the run is cancelled; with null it matches no status
        /// that has text. The assertion on the wait fails the calling test if ExecutionComplete
        /// does not come within five minutes, so the test does not hang.
        /// </summary>
        private static Run Execute(string strPSTFile, string strOutput, string strCancelOnStatus = null, bool blnWriteAttachmentBinary = true)
        {
            Run rRun = new Run();
            Extract eEngine = new Extract();
            eEngine.ExecutionProgress += (o, e) => {
                lock (rRun) rRun.Progress.Add(e);
                // Cancel is called from inside the progress handler, so the run stops at the first
                // status equal to the given text rather than at a fixed time.
                if (e.Status == strCancelOnStatus)
                    eEngine.Cancel();
            };
            eEngine.ExecutionException += (o, e) => { lock (rRun) rRun.Exceptions.Add(e); };
            eEngine.ExecutionComplete += (o, e) => { rRun.Complete = e; rRun.Done.Set(); };
            eEngine.Execute(strPSTFile, strOutput, "", true, blnWriteAttachmentBinary);
            Assert.True(rRun.Done.WaitOne(TimeSpan.FromMinutes(5)), "ExecutionComplete was not raised");
            // Progress is posted to the thread pool and may land after the completion.
            Thread.Sleep(500);
            return rRun;
        }

        internal static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a new, empty
            // folder. The tests never delete these folders.
            string strFolder = Path.Combine(Path.GetTempPath(), "pstarchive-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        [Fact]
        public void ExportsEveryMessageOfTheSampleWithItsAttachments()
        {
            string strOutput = NewFolder();
            Run rRun;
            // Another program that has the file open for reading does not stop the export.
            using (new FileStream(SamplePST, FileMode.Open, FileAccess.Read, FileShare.Read))
                rRun = Execute(SamplePST, strOutput);

            Assert.Null(rRun.Complete.Error);
            Assert.False(rRun.Complete.Cancelled);
            // The 71 items agree with the XML files counted below: 1 at the mailbox root plus 47,
            // 14, 7 and 2 in its subfolders. The task count of 5 equals the number of those
            // folders, while the status line below counts 10 folders.
            Assert.Equal(71, rRun.Complete.ItemCount);
            Assert.Equal(5, rRun.Complete.TaskCount);
            // Verbose entries on the exception event are tolerated; an entry of any other level
            // fails the test.
            Assert.DoesNotContain(rRun.Exceptions, e => e.EntryType != LogEntryType.Verbose);
            Assert.True(DynProps.Loaded);
            List<string> lstStatus = rRun.Progress.Select(e => e.Status).ToList();
            // A count of 0 is excluded, so loading the B-tree must actually have found entries,
            // not merely finished.
            Assert.Contains(lstStatus, s => s.StartsWith("Completed loading ") && s.EndsWith(" block entries") && !s.StartsWith("Completed loading 0 "));
            Assert.Contains(lstStatus, s => s.StartsWith("Completed loading ") && s.EndsWith(" node entries") && !s.StartsWith("Completed loading 0 "));
            Assert.Contains("Found 71 items in 10 folders", lstStatus);
            // Both percentages of every event, progress and exception alike, must stay within 0 to
            // 100 inclusive.
            Assert.All(rRun.Progress.Concat(rRun.Exceptions), e => Assert.InRange(e.CurrentItemProgress, 0, 100));
            Assert.All(rRun.Progress.Concat(rRun.Exceptions), e => Assert.InRange(e.CurrentTaskProgress, 0, 100));

            // The output tree mirrors the store's folders under the output root. The expected
            // names and counts are those of the sample.
            string strMailbox = Path.Combine(strOutput, "lokay-m", "MLOKAY (Non-Privileged)");
            // Single makes a second XML file at the mailbox root fail the test just as surely as a
            // missing one.
            Assert.Single(Directory.GetFiles(strMailbox, "*.xml"));
            Assert.Equal(47, Directory.GetFiles(Path.Combine(strMailbox, "Personal"), "*.xml").Length);
            Assert.Equal(14, Directory.GetFiles(Path.Combine(strMailbox, "TW-Commercial Group"), "*.xml").Length);
            Assert.Equal(7, Directory.GetFiles(Path.Combine(strMailbox, "Systems"), "*.xml").Length);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(strMailbox, "Sent Items"), "*.xml").Length);

            string strMessage = Path.Combine(strMailbox, "Systems", "email20010130124400pma.xml");
            System.Xml.XmlDocument xdMessage = new System.Xml.XmlDocument();
            xdMessage.Load(strMessage);
            // These XPath checks fix the XML layout: a Message root holding Recipients/Recipient
            // and Attachments/Attachment elements, with property values as child elements named
            // like PidTagDisplayName.
            Assert.NotNull(xdMessage.SelectSingleNode("/Message/Recipients/Recipient/PidTagDisplayName"));
            Assert.Equal("Navigating eRequest.doc", xdMessage.SelectSingleNode("/Message/Attachments/Attachment/PidTagAttachLongFilename").InnerText);
            // Every Sent Items file is read, and the first one containing the shorter word is
            // checked for the full text. The test therefore does not depend on which of the two
            // files holds it.
            Assert.Contains("Cirque du Soleil - Dralion", Directory.GetFiles(Path.Combine(strMailbox, "Sent Items")).Select(File.ReadAllText).First(t => t.Contains("Dralion")));

            // The same bytes as readpst writes: an OLE document of 93696 bytes
            byte[] baAttachment = File.ReadAllBytes(Path.Combine(strMailbox, "Systems", "email20010130124400pma-att1-Navigating eRequest.doc"));
            Assert.Equal(93696, baAttachment.Length);
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, baAttachment.Take(4));
            // Attachment files sit beside their message's XML. Each is named from the message file
            // name, then -att with a number, then the attachment's long file name; the next check
            // shows the same naming at the mailbox root.
            Assert.True(File.Exists(Path.Combine(strMailbox, "Systems", "email20010906102334pma-att1-envision_printing.doc")));
            Assert.True(File.Exists(Path.Combine(strMailbox, "email20010823104951pma-att1-image001.gif")));
        }

        [Fact]
        public void ReportsWhyAFileThatIsNotAPSTFails()
        {
            string strOutput = NewFolder();
            string strText = Path.Combine(strOutput, "notes.txt");
            // At 50 bytes per line times 40 lines, the file holds 2000 bytes, more than either the
            // 512-byte or the 564-byte header.
            File.WriteAllText(strText, string.Concat(Enumerable.Repeat("This is a text file, not a personal folders file.\n", 40)));
            // The output folder is the one that holds the text file. Afterwards it still contains
            // that file, but it must have gained no subfolders.
            Run rRun = Execute(strText, strOutput);

            Assert.NotNull(rRun.Complete.Error);
            // The warning reports the four magic bytes that were read, as hyphenated hex, next to
            // the four bytes expected.
            Assert.Contains(rRun.Exceptions, e => e.EntryType == LogEntryType.Warning && e.Status.Contains("dwMagic = 54-68-69-73 instead of 21-42-44-4E"));
            // The error entry ends with the message of the same exception that ExecutionComplete
            // carries, so the log and the completion report a single failure.
            Assert.Contains(rRun.Exceptions, e => e.EntryType == LogEntryType.Error && e.Status.StartsWith("Error:  Execution failure ") && e.Status.EndsWith(" as a result of " + rRun.Complete.Error.Message));
            Assert.Empty(Directory.GetDirectories(strOutput));
        }

        [Fact]
        public void ExportsAStoreWithCyclicEncodingAsItsPermutedOriginal()
        {
            // A copy of the sample whose data blocks are encoded with the cyclic method (MS-PST 5.2),
            // keyed by the lower 32 bits of each block's BID, instead of the permutation.
            string strCyclic = Path.Combine(NewFolder(), "cyclic.pst");
            // The copy is edited in place; the sample itself is left as it is.
            File.Copy(SamplePST, strCyclic);
            using (FileStream fsCyclic = new FileStream(strCyclic, FileMode.Open))
            {
                BinaryReader brCyclic = new BinaryReader(fsCyclic);
                PSTHeader phHeader = new PSTHeader(brCyclic);
                // Walks the block B-tree depth-first from its root. Pages found among the
                // sub-entries are pushed onto the stack, and leaf entries not marked Internal are
                // kept as the data blocks to re-encode.
                Stack<PSTBTreePage> stkPages = new Stack<PSTBTreePage>();
                stkPages.Push(new PSTBTreePage(brCyclic, 0, phHeader.BIDrawBlockBT, phHeader.lngBlockBTAddress, PageTypes.BlockBTree, 0xFF, true, "BlockRoot", phHeader.lngBlockBTAddress));
                List<TreeBlockEntry> ltbeDataBlocks = new List<TreeBlockEntry>();
                while (stkPages.Count > 0)
                    foreach (TreeEntry teEntry in stkPages.Pop().SubEntries)
                        if (teEntry is PSTBTreePage)
                            stkPages.Push((PSTBTreePage)teEntry);
                        else if (teEntry is TreeBlockEntry && !((TreeBlockEntry)teEntry).Internal)
                            ltbeDataBlocks.Add((TreeBlockEntry)teEntry);
                // Entries that share a file address are re-encoded only once. A second pass would
                // run over bytes that were already rewritten and corrupt them.
                foreach (TreeBlockEntry tbeBlock in ltbeDataBlocks.GroupBy(b => b.BlockAddress).Select(g => g.First()))
                {
                    fsCyclic.Seek(tbeBlock.BlockAddress, SeekOrigin.Begin);
                    // Method 1 is the permutation the sample uses (its header reads bCryptMethod
                    // 1), so this call yields the plain block bytes.
                    byte[] baPlain = Crypto.Decrypt(brCyclic.ReadBytes(tbeBlock.BlockLength), tbeBlock.BlockLength, 0, 1);
                    fsCyclic.Seek(tbeBlock.BlockAddress, SeekOrigin.Begin);
                    // The cyclic encoding is applied through the same Decrypt call, because that
                    // method is its own inverse for one key. unchecked keeps only the lower 32
                    // bits of the BID, even in a checked build context.
                    fsCyclic.Write(Crypto.Decrypt(baPlain, baPlain.Length, unchecked((int)tbeBlock.BIDraw), 2), 0, baPlain.Length);
                }
                // The sample's header has the Unicode layout. Setting the method to 2 makes the
                // reader decode every data block with the cyclic method.
                fsCyclic.Seek(513, SeekOrigin.Begin);                                    // bCryptMethod
                fsCyclic.WriteByte(2);
            }

            string strOutput = NewFolder();
            Run rRun = Execute(strCyclic, strOutput);

            // The run must give the same count and the same attachment bytes as the permuted
            // sample, which shows that the decoder picks its method from the header.
            Assert.Equal(71, rRun.Complete.ItemCount);
            byte[] baAttachment = File.ReadAllBytes(Path.Combine(strOutput, "lokay-m", "MLOKAY (Non-Privileged)", "Systems", "email20010130124400pma-att1-Navigating eRequest.doc"));
            Assert.Equal(93696, baAttachment.Length);
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, baAttachment.Take(4));
        }

        [Fact]
        public void LeavesTheAttachmentDataOutWhenAskedTo()
        {
            string strOutput = NewFolder();
            Run rRun = Execute(SamplePST, strOutput, blnWriteAttachmentBinary: false);

            Assert.Equal(71, rRun.Complete.ItemCount);
            string strSystems = Path.Combine(strOutput, "lokay-m", "MLOKAY (Non-Privileged)", "Systems");
            // The attachment's name still appears in the message XML; only the separate attachment
            // files are left out. The search for -att names across all folders confirms this.
            Assert.Contains("Navigating eRequest.doc", File.ReadAllText(Path.Combine(strSystems, "email20010130124400pma.xml")));
            Assert.Empty(Directory.GetFiles(strOutput, "*-att*", SearchOption.AllDirectories));
        }

        [Fact]
        public void CancelEndsTheRunAsCancelled()
        {
            string strOutput = NewFolder();
            // The run is cancelled at the status that reports the item and folder count.
            Run rRun = Execute(SamplePST, strOutput, "Found 71 items in 10 folders");

            Assert.True(rRun.Complete.Cancelled);
            // At most 70 of the 71 messages may have been written. Zero is allowed, so the test
            // does not depend on how far the export got before Cancel took effect.
            Assert.InRange(Directory.GetFiles(strOutput, "*.xml", SearchOption.AllDirectories).Length, 0, 70);
            // After a cancelled run, ItemCount throws rather than returning a partial count.
            Assert.Throws<InvalidOperationException>(() => rRun.Complete.ItemCount);
        }
    }
}
