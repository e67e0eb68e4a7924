/*
 * Exports the contents of a PST file into a directory tree of per-message XML files, optionally
 * with attachment binaries written beside them, as a hostable plug-in component. Execute resets
 * the counters, registers an AsyncOperation keyed by a new Guid in mhdStateDictionary and starts
 * EnumerateFolders asynchronously through a delegate. The worker reads the header, loads the block
 * and node B-trees into sorted lists, builds folder statistics from folder, hierarchy-table and
 * contents-table nodes, and then writes each message. Progress, warnings and errors are marshalled
 * back through AsyncOperation.Post to the three events, and ExecuteCallback raises
 * ExecutionComplete once the worker returns. Cancelling removes the Guid from the dictionary, and
 * the worker checks for that between folders and messages.
 */
namespace SelnoVex.Tools.AZ.PSTArchive.FileEngine {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Timers;
	using System.Threading;
	using System.Xml;
	using SelnoVex.Tools.AZ.PSTArchive.PSTData;

	/// <summary>
	/// The counters, paths and flags below are shared by a whole run, so a second Execute on the
	/// same instance resets them while the first worker is still reading them.
	/// </summary>
	public class Extract : Component, iPlug {

		#region Private members

		//The foundation class for the component model.  Contains and manages a collections of components.
		private System.ComponentModel.IContainer components;
		//Indicates whether binary properties should be written to files
		private bool mblnWriteAttachmentBinary;
		//Indicates whether binary properties should be written to files
		private bool mblnWriteMessageBinary;
		//Current progress of items being processed out of total items
		private int mintItemsProcessed;
		//Total number of items to process
		private int mintItemsCount;
		//Current progress of items being processed in the current task
		private int mintTaskItemsProcessed;
		//Total number of items to process in the current task
		private int mintTaskItemsCount;
		//Current count of Messages exported from PST to PXP
		private Int32 mintMessagesExported;
		//Current count of Folders exported from PST to PXP
		private Int32 mintFoldersExported;
		//The current operation the plug-in is executing
		private string mstrCurrentOperation;
		//The default directory to save to PXP files
		private string mstrExportFolder;
		//The filename of the PSTFile
		private string mstrPSTFilename;
		/// <summary>
		/// Callbacks handed to AsyncOperation.Post and PostOperationCompleted. Each one unpacks its
		/// state object and raises the matching event on the context captured when the operation
		/// was created. InitializeDelegates sets them, and both constructors call it.
		/// </summary>
		private SendOrPostCallback onProgress;
		private SendOrPostCallback onComplete;
		private SendOrPostCallback onException;
		/// <summary>
		/// Times one Execute run. It is reset and started in Execute and stopped when the run
		/// completes or fails to start, and its Elapsed value goes into CompleteEventArgs.
		/// </summary>
		private Stopwatch mswTime = new Stopwatch();
		private System.Timers.Timer mtTimer = new System.Timers.Timer(60000);
		/// <summary>
		/// Maps each task Guid to its AsyncOperation. A present key means the task is live.
		/// CancelAsync removes the key, and TaskCanceled treats a missing key as cancelled because
		/// the non-generic dictionary indexer returns null for absent keys. Code that writes to it
		/// locks SyncRoot.
		/// </summary>
		private HybridDictionary mhdStateDictionary = new HybridDictionary();
		//The exception that aborted the current export, if any
		private Exception mexError;

		#endregion
		#region Terminal methods

		/// <summary>
		/// Clean up all resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Follows the standard Dispose(bool) pattern: contained components are released only
			// on explicit disposal, not from a finalizer.
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion
		#region iPlug implementation
		/// <summary>
		/// Plug-in short name
		/// </summary>
		public string Name {
			get {
				// Reads from the assembly that contains this class, so this property and the
				// metadata properties below describe this plug-in's DLL rather than the host
				// executable.
				return Assembly.GetExecutingAssembly().GetName().Name;
			}
		}

		/// <summary>
		/// Plug-in description
		/// </summary>
		public string Description {
			get {
				// Combines the Comments field of the DLL's version resource with the Version
				// string below.
				return $"{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).Comments} - {Version}";
			}
		}

		/// <summary>
		/// Must this plug-in be used with a profile
		/// </summary>
		public bool ProfileRequired {
			get {
				// Execute takes a PST path and an export folder and never reads its strProfile
				// argument.
				return false;
			}
		}

		/// <summary>
		/// Default profile to be used when executing a DTS package using this plug-in
		/// </summary>
		public string DefaultProfile {
			get {
				return "";
			}
		}

		/// <summary>
		/// Plug-in version
		/// </summary>
		public string Version {
			get {
				// Produces "v. " followed by the file version and the product version, separated
				// by a space. Both are read from the version resource on every call.
				return $"v. {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion} {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion}";
			}
		}

		/// <summary>
		/// Plug-in author
		/// </summary>
		public string Author {
			get {
				// Taken from the CompanyName field of the same version resource.
				return $"{FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).CompanyName}";
			}
		}

		/// <summary>
		/// Use this event to provide execution progress update to the calling application
		/// </summary>
		public event ExecutionProgressEventHandler ExecutionProgress;
		/// <summary>
		/// Use this event to inform the calling application when a plug-in is executed
		/// </summary>
		public event ExecutionCompleteEventHandler ExecutionComplete;
		/// <summary>
		/// Use this event to inform the calling application when a plug-in execution is aborted by exception
		/// </summary>
		public event ExecutionExceptionEventHandler ExecutionException;

		#endregion

		public Extract() {
			// The designer container comes first, then the Post callbacks, which must exist before
			// Execute posts anything.
			InitializeComponent();
			InitializeDelegates();
		}

		public Extract(System.ComponentModel.IContainer icContainer) {
			// Adding this component to the caller's container means the container disposes it
			// along with its other components.
			icContainer.Add(this);
			InitializeComponent();
			InitializeDelegates();
		}

		/// <summary>
		/// Virtual, so a subclass can install other callbacks. All three must still be assigned,
		/// because the worker and ExecuteCallback pass them straight to Post and
		/// PostOperationCompleted.
		/// </summary>
		protected virtual void InitializeDelegates() {
			this.onProgress = new SendOrPostCallback(this.PostProgress);
			this.onComplete = new SendOrPostCallback(this.PostComplete);
			this.onException = new SendOrPostCallback(this.PostException);
		}
		private void PostProgress(object oState) {
			// Runs on the context captured by AsyncOperationManager. The state is cast with "as",
			// so a state of any other type reaches the handlers as null.
			ProgressEventArgs peaArgs = oState as ProgressEventArgs;
			OnExecutionProgress(peaArgs);
		}

		protected virtual void OnExecutionProgress(ProgressEventArgs peaArgs) {
			// Copying the delegate to a local before the null test means a handler that
			// unsubscribes on another thread between the test and the call cannot cause a
			// NullReferenceException.
			ExecutionProgressEventHandler oExecutionProgress = this.ExecutionProgress;
			if(oExecutionProgress != null) {
				oExecutionProgress(this, peaArgs);
			}
		}

		private void PostComplete(object oState) {
			// Reached through PostOperationCompleted in ExecuteCallback, which also ends the
			// AsyncOperation.
			CompleteEventArgs ceaArgs = oState as CompleteEventArgs;
			OnExecutionComplete(ceaArgs);
		}

		protected virtual void OnExecutionComplete(CompleteEventArgs ceaArgs) {
			ExecutionCompleteEventHandler oExecutionComplete = this.ExecutionComplete;
			if(oExecutionComplete != null) {
				oExecutionComplete(this, ceaArgs);
			}
		}

		private void PostException(object oState) {
			// Warning and error notifications reuse ProgressEventArgs, so they carry the same
			// percentages and exported counts as progress reports.
			ProgressEventArgs peaArgs = oState as ProgressEventArgs;
			OnExecutionException(peaArgs);
		}

		protected virtual void OnExecutionException(ProgressEventArgs peaArgs) {
			ExecutionExceptionEventHandler oExecutionException = this.ExecutionException;
			if(oExecutionException != null) {
				oExecutionException(this, peaArgs);
			}
		}

		/// <summary>
		/// Starts an export and returns as soon as the worker has been started; all results arrive
		/// through the events. The flags are copied into fields because the worker reads them from
		/// the instance, not from parameters.
		/// </summary>
		public void Execute(string strPSTFilename, string strExportFolder, string strProfile, bool blnWriteMessageBinary, bool blnWriteAttachmentBinary) {
			// Reset the stopwatch, then start it.
			mswTime.Reset();
			mswTime.Start();
			//Initialize Progress values
			mintTaskItemsProcessed = 0;
			// Both divisors start nonzero so every percentage expression, which divides by these
			// counts, is defined before the real totals are known. The counting step in
			// EnumerateFolders replaces mintItemsCount.
			mintTaskItemsCount = 1;
			mintItemsProcessed = 0;
			mintItemsCount = 10000;
			mintMessagesExported = 0;
			mintFoldersExported = 0;
			// Cleared so an exception from an earlier run is not reported in this run's completion
			// arguments.
			mexError = null;
			mstrCurrentOperation = $"initializing export of {strPSTFilename}";
			// Raised directly on the caller's thread rather than posted, because no AsyncOperation
			// exists yet. Both percentages are 0 here: 0*100/1 and 0*100/10000.
			OnExecutionProgress(new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Information, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), null));
			mstrExportFolder = strExportFolder;
			mstrPSTFilename = strPSTFilename;
			mblnWriteAttachmentBinary = blnWriteAttachmentBinary;
			mblnWriteMessageBinary = blnWriteMessageBinary;
			//Execute
			try {
				// The task is registered before the worker starts, so the worker's first
				// TaskCanceled check already sees it as live.
				Guid gTaskId = InitializeAsync();
				WorkerEventHandler oWorkerHandler = new WorkerEventHandler(EnumerateFolders);
				// The AsyncOperation is passed both as the worker argument and as the async state.
				// ExecuteCallback casts that state back to recover the task Guid.
				oWorkerHandler.BeginInvoke(mstrPSTFilename, (AsyncOperation)mhdStateDictionary[gTaskId], new AsyncCallback(ExecuteCallback), mhdStateDictionary[gTaskId]);
			} catch(Exception _Exception) {
				OnExecutionException(new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Error, $@"Error:  Execution failure {this.mstrCurrentOperation} as a result of {_Exception.Message}", (mintItemsProcessed * 100 / mintItemsCount), null));
				// If a task was registered before the failure, Cancel removes every registered
				// task. Otherwise nothing was started, so the stopwatch is stopped and completion
				// is raised here with an Error entry.
				if(mhdStateDictionary.Count > 0)
					Cancel();
				else {
					mswTime.Stop();
					OnExecutionComplete(new CompleteEventArgs(mintMessagesExported, mintFoldersExported, LogEntryType.Error, $"Execution aborted by exception while {mstrCurrentOperation}", mswTime.Elapsed, null, false, null));
				}
			}
		}
		public void Cancel() {
			ArrayList alTasks;
			lock(mhdStateDictionary.SyncRoot) {
				// The keys are copied under the lock first because CancelAsync removes entries,
				// and removing from a collection while enumerating it would throw.
				alTasks = new ArrayList(mhdStateDictionary.Keys);
			}
			foreach(object gTask in alTasks)
				CancelAsync(gTask);
		}
		public void CancelAsync(Object gTask) {
			// Cancellation is cooperative. Removing the key only makes TaskCanceled return true,
			// and the worker stops at its next check: at its start, in CheckHeader, and before
			// each folder and each message of the export phase.
			if(mhdStateDictionary[gTask] != null) {
				lock(mhdStateDictionary.SyncRoot) {
					mhdStateDictionary.Remove(gTask);
				}
			}
		}

		/// <summary>
		/// Runs once the async operation has completed
		/// </summary>
		/// <param name="iarResult"></param>
		private void ExecuteCallback(IAsyncResult iarResult) {
			// Retrieve the operation; cancelling removed it from the collection but not from here.
			AsyncOperation oOperation = (AsyncOperation)iarResult.AsyncState;
			// UserSuppliedState is the Guid that InitializeAsync passed to
			// AsyncOperationManager.CreateOperation.
			Guid gTaskId = (Guid)oOperation.UserSuppliedState;
			// This must be read before the removal below. After the removal the lookup would
			// report cancelled even for a run that finished normally.
			bool blnCancelled = TaskCanceled(gTaskId);

			// Remove the task from the collection.
			lock(mhdStateDictionary.SyncRoot) {
				// Removing the finished task keeps a later Cancel from touching an operation that
				// has already completed.
				mhdStateDictionary.Remove(gTaskId);
			}
			// Stop the timer; this Execution is Finished.
			mswTime.Stop();
			// Raise an event to complete the program
			oOperation.PostOperationCompleted(this.onComplete, new CompleteEventArgs(mintMessagesExported, mintFoldersExported, LogEntryType.Information, $"Completed (Maybe put errors and warnings here?)", mswTime.Elapsed, mexError, blnCancelled, null));
		}

		/// <summary>
		/// The worker body, which runs off the caller's thread. Its stages run in order: open the
		/// file, parse and check the header, skip to the density list, walk the page maps, load
		/// both B-trees, classify node IDs, build folder statistics, then export every message of
		/// each folder with content. An exception in any stage ends the run, is stored in mexError
		/// and is posted as an Error, and the finally block closes the file either way.
		/// </summary>
		private void EnumerateFolders(string strPSTFilename, AsyncOperation aoOperation) {
			bool blnUnicode = false;
			mstrCurrentOperation = $"loading property configuration file {Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}\\property.xml";
			string strExportPath = "";
			FileStream fs = null;
			BinaryReader br = null;
			SortedList<uint, DynProperty> sldpDynamicTags = new SortedList<uint, DynProperty>();

			// If the task was cancelled before the worker started, nothing is done here, and
			// ExecuteCallback still raises completion.
			if(!TaskCanceled(aoOperation.UserSuppliedState)) {
				try {
					// Every ProgressEventArgs in this method carries, in order: task percentage,
					// overall percentage, messages exported, folders exported, entry type, text,
					// the overall percentage again and the task Guid.
					aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));

					// A failed load of the property configuration is reported as an exception
					// event, but the export carries on.
					if(!DynProps.Loaded) {
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Information, $@"Error:  Execution failure {this.mstrCurrentOperation} as a result of {DynProps.Error}", (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}

					mstrCurrentOperation = $"opening file {mstrPSTFilename}";
					// FileShare.ReadWrite allows opening the file even while another process has
					// it open for writing. This code only reads from it.
					fs = new FileStream(mstrPSTFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					br = new BinaryReader(fs);
					// The header is always parsed from offset zero.
					br.BaseStream.Seek(0x00, SeekOrigin.Begin);
					mstrCurrentOperation = $"reading {mstrPSTFilename} header information";
					PSTHeader hHeader = new PSTHeader(br);
					// This checks the majority of potentially error prone data in the header and reports if
					// there were any errors with the header.
					CheckHeader(hHeader, br.BaseStream.Length, aoOperation);

					#region  This next part just sets the object's data structure in memory; it does not modify the original file.
					mstrCurrentOperation = $"loading {mstrPSTFilename} necessary header information";
					blnUnicode = hHeader.Unicode;
					ulong BIDrawNodeBT = hHeader.BIDrawNodeBT;
					long lngNodeBTAddress = hHeader.lngNodeBTAddress;
					ulong BIDrawBlockBT = hHeader.BIDrawBlockBT;
					long lngBlockBTAddress = hHeader.lngBlockBTAddress;
					byte[] rgbFreeMap = hHeader.rgbFreeMap;
					byte[] rgbFreePageMap = hHeader.rgbFreePageMap;
					// Crypt method values of 3 or more are treated as EncryptionTypes.None,
					// matching CheckHeader's warning. For example, a header value of 0x05 gives
					// None, while 0x01 is kept as it is.
					byte bCryptMethod = hHeader.bCryptMethod < 0x03 ? hHeader.bCryptMethod : (byte)EncryptionTypes.None;
					// Only the fields copied above are used later, so the header object is
					// released.
					hHeader = null;
					// Advances the reader by a count that depends on the format flag, 16384 bytes
					// for ANSI and 16332 for Unicode, measured from where the header parse left
					// the reader. PSTDensityList then reads from that position.
					if(!blnUnicode)
						br.ReadBytes(1024 * 16);
					else
						br.ReadBytes(16332);
					PSTDensityList dlList = new PSTDensityList(br, blnUnicode);
					// Moves the reader forward through the rest of the file. The B-tree pages
					// below are given addresses taken from the header instead of the current
					// position.
					CheckMaps(br, blnUnicode, rgbFreeMap, rgbFreePageMap);
					rgbFreeMap = null;
					rgbFreePageMap = null;
					#endregion
					#region This part loads several data structures with elements from lists and trees found in the pst file.
					mstrCurrentOperation = $"loading block entries";
					aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					//Build the PST BTree starting with the root
					PSTBTreePage inpageBlockRoot = new PSTBTreePage(br, 0, BIDrawBlockBT, lngBlockBTAddress, PageTypes.BlockBTree, 0xFF, blnUnicode, @"BlockRoot", lngBlockBTAddress);
					//Load the BTree into a more accessable SortedList
					//This could add an enormous amount of memory usage to the program.
					SortedList<ulong, TreeBlockEntry> tebeBlockEntryList = LoadBlockEntries(inpageBlockRoot);
					mstrCurrentOperation = $"completed loading {tebeBlockEntryList.Count} block entries";
					aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Information, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					//Build the PST BTree starting with the root
					mstrCurrentOperation = $"loading node entries";
					aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					PSTBTreePage inpageNodeRoot = new PSTBTreePage(br, 0, BIDrawNodeBT, lngNodeBTAddress, PageTypes.NodeBTree, 0xFF, blnUnicode, @"NodeRoot", lngNodeBTAddress);
					//Load the BTree into a more accessable SortedList
					//This could add an enormous amount of memory usage to the program.
					SortedList<ulong, TreeNodeEntry> tnePropertyContextItemNodeListAll = LoadNodeEntries(inpageNodeRoot);
					mstrCurrentOperation = $"completed loading {tnePropertyContextItemNodeListAll.Count} node entries";
					aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Information, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					long memoryUsage;
					#endregion

					#region This part looks for the folders and connects the folder hierarchy so that export files end up in the right folders.

					// A node ID's low five bits (NIDraw & 0x1f) give its type, and NIDraw >> 5
					// gives its group. For example, 0x122 and 0x12D both fall in group 9 but have
					// types 0x02 and 0x0D.
					SortedList<NIDTypes, List<ulong>> slltsulAllNodeIDsByTypeList = new SortedList<NIDTypes, List<ulong>>();
					List<ulong> pulltsulNIDList = new List<ulong>();
					// Holds the full set of node IDs for the whole run. Both the folder pass and
					// the export pass search it by group, even after nodes have left the node
					// list.
					pulltsulNIDList.AddRange(tnePropertyContextItemNodeListAll.Keys);
					// Only types with at least one node get a key, which is why the message list
					// below is looked up with ContainsKey.
					foreach(NIDTypes ntType in Enum.GetValues(typeof(NIDTypes))) {
						List<ulong> sltsulNIDListByNIDType = pulltsulNIDList.FindAll(delegate (ulong u64FoundNIDraw) {
							return (byte)(u64FoundNIDraw & 0x1f) == (int)ntType;
						});
						if(sltsulNIDListByNIDType.Count > 0) {
							slltsulAllNodeIDsByTypeList.Add(ntType, sltsulNIDListByNIDType);
						}
					}

					// This requires at least one normal-folder node. When that type is absent the
					// indexer throws, and the outer catch ends the run.
					List<ulong> pltsulNormalFolderNIDList = slltsulAllNodeIDsByTypeList[NIDTypes.NORMAL_FOLDER_PROPERTIES];
					int intFolders = pltsulNormalFolderNIDList.Count;
					List<ulong> pltsulNormalMessageNIDList = slltsulAllNodeIDsByTypeList.ContainsKey(NIDTypes.NORMAL_MESSAGE) ? slltsulAllNodeIDsByTypeList[NIDTypes.NORMAL_MESSAGE] : new List<ulong>();
					int intMessages = pltsulNormalMessageNIDList.Count;
					// The real total for the overall percentage: one unit per folder node in the
					// folder pass plus one per message. For example, 40 folders and 1,000 messages
					// give 1,040; the export-pass folders are added later.
					mintItemsCount = intFolders + intMessages;
					// Only the two lists taken above are still needed, so the grouping is
					// discarded.
					slltsulAllNodeIDsByTypeList.Clear();
					slltsulAllNodeIDsByTypeList = null;
					mstrCurrentOperation = $"found {intMessages} items in {intFolders} folders";
					aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Information, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					ulong u64PreviousFolderNIDraw = 0;
					//Folders with something needing to be exported
					SortedList<ulong, FolderStats> pslfsMasterContentFoldersList = new SortedList<ulong, FolderStats>();
					//Folders that do not contain anything to export.
					SortedList<ulong, FolderStats> pslfsMasterEmptyFoldersList = new SortedList<ulong, FolderStats>();
					// During this pass the task percentage counts folder nodes.
					mintTaskItemsProcessed = 0;
					mintTaskItemsCount = pltsulNormalFolderNIDList.Count;
					// Folder IDs are visited in ascending order, because they come from sorted
					// keys and FindAll keeps that order.
					foreach(ulong u64NormalFolderNIDraw in pltsulNormalFolderNIDList) {
						// Re-examines the folder handled in the previous iteration, whose table
						// entries are now complete. It moves to the empty list when it has no
						// content count, no hidden count and no messages, and its subfolders are
						// not all normal or none are pending. The loop's last folder is not
						// re-examined here; the sweep after the loop covers it.
						if(pslfsMasterContentFoldersList.ContainsKey(u64PreviousFolderNIDraw) && (!pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].OnlyNormalSubfolders || pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].Subfolders.Count < 1) && pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].ContentCount < 1 && pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].HiddenCount < 1 && pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].Messages.Count < 1) {
							//This little snippet was found to be necessary to move folders from one list to another when multiple level IPM-hierarchies exist that contain multiple containers that
							//otherwise wouldn't have anything in them.
							pslfsMasterEmptyFoldersList.Add(u64PreviousFolderNIDraw, pslfsMasterContentFoldersList[u64PreviousFolderNIDraw]);
							pslfsMasterContentFoldersList.Remove(u64PreviousFolderNIDraw);
						}
						// From here on this variable holds the current iteration's folder. The
						// switch below files that folder's data under it, and the next iteration's
						// check above re-examines it.
						u64PreviousFolderNIDraw = u64NormalFolderNIDraw;
						// Scans every node ID once per folder, so the pass costs the number of
						// folders times the number of nodes in comparisons.
						List<ulong> pltsulFolderContentsNIDList = pulltsulNIDList.FindAll(delegate (ulong u64FoundNIDraw) {
							//The folder data and its tables are stored in a single group (identified by NIDraw>>5)
							return (u64FoundNIDraw >> 5) == (u64NormalFolderNIDraw >> 5);
						});
						foreach(ulong u64FolderItemNIDraw in pltsulFolderContentsNIDList) {
							// Nodes that were already processed have been removed from the node
							// list, so a node reached a second time is skipped.
							if(tnePropertyContextItemNodeListAll.ContainsKey(u64FolderItemNIDraw)) {
								TreeNodeEntry tnFolderItem = tnePropertyContextItemNodeListAll[u64FolderItemNIDraw];
								ulong u64FolderParent = tnFolderItem.NIDrawParent;
								// Heaps and ByteData are read only after LoadData has run. Its
								// return value is compared with 512 * 1048576 = 536,870,912 once
								// the node has been released.
								memoryUsage = tnFolderItem.LoadData(br, blnUnicode, tebeBlockEntryList, bCryptMethod);
								switch(tnFolderItem.NIDType) {
									case NIDTypes.NORMAL_FOLDER_PROPERTIES:
										// The folder is filed only when the heap keyed by the
										// folder-properties type value exists and holds a property
										// context.
										if(tnFolderItem.Heaps.ContainsKey((uint)NIDTypes.NORMAL_FOLDER_PROPERTIES) && tnFolderItem.Heaps[(uint)NIDTypes.NORMAL_FOLDER_PROPERTIES].Context == ContextType.Property) {
											SortedList<uint, PSTData.PropertyValue> sldpeFolderProperties = tnFolderItem.Heaps[(uint)NIDTypes.NORMAL_FOLDER_PROPERTIES].Properties;
											// The name comes from the first of two tags that is
											// present, otherwise it is empty. Every string read in
											// this method uses the same two-tag fallback.
											string strFolderName = ((sldpeFolderProperties.ContainsKey(0x3001001F))) ?
												Convert.ToString(sldpeFolderProperties[0x3001001F].Value) :
												((sldpeFolderProperties.ContainsKey(0x3001001E))) ?
													Convert.ToString(sldpeFolderProperties[0x3001001E].Value) :
													"";
											mstrCurrentOperation = $"examining folder {strFolderName}";
											aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
											// The path is the parent's path plus the sanitized
											// name and a backslash when the parent is a known
											// content folder; otherwise it is a single backslash.
											// For example, parent path \Top\ and name Inbox/Out
											// give \Top\Inbox&#x2F;Out\. A folder that is its own
											// parent is not listed yet at this point, so it gets a
											// single backslash.
											string strFolderPath = (pslfsMasterContentFoldersList.ContainsKey(u64FolderParent) ? pslfsMasterContentFoldersList[u64FolderParent].Path + ReplaceForbiddenFolderName(strFolderName) : "") + "\\";
											int intContentCount = ((sldpeFolderProperties.ContainsKey(0x36020003))) ? Convert.ToInt32(sldpeFolderProperties[0x36020003].Value) : 0;
											int intHiddenCount = ((sldpeFolderProperties.ContainsKey(0x66350003))) ? Convert.ToInt32(sldpeFolderProperties[0x66350003].Value) : 0;
											bool blnHasSubfolders = ((sldpeFolderProperties.ContainsKey(0x360A000B))) ? Convert.ToBoolean(sldpeFolderProperties[0x360A000B].Value) : false;
											FolderStats fsFolder = new FolderStats(u64PreviousFolderNIDraw, strFolderName, strFolderPath, intContentCount, intHiddenCount, blnHasSubfolders);
											// A content count, a hidden count or the subfolder
											// flag makes the folder a content folder. Otherwise it
											// goes straight to the empty list.
											if(intContentCount > 0 || intHiddenCount > 0 || blnHasSubfolders) {
												pslfsMasterContentFoldersList.Add(u64PreviousFolderNIDraw, fsFolder);
												// The parent's hierarchy table, read in an earlier
												// iteration, listed this folder as pending, and that
												// pending entry is removed now. A folder that is its
												// own parent is skipped. If the parent never listed
												// it, only a warning is posted.
												if(pslfsMasterContentFoldersList.ContainsKey(u64FolderParent) && u64FolderParent != u64PreviousFolderNIDraw) {
													if(pslfsMasterContentFoldersList[u64FolderParent].Subfolders.ContainsKey(u64PreviousFolderNIDraw)) {
														pslfsMasterContentFoldersList[u64FolderParent].Subfolders.Remove(u64PreviousFolderNIDraw);
													} else {
														mstrCurrentOperation = $"Warning:  Subfolder {fsFolder.Name}({fsFolder.Path}) not found in parent folder {pslfsMasterContentFoldersList[u64FolderParent].Name}({pslfsMasterContentFoldersList[u64FolderParent].Path})";
														aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
													}
												}
											} else {
												pslfsMasterEmptyFoldersList.Add(u64PreviousFolderNIDraw, fsFolder);
											}
										}
										break;
									// Each hierarchy row with content, hidden items or subfolders
									// becomes a pending entry in the current folder's Subfolders,
									// and the other rows go to EmptySubfolders. Both branches
									// index the content list by the current folder, so they rely
									// on that folder's property node having been filed as a
									// content folder earlier in this iteration.
									case NIDTypes.HIERARCHY_TABLE:
										if(tnFolderItem.Heaps.ContainsKey((uint)NIDTypes.HIERARCHY_TABLE) && tnFolderItem.Heaps[(uint)NIDTypes.HIERARCHY_TABLE].Context == ContextType.Table) {
											SortedList<uint, SortedList<uint, PSTData.PropertyValue>> slltsulHierarchyTable = tnFolderItem.Heaps[(uint)NIDTypes.HIERARCHY_TABLE].Table;
											foreach(SortedList<uint, PSTData.PropertyValue> sltHierarchyRow in slltsulHierarchyTable.Values) {
												// A row without the ID tag is keyed 0.
												ulong u64SubfolderNIDraw = ((sltHierarchyRow.ContainsKey(0x67F20003))) ? Convert.ToUInt64(sltHierarchyRow[0x67F20003].Value) : 0;
												string strSubfolderName = ((sltHierarchyRow.ContainsKey(0x3001001F))) ?
													Convert.ToString(sltHierarchyRow[0x3001001F].Value) :
													((sltHierarchyRow.ContainsKey(0x3001001E))) ?
														Convert.ToString(sltHierarchyRow[0x3001001E].Value) :
														"";
												// Pending entries get an empty path. The real path
												// is computed when the subfolder's own property node
												// is visited.
												string strSubfolderPath = "";
												int intSubfolderContentCount = ((sltHierarchyRow.ContainsKey(0x36020003))) ? Convert.ToInt32(sltHierarchyRow[0x36020003].Value) : 0;
												int intSubfolderHiddenCount = ((sltHierarchyRow.ContainsKey(0x66350003))) ? Convert.ToInt32(sltHierarchyRow[0x66350003].Value) : 0;
												bool blnSubfolderHasSubfolders = ((sltHierarchyRow.ContainsKey(0x360A000B))) ? Convert.ToBoolean(sltHierarchyRow[0x360A000B].Value) : false;
												FolderStats fsSubfolder = new FolderStats(u64SubfolderNIDraw, strSubfolderName, strSubfolderPath, intSubfolderContentCount, intSubfolderHiddenCount, blnSubfolderHasSubfolders);
												if(intSubfolderContentCount > 0 || intSubfolderHiddenCount > 0 || blnSubfolderHasSubfolders) {
													pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].Subfolders.Add(u64SubfolderNIDraw, fsSubfolder);
												} else {
													pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].EmptySubfolders.Add(u64SubfolderNIDraw, fsSubfolder);
												}
											}
										}
										break;
									// The contents table yields one MessageStats per row, keyed by
									// message NID. If an ID repeats, the first row is kept.
									case NIDTypes.CONTENTS_TABLE:
										if(tnFolderItem.Heaps.ContainsKey((uint)NIDTypes.CONTENTS_TABLE) && tnFolderItem.Heaps[(uint)NIDTypes.CONTENTS_TABLE].Context == ContextType.Table) {
											SortedList<uint, SortedList<uint, PSTData.PropertyValue>> slltsulContentsTable = tnFolderItem.Heaps[(uint)NIDTypes.CONTENTS_TABLE].Table;
											foreach(SortedList<uint, PSTData.PropertyValue> sltContentsRow in slltsulContentsTable.Values) {
												ulong u64MessageNIDraw = ((sltContentsRow.ContainsKey(0x67F20003))) ? Convert.ToUInt64(sltContentsRow[0x67F20003].Value) : 0;
												string strDisplayTo = ((sltContentsRow.ContainsKey(0x0E04001F))) ?
													Convert.ToString(sltContentsRow[0x0E04001F].Value) :
													((sltContentsRow.ContainsKey(0x0E04001E))) ?
														Convert.ToString(sltContentsRow[0x0E04001E].Value) :
														"";
												string strRowMessageClass = ((sltContentsRow.ContainsKey(0x001A001F))) ?
													Convert.ToString(sltContentsRow[0x001A001F].Value) :
													((sltContentsRow.ContainsKey(0x001A001E))) ?
														Convert.ToString(sltContentsRow[0x001A001E].Value) :
														"";
												// A missing delivery time becomes DateTime.MinValue.
												DateTime dtRowDeliveryTime = ((sltContentsRow.ContainsKey(0x0E060040))) ? Convert.ToDateTime(sltContentsRow[0x0E060040].Value) : DateTime.MinValue;
												int intMessageSize = ((sltContentsRow.ContainsKey(0x0E080003))) ? Convert.ToInt32(sltContentsRow[0x0E080003].Value) : 0;
												string strSenderName = ((sltContentsRow.ContainsKey(0x0C1A001F))) ?
													Convert.ToString(sltContentsRow[0x0C1A001F].Value) :
													((sltContentsRow.ContainsKey(0x0C1A001E))) ?
														Convert.ToString(sltContentsRow[0x0C1A001E].Value) :
														"";
												string strSubject = ((sltContentsRow.ContainsKey(0x0037001F))) ?
													Convert.ToString(sltContentsRow[0x0037001F].Value) :
													((sltContentsRow.ContainsKey(0x0037001E))) ?
														Convert.ToString(sltContentsRow[0x0037001E].Value) :
														"";
												MessageStats msMessage = new MessageStats(u64MessageNIDraw, strDisplayTo, strRowMessageClass, dtRowDeliveryTime, intMessageSize, strSenderName, strSubject);
												if(!pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].Messages.ContainsKey(u64MessageNIDraw)) {
													pslfsMasterContentFoldersList[u64PreviousFolderNIDraw].Messages.Add(u64MessageNIDraw, msMessage);
												}
											}
										}
										break;
								}
								// The node's loaded data is released and the node is removed from
								// the list. This keeps the export pass from reloading folder nodes
								// and limits memory to the node currently being handled.
								if(tnFolderItem.ByteData != null) {
									tnFolderItem.ByteData.Clear();
									tnFolderItem.ByteData = null;
								}
								if(tnFolderItem.Heaps != null) {
									tnFolderItem.Heaps.Clear();
									tnFolderItem.Heaps = null;
								}
								tnFolderItem = null;
								tnePropertyContextItemNodeListAll.Remove(u64FolderItemNIDraw);
								// Forces a garbage collection when LoadData reports more than 512
								// MiB.
								if(memoryUsage > 512 * 1048576) {
									GC.Collect();
								}
							}
						}
						// Counted once per folder node, whether or not any node of its group was
						// still loaded.
						mintTaskItemsProcessed++;
						mintItemsProcessed++;
					}
					#endregion

					#region This part exports the messages of every folder that has something to export.
					// A sweep that moves folders with no content count, hidden count or messages
					// to the empty list, which covers the loop's last folder. The message rows of
					// the remaining folders are totalled.
					int intMessagesInFolders = 0;
					List<FolderStats> plfsContentFolders = new List<FolderStats>();
					// The loop iterates over a copy because the master list is modified inside it.
					plfsContentFolders.AddRange(pslfsMasterContentFoldersList.Values);
					foreach(FolderStats fsCandidate in plfsContentFolders) {
						if(fsCandidate.ContentCount < 1 && fsCandidate.HiddenCount < 1 && fsCandidate.Messages.Count < 1) {
							pslfsMasterEmptyFoldersList.Add(fsCandidate.NIDraw, fsCandidate);
							pslfsMasterContentFoldersList.Remove(fsCandidate.NIDraw);
						} else {
							intMessagesInFolders += fsCandidate.Messages.Count;
						}
					}
					plfsContentFolders.Clear();
					plfsContentFolders = null;
					// Compares the contents-table rows of exportable folders with the number of
					// message nodes in the tree. On a match intFolders becomes the
					// exportable-folder count. On a mismatch it keeps the count of all folder
					// nodes and a warning is posted, and the export proceeds in both cases.
					if(intMessagesInFolders == intMessages) {
						intFolders = pslfsMasterContentFoldersList.Count;
						mstrCurrentOperation = $"processing {intMessages} items from {intFolders} exportable folders";
						aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Information, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					} else {
						mstrCurrentOperation = $"Warning:  Item count mismatch; Folder contents tables indicate {intMessagesInFolders} items; Processing {intMessages} items from {intFolders} exportable folders";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					// Adds one unit per folder of the export pass. Each export folder adds one to
					// mintItemsProcessed when it finishes.
					mintItemsCount += intFolders;
					// Content folders are visited in ascending NID order. Cancellation is checked
					// before each folder and each message.
					foreach(FolderStats fsExportFolder in pslfsMasterContentFoldersList.Values) {
						if(TaskCanceled(aoOperation.UserSuppliedState))
							break;
						// The export root plus the folder path. Folder paths here always end with
						// a backslash, so strExportPath ends with one and file names are appended
						// to it directly.
						strExportPath = $"{mstrExportFolder}{(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
						DirectoryInfo diExportFolder = new DirectoryInfo(strExportPath);
						mstrCurrentOperation = $"check export folder {strExportPath} existence";
						if(!diExportFolder.Exists) {
							mstrCurrentOperation = $"create export folder {mstrExportFolder}";
							// DirectoryInfo.Create also creates any missing parent directories.
							diExportFolder.Create();
						}
						mintTaskItemsProcessed = 0;
						// The per-folder task percentage counts this folder's messages.
						mintTaskItemsCount = fsExportFolder.Messages.Count;
						List<ulong> plsulFolderMessageNIDList = new List<ulong>();
						// The keys are copied because each handled message is removed from
						// fsExportFolder.Messages at the end of its iteration.
						plsulFolderMessageNIDList.AddRange(fsExportFolder.Messages.Keys);
						foreach(ulong u64NormalMessageNIDraw in plsulFolderMessageNIDList) {
							if(TaskCanceled(aoOperation.UserSuppliedState))
								break;
							// Gathers the message's property node together with every other node
							// that shares its group.
							List<ulong> pltsulMessageContentsNIDList = pulltsulNIDList.FindAll(delegate (ulong u64FoundNIDraw) {
								return (u64FoundNIDraw >> 5) == (u64NormalMessageNIDraw >> 5);
							});
							foreach(ulong u64MessageItemNIDraw in pltsulMessageContentsNIDList) {
								// Nodes already removed, including the folder nodes taken out in
								// the folder pass, are skipped.
								if(tnePropertyContextItemNodeListAll.ContainsKey(u64MessageItemNIDraw)) {
									// Reset for each node. It stays empty for a node that is not a
									// normal message.
									string strExportFile = "";
									mstrCurrentOperation = $@"exporting folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
									aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
									TreeNodeEntry tnMessage = tnePropertyContextItemNodeListAll[u64MessageItemNIDraw];
									ulong u64Parent = tnMessage.NIDrawParent;
									mstrCurrentOperation = $@"loading node data for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
									memoryUsage = tnMessage.LoadData(br, blnUnicode, tebeBlockEntryList, bCryptMethod);
									// The heap keys are copied because heaps are removed from
									// tnMessage.Heaps during the loop, and an attachment heap can
									// be removed before its turn comes.
									List<uint> sltHeaps = new List<uint>();
									mstrCurrentOperation = $@"loading {tnMessage.Heaps.Keys.Count} heap keys for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
									sltHeaps.AddRange(tnMessage.Heaps.Keys);
									// Only the node of the normal-message type writes an export
									// file. Other nodes of the group are simply removed from the
									// list below.
									if(tnMessage.NIDType == NIDTypes.NORMAL_MESSAGE) {
										List<StringBuilder> plstOutputElementsList = new List<StringBuilder>();
										string strExportMessageFilename = "";
										bool blnDestinationMade = false;
										foreach(uint u32NextItem in sltHeaps) {
											// Heaps already consumed by an attachment row have
											// been removed, so they are skipped here.
											if(tnMessage.Heaps.ContainsKey(u32NextItem)) {
												// Dispatches on the low five bits of the heap key,
												// the same type encoding used for node IDs.
												switch((NIDTypes)(byte)(u32NextItem & 0x1f)) {
													case NIDTypes.NORMAL_MESSAGE:
														if(tnMessage.Heaps[u32NextItem].Context == ContextType.Property) {
															//Have to assume that there is only one of these heap types per item
															mstrCurrentOperation = $@"loading {tnMessage.Heaps[u32NextItem].Properties.Count} properties for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															SortedList<uint, PSTData.PropertyValue> sldpeProperties = tnMessage.Heaps[u32NextItem].Properties;
															// The export filename is derived once. The flag
															// stays false when the delivery time is missing, so
															// a later property heap of the same node would
															// derive the name again.
															if(!blnDestinationMade) {
																mstrCurrentOperation = $@"creating export message filename for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
																DateTime DeliveryTime = ((sldpeProperties.ContainsKey(0x0E060040))) ?
																	Convert.ToDateTime(sldpeProperties[0x0E060040].Value) :
																	DateTime.MinValue;    //Get specific property
																blnDestinationMade = !(DeliveryTime == DateTime.MinValue);
																string strExportFormat = "";
																string strMessageClass = ((sldpeProperties.ContainsKey(0x001A001F))) ?
																	Convert.ToString(sldpeProperties[0x001A001F].Value) :
																	((sldpeProperties.ContainsKey(0x001A001E))) ?
																		Convert.ToString(sldpeProperties[0x001A001E].Value) :
																		"";    //Get specific property
																// Maps the message class to a short prefix. An empty
																// class gives emcls and any class not listed gives
																// tbd. Matching is exact and case-sensitive, so
																// IPM.Note.Custom falls to tbd.
																switch(strMessageClass) {
																	case "IPM.Activity": strExportFormat = "jrnl";
																		break;
																	case "IPM.Appointment": strExportFormat = "appt";
																		break;
																	case "IPM.Contact": strExportFormat = "cntct";
																		break;
																	case "IPM.DistList": strExportFormat = "dslst";
																		break;
																	case "IPM.Document": strExportFormat = "doc";
																		break;
																	case "IPM.Microsoft.ScheduleData.FreeBusy": strExportFormat = "sdfb";
																		break;
																	case "IPM.Note":
																	case "IPM.Note.IMC.Notification":
																	case "IPM.Note.Rules.OofTemplate.Microsoft":
																	case "IPM.Note.Rules.ReplyTemplate.Microsoft":
																	case "IPM.Note.Secure":
																	case "IPM.Note.Secure.Sign":
																	case "IPM.Outlook.Recall":
																	case "IPM.Resend": strExportFormat = "email";
																		break;
																	case "IPM.OLE.Class": strExportFormat = "rsexc";
																		break;
																	case "IPM.Post": strExportFormat = "post";
																		break;
																	case "IPM.Recall.Report":
																	case "IPM.Report": strExportFormat = "mrpt";
																		break;
																	case "IPM.Remote": strExportFormat = "rmhdr";
																		break;
																	case "IPM.Schedule.Meeting.Canceled":
																	case "IPM.Schedule.Meeting.Request":
																	case "IPM.Schedule.Meeting.Resp.Neg":
																	case "IPM.Schedule.Meeting.Resp.Pos":
																	case "IPM.Schedule.Meeting.Resp.Tent": strExportFormat = "mtg";
																		break;
																	case "IPM.StickyNote": strExportFormat = "note";
																		break;
																	case "IPM.Task":
																	case "IPM.TaskRequest":
																	case "IPM.TaskRequest.Accept":
																	case "IPM.TaskRequest.Decline":
																	case "IPM.TaskRequest.Update": strExportFormat = "task";
																		break;
																	case "IPM": strExportFormat = "ntfnd";
																		break;
																	case "": strExportFormat = "emcls";
																		break;
																	default: strExportFormat = "tbd";
																		break;
																}
																// The base name is the prefix plus the delivery time
																// as yyyyMMddhhmmss, using a twelve-hour hour and
																// the AM/PM designator, all lowercased. A missing
																// delivery time formats DateTime.MinValue.
																string strBaseFilename = $"{strExportFormat}{DeliveryTime:yyyyMMddhhmmsstt}".ToLower();
																// pinList holds the character codes of the name
																// suffix. It starts at 96, so the first increment
																// yields 'a'.
																List<int> pinList = new List<int>();
																pinList.Add(96);
																mstrCurrentOperation = $@"parsing export message filename on {strBaseFilename} in {strExportPath} for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
																FileInfo exportFile;
																// Counts the suffix upward like a base-26 number
																// until no .xml file of that name exists: a, b, … z,
																// aa, ab, … zz, aaa. For example, if files ending in
																// a and b exist, the third try, c, is used.
																do {
																	int intIndex = pinList.Count - 1;
																	pinList[intIndex] = pinList[intIndex] + 1;
																	// Carry step: a position that reaches 123, one past
																	// 'z', resets to 97 ('a') and increments its left
																	// neighbour. When the leftmost position overflows, a
																	// new 'a' is appended. For example, z becomes aa and
																	// az becomes ba.
																	if(pinList[intIndex] == 123) {
																		for(int intFixIndex = intIndex; intFixIndex >= 0; intFixIndex--) {
																			if(pinList[intFixIndex] == 123) {
																				pinList[intFixIndex] = 97;
																				if(intFixIndex == 0) {
																					pinList.Add(97);
																					intIndex = pinList.Count - 1;
																				} else {
																					pinList[intFixIndex - 1] = pinList[intFixIndex - 1] + 1;
																				}
																			}
																		}
																	}
																	StringBuilder diffChars = new StringBuilder();
																	foreach(int intItem in pinList) {
																		diffChars.Append(Convert.ToChar(intItem));
																	}
																	strExportFile = $"{strBaseFilename}{diffChars.ToString()}";
																	// strExportFile, the stem without an extension, is
																	// also the prefix for this message's attachment
																	// files.
																	strExportMessageFilename = $@"{strExportPath}{strExportFile}.xml";
																	exportFile = new FileInfo(strExportMessageFilename);
																	diffChars = null;
																} while(exportFile.Exists);
															}
															// Each heap is rendered into its own buffer.
															// ConformanceLevel.Fragment allows sibling elements
															// with no root and no declaration, and the fragments
															// are later placed inside a single Message element.
															StringBuilder stbfilePropertyExport = new StringBuilder();
															XmlWriterSettings xwsPropertyWriter = new XmlWriterSettings();
															xwsPropertyWriter.ConformanceLevel = ConformanceLevel.Fragment;
															xwsPropertyWriter.OmitXmlDeclaration = true;
															XmlWriter xmlWriteMessage = XmlWriter.Create(stbfilePropertyExport, xwsPropertyWriter);
															mstrCurrentOperation = $@"writing {sldpeProperties.Values.Count} message properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															foreach(PSTData.PropertyValue ppvPointer in sldpeProperties.Values) {
																try {
																	// The element name is the property's Name. Values
																	// flagged InvalidChars are written raw and
																	// unescaped, while WriteString escapes the others.
																	// If one property fails, an Error is posted and
																	// writing continues with the next property.
																	xmlWriteMessage.WriteStartElement(ppvPointer.Name);
																	if(ppvPointer.InvalidChars)
																		xmlWriteMessage.WriteRaw(ppvPointer.XMLValue);
																	else
																		xmlWriteMessage.WriteString(ppvPointer.XMLValue);
																	xmlWriteMessage.WriteEndElement();
																} catch(Exception _Exception) {
																	mstrCurrentOperation = $@"Error:  XML Type Error Exception on NID 0x{tnMessage.NIDraw:x8}, Tag 0x{ppvPointer.Tag:x8} {ppvPointer.Name} {ppvPointer.XMLValue} - {_Exception.Message}";
																	aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Error, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
																}
															}
															xmlWriteMessage.Flush();
															xmlWriteMessage.Close();
															xwsPropertyWriter = null;
															xmlWriteMessage = null;
															mstrCurrentOperation = $@"adding message properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8} to XML output array; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															// Fragments are collected in heap-key order, which
															// fixes the order of the sections in the output
															// file.
															plstOutputElementsList.Add(stbfilePropertyExport);
														}
														break;
													// The attachment table produces one Attachment
													// element per row. Each holds the row's own
													// properties, followed by the properties of the
													// attachment heap that the row points to.
													case NIDTypes.ATTACHMENT_TABLE:
														if(tnMessage.Heaps[u32NextItem].Context == ContextType.Table) {
															mstrCurrentOperation = $@"reading attachment table properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															SortedList<uint, SortedList<uint, PSTData.PropertyValue>> slltsulAttachmentTableProperties = tnMessage.Heaps[u32NextItem].Table;
															//Build an xml dump of the attachment table
															StringBuilder stbfilePropertyExport = new StringBuilder();
															XmlWriterSettings xwsPropertyWriter = new XmlWriterSettings();
															xwsPropertyWriter.ConformanceLevel = ConformanceLevel.Fragment;
															xwsPropertyWriter.OmitXmlDeclaration = true;
															XmlWriter xmlWriteMessage = XmlWriter.Create(stbfilePropertyExport, xwsPropertyWriter);
															xmlWriteMessage.WriteStartElement("Attachments");
															//Start with rows in the table at the first row
															int intAttachmentRow = 1;
															foreach(SortedList<uint, PSTData.PropertyValue> sltAttachmentTableProperties in slltsulAttachmentTableProperties.Values) {
																xmlWriteMessage.WriteStartElement("Attachment");
																mstrCurrentOperation = $@"writing {sltAttachmentTableProperties.Values.Count} attachment table properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
																foreach(PSTData.PropertyValue ppvEntry in sltAttachmentTableProperties.Values) {
																	xmlWriteMessage.WriteStartElement(ppvEntry.Name);
																	try {
																		if(ppvEntry.InvalidChars)
																			xmlWriteMessage.WriteRaw(ppvEntry.XMLValue);
																		else
																			xmlWriteMessage.WriteString(ppvEntry.XMLValue);
																	} catch {
																		if(ppvEntry.InvalidChars)
																			xmlWriteMessage.WriteRaw(ppvEntry.XMLValue);
																		else
																			xmlWriteMessage.WriteString(ppvEntry.XMLValue);
																	}
																	xmlWriteMessage.WriteEndElement();
																}
																// The row's ID tag names a heap of this same node.
																// That heap's properties are written into the same
																// Attachment element, and the heap is then removed
																// so the outer heap loop does not process it again.
																if(sltAttachmentTableProperties.ContainsKey(0x67F20003)) {
																	uint u32NextHeap = ((sltAttachmentTableProperties.ContainsKey(0x67F20003))) ? Convert.ToUInt32(sltAttachmentTableProperties[0x67F20003].Value) : 0;    //Get specific property
																	if(tnMessage.Heaps.ContainsKey(u32NextHeap)) {
																		if(tnMessage.Heaps[u32NextHeap].Context == ContextType.Property) {
																			SortedList<uint, PropertyValue> sltRecord = tnMessage.Heaps[u32NextHeap].Properties;
																			mstrCurrentOperation = $@"writing {sltRecord.Values.Count} attachment file properties for {strExportFile} from heap 0x{u32NextHeap:x8} in message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
																			foreach(PropertyValue pvTag in sltRecord.Values) {
																				xmlWriteMessage.WriteStartElement(pvTag.Name);
																				if(pvTag.InvalidChars)
																					xmlWriteMessage.WriteRaw(pvTag.XMLValue);
																				else
																					xmlWriteMessage.WriteString(pvTag.XMLValue);
																				xmlWriteMessage.WriteEndElement();
																			}
																			// The binary is written only when the caller asked
																			// for attachment binaries and the record has the
																			// binary tag.
																			if(mblnWriteAttachmentBinary && sltRecord.ContainsKey(0x37010102)) {
																				//This attachment is saved to the file system next to the message.
																				string strAttachmentFileName = ReplaceForbiddenCharacter($@"attachment{intAttachmentRow}{((sltRecord.ContainsKey(0x3703001F)) ? sltRecord[0x3703001F].Value : ".bin")}");
																				// The first of three tags that is present decides
																				// the name. If it is present but empty, the default
																				// stays and the later tags are not consulted. For
																				// example, with the first tag absent and the second
																				// holding a/b.txt, the name becomes a&#x2F;b.txt.
																				if(sltRecord.ContainsKey(0x3707001F)) {
																					if(sltRecord[0x3707001F].Value.ToString().Length > 0) {
																						strAttachmentFileName = ReplaceForbiddenCharacter($@"{sltRecord[0x3707001F].Value}");
																					}
																				} else {
																					if(sltRecord.ContainsKey(0x3001001F)) {
																						if(sltRecord[0x3001001F].Value.ToString().Length > 0) {
																							strAttachmentFileName = ReplaceForbiddenCharacter($@"{sltRecord[0x3001001F].Value}");
																						}
																					} else {
																						if(sltRecord.ContainsKey(0x3704001F)) {
																							if(sltRecord[0x3704001F].Value.ToString().Length > 0) {
																								strAttachmentFileName = ReplaceForbiddenCharacter($@"{sltRecord[0x3704001F].Value}");
																							}
																						}
																					}
																				}
																				// The final path is the export path, the message
																				// stem, "-att", the row number, "-" and the name, so
																				// attachments sort next to their message file. For
																				// example, row 2 with name x.pdf gives
																				// <stem>-att2-x.pdf.
																				string strAttachmentFilename = $@"{strExportPath}{strExportFile}-att{intAttachmentRow}-{strAttachmentFileName}";
																				FileInfo fileAttachment = new FileInfo(strAttachmentFilename);
																				// An existing file is left untouched.
																				if(!fileAttachment.Exists) {
																					BinaryWriter bwAttachmentWriter = new BinaryWriter(fileAttachment.Create());
																					bwAttachmentWriter.Write((byte[])sltRecord[0x37010102].Value);
																					bwAttachmentWriter.Flush();
																					bwAttachmentWriter.Close();
																				}
																			}
																		}
																		mstrCurrentOperation = $@"removing attachment file heap 0x{u32NextHeap:x8} in {strExportFile} from message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
																		tnMessage.Heaps.Remove(u32NextHeap);
																	}
																}
																xmlWriteMessage.WriteEndElement();
																intAttachmentRow++;
															}
															xmlWriteMessage.WriteEndElement();
															xmlWriteMessage.Flush();
															xmlWriteMessage.Close();
															xwsPropertyWriter = null;
															xmlWriteMessage = null;
															mstrCurrentOperation = $@"adding attachment properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8} to XML output array; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															plstOutputElementsList.Add(stbfilePropertyExport);
														}
														break;
													// The recipient table is dumped the same way as the
													// attachment table: one Recipient element per row
													// inside Recipients, with no linked heaps.
													case NIDTypes.RECIPIENT_TABLE:
														if(tnMessage.Heaps[u32NextItem].Context == ContextType.Table) {
															mstrCurrentOperation = $@"reading recipient table properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															SortedList<uint, SortedList<uint, PSTData.PropertyValue>> slltsulRecipientTableProperties = tnMessage.Heaps[u32NextItem].Table;
															//Build an xml dump of the recipient table
															StringBuilder stbfilePropertyExport = new StringBuilder();
															XmlWriterSettings xwsPropertyWriter = new XmlWriterSettings();
															xwsPropertyWriter.ConformanceLevel = ConformanceLevel.Fragment;
															xwsPropertyWriter.OmitXmlDeclaration = true;
															XmlWriter xmlWriteMessage = XmlWriter.Create(stbfilePropertyExport, xwsPropertyWriter);
															xmlWriteMessage.WriteStartElement("Recipients");
															foreach(SortedList<uint, PSTData.PropertyValue> sltRecipientTableProperties in slltsulRecipientTableProperties.Values) {
																xmlWriteMessage.WriteStartElement("Recipient");
																mstrCurrentOperation = $@"writing {sltRecipientTableProperties.Values.Count} attachment table properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
																foreach(PSTData.PropertyValue ppvEntry in sltRecipientTableProperties.Values) {
																	xmlWriteMessage.WriteStartElement(ppvEntry.Name);
																	try {
																		if(ppvEntry.InvalidChars)
																			xmlWriteMessage.WriteRaw(ppvEntry.XMLValue);
																		else
																			xmlWriteMessage.WriteString(ppvEntry.XMLValue);
																	} catch {
																		if(ppvEntry.InvalidChars)
																			xmlWriteMessage.WriteRaw(ppvEntry.XMLValue);
																		else
																			xmlWriteMessage.WriteString(ppvEntry.XMLValue);
																	}
																	xmlWriteMessage.WriteEndElement();
																}
																xmlWriteMessage.WriteEndElement();
															}
															xmlWriteMessage.WriteEndElement();
															xmlWriteMessage.Flush();
															xmlWriteMessage.Close();
															xwsPropertyWriter = null;
															xmlWriteMessage = null;
															mstrCurrentOperation = $@"adding recipient properties for {strExportFile} from heap 0x{u32NextItem:x8} in message 0x{u64MessageItemNIDraw:x8} to XML output array; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
															plstOutputElementsList.Add(stbfilePropertyExport);
														}
														break;
												}
												mstrCurrentOperation = $@"removing heap 0x{u32NextItem:x8} in {strExportFile} from message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
												// Every visited heap is removed, whether or not the
												// switch handled its type.
												tnMessage.Heaps.Remove(u32NextItem);
											}
										}
										if(tnMessage.Heaps.Count > 0) {
											mstrCurrentOperation = $"Warning:  Heaps left over after processing NID 0x{tnMessage.NIDraw:x8}";
											aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
										}
										mstrCurrentOperation = $@"clearing lists nulling message node object for {strExportFile} on message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
										//Clean up after yourself.
										if(sltHeaps != null) {
											sltHeaps.Clear();
											sltHeaps = null;
										}
										if(tnMessage.ByteData != null) {
											tnMessage.ByteData.Clear();
											tnMessage.ByteData = null;
										}
										if(tnMessage.Heaps != null) {
											tnMessage.Heaps.Clear();
											tnMessage.Heaps = null;
										}
										tnMessage = null;
										mstrCurrentOperation = $@"creating export file {strExportMessageFilename} for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
										// XmlWriter.Create with a path creates or overwrites the
										// file. The name was chosen above so that no .xml file of
										// that name existed when it was checked.
										XmlWriter xmlWriteMessage2 = XmlWriter.Create(strExportMessageFilename);
										xmlWriteMessage2.WriteStartDocument();
										xmlWriteMessage2.WriteStartElement("Message");
										mstrCurrentOperation = $@"writing {plstOutputElementsList.Count} XML output segments to {strExportFile} for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
										foreach(StringBuilder stbBuilder in plstOutputElementsList) {
											// Fragments are inserted raw because they are already
											// serialized XML.
											xmlWriteMessage2.WriteRaw(stbBuilder.ToString());
										}
										xmlWriteMessage2.WriteEndElement();
										xmlWriteMessage2.WriteEndDocument();
										mstrCurrentOperation = $@"saving export file {strExportMessageFilename} for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
										// Close flushes the writer and closes the file.
										xmlWriteMessage2.Close();

										if(plstOutputElementsList != null) {
											plstOutputElementsList.Clear();
											plstOutputElementsList = null;
										}
									}

									mstrCurrentOperation = $@"memory usage {memoryUsage} after export of file {strExportFile} for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
									// The same 512 MiB threshold as in the folder pass, but here a
									// Verbose progress event is posted before the collection.
									if(memoryUsage > 512 * 1048576) {
										mstrCurrentOperation = $@"initiating garbage collection after export of file {strExportFile} for message 0x{u64MessageItemNIDraw:x8}; message {mintTaskItemsProcessed + 1} of {mintTaskItemsCount} in folder {(fsExportFolder.Path.Length > 0 ? fsExportFolder.Path : fsExportFolder.Name)}";
										aoOperation.Post(this.onProgress, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
										GC.Collect();
									}
								}
								// The node leaves the list whether or not it was the message node.
								tnePropertyContextItemNodeListAll.Remove(u64MessageItemNIDraw);
							}
							if(pltsulMessageContentsNIDList != null) {
								pltsulMessageContentsNIDList.Clear();
								pltsulMessageContentsNIDList = null;
							}
							// Per-message bookkeeping: the NID is removed from the folder and from
							// the message list, and each counter advances once even if no node of
							// the group was still loaded.
							fsExportFolder.Messages.Remove(u64NormalMessageNIDraw);
							pltsulNormalMessageNIDList.Remove(u64NormalMessageNIDraw);
							mintTaskItemsProcessed++;
							mintItemsProcessed++;
							mintMessagesExported++;
						}
						if(plsulFolderMessageNIDList != null) {
							plsulFolderMessageNIDList.Clear();
							plsulFolderMessageNIDList = null;
						}
						// One unit per export folder, matching the intFolders added to the total.
						mintFoldersExported++;
						mintItemsProcessed++;
					}
					#endregion
				} catch(System.Exception _Exception) {
					// Stored so ExecuteCallback can pass it in the completion arguments. The
					// posted text names the mstrCurrentOperation that was current at the failure,
					// which is why that string is updated before each step.
					mexError = _Exception;
					aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Error, $@"Error:  Execution failure {mstrCurrentOperation} as a result of {_Exception.Message}", (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
				} finally {
					//Close out the stream reader
					if(fs != null) {
						// Closing the FileStream releases the handle the BinaryReader wraps, and
						// the reader is then closed too.
						fs.Flush();
						fs.Close();
						fs = null;
					}
					if(br != null) {
						br.Close();
						br = null;
					}
				}
			}
		}

		/// <summary>
		/// Checks the PST header values and reports any unexpected values.
		/// </summary>
		/// <param name="phHeader"></param>
		/// <param name="lngLength"></param>
		/// <param name="aoOperation"></param>
		private void CheckHeader(PSTHeader phHeader, long lngLength, AsyncOperation aoOperation) {
			// Compares each header field with a fixed expected value and posts one event per
			// mismatch. Signature, version, platform, allocation-flag, sentinel and crypt-method
			// mismatches are posted as Warning; reserved and padding fields are posted as Verbose.
			// Nothing is returned and no header value is changed.
			if(!TaskCanceled(aoOperation.UserSuppliedState)) {
				try {
					// Compares the hyphenated hex of the field's bytes, in the order BitConverter
					// lays them out on this machine, with the expected pattern.
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.dwMagic)) != "21-42-44-4E") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of dwMagic = {BitConverter.ToString(BitConverter.GetBytes(phHeader.dwMagic))} instead of 21-42-44-4E";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.wMagicClient)) != "53-4D") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of wMagicClient = {BitConverter.ToString(BitConverter.GetBytes(phHeader.wMagicClient))} instead of 53-4D";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					// Only 0x000f and 0x0017 are accepted.
					if(phHeader.wVer != 0x000f && phHeader.wVer != 0x0017) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of invalid wVer = {phHeader.wVer} instead of 15 (ANSI) or 23 (Unicode).  Defaulting to ANSI.";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.wVerClient != 0x0013) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of invalid wVerClient = {phHeader.wVerClient} instead of 19";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.bPlatformCreate != 0x01) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of invalid bPlatformCreate = 0x{phHeader.bPlatformCreate:X2} instead of 0x01";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.bPlatformAccess != 0x01) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of invalid bPlatformAccess = 0x{phHeader.bPlatformAccess:X2} instead of 0x01";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.dwReserved1OpenDBID)) != "00-00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of dwReserved1(OpenDBID) = {BitConverter.ToString(BitConverter.GetBytes(phHeader.dwReserved1OpenDBID))} instead of 00-00-00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.dwReserved2OpenClaimID)) != "00-00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of dwReserved2(OpenClaimID) = {BitConverter.ToString(BitConverter.GetBytes(phHeader.dwReserved2OpenClaimID))} instead of 00-00-00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.qwUnusedAlign)) != "00-00-00-00-00-00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of qwUnused(Align) = {BitConverter.ToString(BitConverter.GetBytes(phHeader.qwUnusedAlign))} instead of 00-00-00-00-00-00-00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.dwRootReservedcOrphans)) != "00-00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of dwRootReserved(cOrphans) = {BitConverter.ToString(BitConverter.GetBytes(phHeader.dwRootReservedcOrphans))} instead of 00-00-00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.fAllocationMapValid != 0x02) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of fAllocationMapValid = 0x{phHeader.fAllocationMapValid:X2} instead of 0x02";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.bRootReservedbARVec != 0x00) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of bRootReservedbARVec = 0x{phHeader.bRootReservedbARVec:X2} instead of 0x00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.wRootReservedcARVec)) != "00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of wRootReservedcARVec = {BitConverter.ToString(BitConverter.GetBytes(phHeader.wRootReservedcARVec))} instead of 00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					// dwAlign is checked only for Unicode files. The dwCRCFull check further down
					// runs only for ANSI files.
					if(phHeader.Unicode && BitConverter.ToString(BitConverter.GetBytes(phHeader.dwAlign)) != "00-00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of dwAlign = {BitConverter.ToString(BitConverter.GetBytes(phHeader.dwAlign))} instead of 00-00-00-00";
						//This notification could become a bit annoying.
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					// i counts the bytes examined and j those that differ from the expected fill,
					// and both are reset before each array. For example, a map with 3 bytes other
					// than 0xFF reports "3 of" followed by the map's length.
					int i = 0;
					int j = 0;
					foreach(byte b in phHeader.rgbFreeMap) {
						if(b != 0xFF)
							j++;
						i++;
					}
					if(j > 0) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of {j} of {i} rgbFreeMap entries not set to 0xFF";
						//This notification could become a bit annoying.
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					j = 0;
					i = 0;
					foreach(byte b in phHeader.rgbFreePageMap) {
						if(b != 0xFF)
							j++;
						i++;
					}
					if(j > 0) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of {j} of {i} rgbFreePageMap entries not set to 0xFF";
						//This notification could become a bit annoying.
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.bSentinel != 0x80) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of invalid bSentinel = 0x{phHeader.bSentinel:X2} instead of 0x80";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					// Matches the substitution in EnumerateFolders, where values above 2 become
					// EncryptionTypes.None.
					if(phHeader.bCryptMethod > 2) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of unrecognized encryption method, assuming unencrypted; bCryptMethod = 0x{phHeader.bCryptMethod:X2} instead of <0x03";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Warning, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(BitConverter.GetBytes(phHeader.rgbReserved)) != "00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of rgbReserved = {BitConverter.ToString(BitConverter.GetBytes(phHeader.rgbReserved))} instead of 00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(!phHeader.Unicode && BitConverter.ToString(BitConverter.GetBytes(phHeader.dwCRCFull)) != "00-00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of ANSI dwReserved = {BitConverter.ToString(BitConverter.GetBytes(phHeader.dwCRCFull))} instead of 00-00-00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(BitConverter.ToString(phHeader.rgbReserved2) != "00-00-00") {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of rgbReserved2 = {BitConverter.ToString(phHeader.rgbReserved2)} instead of 00-00-00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					if(phHeader.bReserved != 0x00) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of invalid bReserved = 0x{phHeader.bReserved:X2} instead of 0x00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
					j = 0;
					i = 0;
					foreach(byte b in phHeader.rgbReserved3) {
						if(b != 0x00)
							j++;
						i++;
					}
					if(j > 0) {
						mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of {j} of {i} rgbReserved entries not set to 0x00";
						aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Verbose, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
					}
				} catch(System.Exception _Exception) {
					// Any exception during the checks, such as a null array, is posted as an
					// Error, and the export continues.
					mstrCurrentOperation = $@"Warning:  Error found during complete check of {mstrPSTFilename} header information as a result of {_Exception.Message}";
					aoOperation.Post(this.onException, new ProgressEventArgs(mintTaskItemsProcessed * 100 / mintTaskItemsCount, (mintItemsProcessed * 100 / mintItemsCount), mintMessagesExported, mintFoldersExported, LogEntryType.Error, mstrCurrentOperation, (mintItemsProcessed * 100 / mintItemsCount), aoOperation.UserSuppliedState));
				}
			}
		}

		/// <summary>
		/// Walks the page maps of the PST from the current reader position to
		/// the end of the stream.
		/// </summary>
		/// <param name="brReader"></param>
		/// <param name="blnUnicode"></param>
		/// <param name="rgbFreeMap"></param>
		/// <param name="rgbFreePageMap"></param>
		private void CheckMaps(BinaryReader brReader, bool blnUnicode, byte[] rgbFreeMap, byte[] rgbFreePageMap) {
			// Steps through the file from the reader's position in strides. Each stride reads a
			// page map and, on a schedule, allocation, free and free-page maps, then skips 512 *
			// 495 = 253,440 bytes, less 512 for each extra map read in that stride. The maps are
			// kept in local lists.
			List<PSTMap> sPSTPageMap = new List<PSTMap>();
			List<PSTMap> sPSTAllocationPageMap = new List<PSTMap>();
			List<PSTMap> sPSTAllocationMapPage = new List<PSTMap>();
			List<PSTMap> sPSTFreeMapPage = new List<PSTMap>();
			// The header's two maps seed the first entries of their lists.
			sPSTAllocationMapPage.Add(new PSTMap(rgbFreeMap));
			sPSTFreeMapPage.Add(new PSTMap(rgbFreePageMap));
			int intPad;
			int intAllocationPageReps = 8;
			int intAllocationMapReps = 16;
			int intPageReps = 1024;
			// The counter starts at the threshold, so the first stride also reads an allocation
			// map. Because the counter is then 9 rather than exactly 8, that first read does not
			// count toward curRep or curAPMap.
			int intAllocationPageCounter = 8;
			int curRep = 0;
			int curAPMap = 0;
			int curAMPMap = 0;
			int curFMap = 0;
			while(brReader.BaseStream.Position < brReader.BaseStream.Length) {
				sPSTPageMap.Add(new PSTMap(brReader, PageTypes.PageMap, blnUnicode));
				intPad = (512) * 495;
				intAllocationPageCounter++;
				// After the first stride, an allocation map is read every eighth stride and
				// counted. For example, strides 1 and 9 both read one, and stride 9 is the first
				// counted, making curRep and curAPMap 1.
				if(intAllocationPageCounter >= intAllocationPageReps) {
					sPSTAllocationPageMap.Add(new PSTMap(brReader, PageTypes.AllocationMap, blnUnicode));
					intPad -= 1 * 512;
					if(intAllocationPageCounter == intAllocationPageReps) {
						curRep++;
						curAPMap++;
					}
					intAllocationPageCounter = 0;
					// Every 16 counted allocation maps, a free map is read. After the first one,
					// the period becomes 62.
					if(curRep >= intAllocationMapReps) {
						sPSTAllocationMapPage.Add(new PSTMap(brReader, PageTypes.FreeMap, blnUnicode));
						intPad -= 1 * 512;
						curAMPMap++;
						curRep = 0;
						//At this point we modify the replacement count;
						if(intAllocationMapReps == 16) {
							intAllocationMapReps = 62;
						}
					}
					// Every 1024 counted allocation maps, a free-page map is read. After the first
					// one, the period becomes 3968.
					if(curAPMap >= intPageReps) {
						sPSTFreeMapPage.Add(new PSTMap(brReader, PageTypes.FreePageMap, blnUnicode));
						intPad -= 1 * 512;
						curFMap++;
						curAPMap = 0;
						//At this point we modify the replacement count;
						if(intPageReps == 1024) {
							intPageReps = 3968;
						}
					}
				}
				// Skips the rest of the stride. The loop ends once the position reaches or passes
				// the stream length.
				brReader.BaseStream.Seek(intPad, SeekOrigin.Current);
			}
		}

		/// <summary>
		/// Recursive in-page btree traversal algorithm to cram .pst file node entries into
		/// managed memory.
		/// </summary>
		/// <param name="pbtpPage"></param>
		/// <returns>
		/// The node entries keyed by NIDraw
		/// </returns>
		private SortedList<ulong, TreeNodeEntry> LoadNodeEntries(PSTBTreePage pbtpPage) {
			// Depth-first traversal: child pages are flattened first and merged in, and leaf
			// entries are added directly. On a duplicate NIDraw the first entry wins and the
			// duplicate's paths are appended to its PathList.
			SortedList<ulong, TreeNodeEntry> foundNodes = new SortedList<ulong, TreeNodeEntry>();
			SortedList<ulong, TreeNodeEntry> childNodes;
			foreach(TreeEntry tEntry in pbtpPage.SubEntries) {
				if(tEntry != null) {
					// Types are checked by exact GetType equality, so instances of subclasses of
					// either type match neither check.
					if(tEntry.GetType() == typeof(PSTBTreePage)) {
						childNodes = LoadNodeEntries((PSTBTreePage)tEntry);
						foreach(KeyValuePair<ulong, TreeNodeEntry> nodeEntry in childNodes) {
							if(!foundNodes.ContainsKey(nodeEntry.Key))
								foundNodes.Add(nodeEntry.Key, nodeEntry.Value);
							else
								foundNodes[nodeEntry.Key].PathList.AddRange(nodeEntry.Value.PathList);
						}
					}
					// This is a separate if rather than else-if, but an entry can match only one
					// exact type.
					if(tEntry.GetType() == typeof(TreeNodeEntry)) {
						if(!foundNodes.ContainsKey(((TreeNodeEntry)tEntry).NIDraw))
							foundNodes.Add(((TreeNodeEntry)tEntry).NIDraw, ((TreeNodeEntry)tEntry));
						else {
							// Leaf duplicates are written to the trace listeners with both entry
							// paths and addresses. Duplicates merged from child pages only extend
							// PathList.
							Trace.Write($"Duplicate TreeNodeEntry Found:  NIDraw = 0x{foundNodes[((TreeNodeEntry)tEntry).NIDraw].NIDraw:x8}; Initial Instance Path = {foundNodes[((TreeNodeEntry)tEntry).NIDraw].EntryPath} at 0x{foundNodes[((TreeNodeEntry)tEntry).NIDraw].EntryAddress:x8}; Duplicate Path = {((TreeNodeEntry)tEntry).EntryPath} at 0x{((TreeNodeEntry)tEntry).EntryAddress:x8}");
							foundNodes[((TreeNodeEntry)tEntry).NIDraw].PathList.Add(((TreeNodeEntry)tEntry).EntryPath);
						}
					}
				}
			}
			return (foundNodes);
		}

		/// <summary>
		/// The same traversal and first-entry-wins merge as LoadNodeEntries, but for block entries
		/// keyed by BIDraw.
		/// </summary>
		private SortedList<ulong, TreeBlockEntry> LoadBlockEntries(PSTBTreePage pbtpPage) {
			SortedList<ulong, TreeBlockEntry> foundBlocks = new SortedList<ulong, TreeBlockEntry>();
			SortedList<ulong, TreeBlockEntry> childNodes;
			foreach(TreeEntry tEntry in pbtpPage.SubEntries) {
				if(tEntry != null) {
					if(tEntry.GetType() == typeof(PSTBTreePage)) {
						childNodes = LoadBlockEntries((PSTBTreePage)tEntry);
						foreach(KeyValuePair<ulong, TreeBlockEntry> blockEntry in childNodes) {
							if(!foundBlocks.ContainsKey(blockEntry.Key))
								foundBlocks.Add(blockEntry.Key, blockEntry.Value);
							else
								foundBlocks[blockEntry.Key].PathList.AddRange(blockEntry.Value.PathList);
						}
					}
					if(tEntry.GetType() == typeof(TreeBlockEntry)) {
						if(!foundBlocks.ContainsKey(((TreeBlockEntry)tEntry).BIDraw))
							foundBlocks.Add(((TreeBlockEntry)tEntry).BIDraw, ((TreeBlockEntry)tEntry));
						else {
							Trace.Write($"Duplicate TreeBlockEntry Found:  BIDraw = 0x{foundBlocks[((TreeBlockEntry)tEntry).BIDraw].BIDraw:x8}; Initial Instance Path = {foundBlocks[((TreeBlockEntry)tEntry).BIDraw].EntryPath} at 0x{foundBlocks[((TreeBlockEntry)tEntry).BIDraw].EntryAddress:x8}; Duplicate Path = {((TreeBlockEntry)tEntry).EntryPath} at 0x{((TreeBlockEntry)tEntry).EntryAddress:x8}");
							foundBlocks[((TreeBlockEntry)tEntry).BIDraw].PathList.Add(((TreeBlockEntry)tEntry).EntryPath);
						}
					}
				}
			}
			return (foundBlocks);
		}

		/// <summary>
		/// Creates and registers a new async operation for the export task.
		/// </summary>
		private Guid InitializeAsync() {
			Guid gTask = Guid.NewGuid();
			// CreateOperation captures the calling thread's SynchronizationContext, so the
			// worker's posts run on that context, such as a UI thread. Without a context they run
			// on the thread pool.
			AsyncOperation aoOperation = AsyncOperationManager.CreateOperation(gTask);
			lock(mhdStateDictionary.SyncRoot) {
				// Since each Guid is newly generated, this check acts only as a guard.
				if(mhdStateDictionary.Contains(gTask)) {
					throw new ArgumentException("Task ID parameter must be unique", "gTask");
				}
				mhdStateDictionary[gTask] = aoOperation;
			}
			return (gTask);
		}

		private bool TaskCanceled(object gTask) {
			// Returns true when the key is missing, so both an unregistered task and a removed
			// task count as cancelled.
			return mhdStateDictionary[gTask] == null;
		}

		private string ReplaceForbiddenCharacter(string strFile) {
			// Replaces each character that Windows forbids in file names, plus the apostrophe,
			// with its hexadecimal character-reference text, then trims whitespace. For example, "
			// a/b? " becomes "a&#x2F;b&#x3F;".
			strFile = strFile.Replace("/", "&#x2F;");
			strFile = strFile.Replace("\\", "&#x5C;");
			strFile = strFile.Replace(":", "&#x3A;");
			strFile = strFile.Replace("*", "&#x2A;");
			strFile = strFile.Replace("?", "&#x3F;");
			strFile = strFile.Replace("\"", "&#x22;");
			strFile = strFile.Replace("<", "&#x3C;");
			strFile = strFile.Replace(">", "&#x3E;");
			strFile = strFile.Replace("|", "&#x7C;");
			strFile = strFile.Replace("'", "&#x27;");
			strFile = strFile.Trim();
			return strFile;
		}

		private string ReplaceForbiddenFolderName(string strFolder) {
			strFolder = ReplaceForbiddenCharacter(strFolder);
			// A name made only of dots, such as "..", has its dots encoded, giving "&#x2E;&#x2E;".
			// Because of the trim above, " . " arrives as "." and becomes "&#x2E;". An empty name
			// stays empty.
			if(strFolder.Length > 0 && strFolder.Trim('.', ' ').Length == 0) {
				strFolder = strFolder.Replace(".", "&#x2E;");
			}
			return strFolder;
		}
		/// <summary>
		/// The delegate type whose BeginInvoke starts EnumerateFolders in Execute.
		/// </summary>
		private delegate void WorkerEventHandler(string strPSTFilename, AsyncOperation aoOperation);

	}
}
