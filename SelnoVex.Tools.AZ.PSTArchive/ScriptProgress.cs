using System;
using System.ComponentModel;

namespace SelnoVex.Tools.AZ.PSTArchive
{
    /// <summary>
    /// Enum for entries types
    /// </summary>
	public enum LogEntryType
	{
		/// <summary>
		/// Shared by progress, completion and log entries to mark how serious a report is.
		/// </summary>
		Verbose,
		Information,
		Warning,
		Error
	}
	
	/// <summary>
	/// Progress (on-Going) event
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void ExecutionProgressEventHandler(object sender, ProgressEventArgs e);

	/// <summary>
	/// On complet event
	/// </summary>
	/// <param name="sender">Sender object</param>
	/// <param name="e">Event complete args</param>
	public delegate void ExecutionCompleteEventHandler(object sender, CompleteEventArgs e);

	/// <summary>
	/// Execution exception
	/// </summary>
	/// <param name="sender">Sender object</param>
	/// <param name="e">Event handler</param>
	public delegate void ExecutionExceptionEventHandler(object sender, ProgressEventArgs e);

	/// <summary>
	/// Ongoing event
	/// </summary>
	public class ProgressEventArgs : ProgressChangedEventArgs
	{
		// declare constants
		readonly int mintCurrentItemProgress;
		/// <summary>
		/// The item and task values are stored as given, without range checks; only the percentage
		/// passed to the base class is meant to be 0 to 100.
		/// </summary>
		readonly int mintCurrentTaskProgress;
		readonly int mintCurrentItemCompletedCount;
		readonly int mintCurrentTaskCompletedCount;
		readonly LogEntryType mletType;
		readonly string mstrStatus;

		/// <summary>
		/// Log Entry constructor
		/// </summary>
		/// <param name="intCurrentItemProgress">Current item progress</param>
		/// <param name="intCurrentTaskProgress">Current task progress</param>
		/// <param name="intCurrentItemCompletedCount">Current item completed count</param>
		/// <param name="intCurrentTaskCompletedCount">Current task completed count</param>
		/// <param name="letType">Event type</param>
		/// <param name="strStatus">STatus</param>
		/// <param name="intProgressPercentage">Progress percentage 0-100</param>
		/// <param name="oToken"></param>
		public ProgressEventArgs(
             int intCurrentItemProgress
            , int intCurrentTaskProgress
            , int intCurrentItemCompletedCount
            , int intCurrentTaskCompletedCount
            , LogEntryType letType
            , string strStatus
            , int intProgressPercentage
            , object oToken)
            : base(intProgressPercentage, oToken)
		{
			// set local values
			mintCurrentItemProgress = intCurrentItemProgress;
			mintCurrentTaskProgress = intCurrentTaskProgress;
			mintCurrentItemCompletedCount = intCurrentItemCompletedCount;
			mintCurrentTaskCompletedCount = intCurrentTaskCompletedCount;
			mletType = letType;
			// The first character of the status is upper-cased with the current culture, while the
			// join uses the invariant culture; "copying" becomes "Copying". A null status throws
			// NullReferenceException and an empty one throws ArgumentOutOfRangeException, so
			// callers must pass at least one character.
			mstrStatus = string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0}{1}", strStatus.Substring(0, 1).ToUpper(), strStatus.Substring(1, strStatus.Length - 1));
		}

		/// <summary>
		/// Gets the current progress
		/// </summary>
		public int CurrentItemProgress
		{
			get
			{
				return mintCurrentItemProgress;
			}
		}
		
		/// <summary>
		/// Gets the current task progress
		/// </summary>
		public int CurrentTaskProgress
		{
			get
			{
				return mintCurrentTaskProgress;
			}
		}
		
        /// <summary>
        /// Gets the current completed items reaffed an array number
        /// </summary>
        public int CurrentItemCompletedCount
        {
            get
            {
                return mintCurrentItemCompletedCount;
            }
        }

        /// <summary>
        /// Gets the current completed task reaffed an array number
        /// </summary>
        public int CurrentTaskCompletedCount
        {
            get
            {
                return mintCurrentTaskCompletedCount;
            }
        }

		/// <summary>
		/// The entry type
		/// </summary>
		public LogEntryType EntryType
		{
			get
			{				
				return mletType;
			}
		}
		
		/// <summary>
		/// The entry status
		/// </summary>
		public string Status
		{
			get
			{
				return mstrStatus;
			}
		}
	}

	/// <summary>
	/// On complete event
	/// </summary>
	/// <param name="sender">Sender object</param>
	/// <param name="e">AsyncCompletedEventArgs</param>
	public class CompleteEventArgs : AsyncCompletedEventArgs
	{
		// declare constants
		readonly int mintItemCount;
		/// <summary>
		/// The counts, status and elapsed time are only readable when the operation was neither
		/// cancelled nor failed.
		/// </summary>
		readonly int mintTaskCount;
		readonly LogEntryType mletType;
		readonly string mstrStatus;
		readonly TimeSpan mtsElapsedTime;

		/// <summary>
		/// ctor.
		/// </summary>
		/// <param name="intItemCount">Item Count</param>
		/// <param name="intTaskCount">Task Count</param>
		/// <param name="letType">Type of task</param>
		/// <param name="strStatus">Status</param>
		/// <param name="tsElapsedTime">Time elapsed</param>
		/// <param name="eException">Exception</param>
		/// <param name="blnCancelled">Canncelled</param>
		/// <param name="oToken">Associated token</param>
		public CompleteEventArgs(
			int intItemCount,
			int intTaskCount,
			LogEntryType letType,
			string strStatus,
			TimeSpan tsElapsedTime,
			Exception eException,
			bool blnCancelled,
			object oToken) : base(eException, blnCancelled, oToken)
		{
			// save values
			mintItemCount = intItemCount;
			mintTaskCount = intTaskCount;
			mletType = letType;
			// Same rule as the progress event: the status must hold at least one character, and
			// its first letter is upper-cased.
			mstrStatus = string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0}{1}", strStatus.Substring(0, 1).ToUpper(), strStatus.Substring(1, strStatus.Length - 1));
			mtsElapsedTime = tsElapsedTime;

		}
	
		/// <summary>
		/// Gets the item count
		/// </summary>
		public int ItemCount
		{
			get
			{
				// Throws the stored error, wrapped, when one was given, or
				// InvalidOperationException when the run was cancelled, so read Error and
				// Cancelled first.
				RaiseExceptionIfNecessary();				
				
				return mintItemCount;
			}
		}

		/// <summary>
		/// Gets the task count
		/// </summary>
		public int TaskCount
		{
			get
			{
				RaiseExceptionIfNecessary();
				
				return mintTaskCount;
			}
		}

		/// <summary>
		/// Gets the Log Entry Type
		/// </summary>
		public LogEntryType EntryType
		{
			get
			{
				// Unlike the other properties, the entry type can be read even after a cancel or
				// an error.
				return mletType;
			}
		}

		/// <summary>
		/// Gets the status
		/// </summary>
		public string Status
		{
			get
			{
				RaiseExceptionIfNecessary();
				
				return mstrStatus;
			}
		}

		/// <summary>
		/// Gets the elapsees time.
		/// </summary>
		public TimeSpan ElapsedTime
		{
			get
			{
				RaiseExceptionIfNecessary();
				
				return mtsElapsedTime;
			}
		}
	}

	/// <summary>
	/// My Log Entry
	/// </summary>
	public class LogEntry
	{
		/// <summary>
		/// These fields are only set by the two-argument constructor; an entry made with the empty
		/// constructor keeps default values.
		/// </summary>
		DateTime mdtTime;
		LogEntryType mletType;
		string mstrEntry;

		/// <summary>
		/// Log Entry constructor
		/// </summary>
		public LogEntry()
		{				
		}
		
		/// <summary>
		/// Log Entry constructor
		/// </summary>
		/// <param name="letType">Type of log entry</param>
		/// <param name="strEntry">String message</param>
		public LogEntry(LogEntryType letType, string strEntry)
		{
			// Local time, not UTC.
			mdtTime = DateTime.Now;
			mletType = letType;
			mstrEntry = strEntry;
		}

		/// <summary>
		/// Gets the entry time
		/// </summary>
		public DateTime EntryTime
		{
			get
			{
				return mdtTime;
			}
			// The setter discards the value, so EntryTime can only be set through the constructor.
			set
			{
			}
		}

		/// <summary>
		/// Gets the entry type
		/// </summary>
		public LogEntryType EntryType
		{
			get
			{
				return mletType;
			}
			// The setter discards the value, so EntryType can only be set through the constructor.
			set
			{
			}
		}
		
		/// <summary>
		/// Gets the entry string
		/// </summary>
		public string Entry
		{
			get
			{
				return mstrEntry;
			}
			// The setter discards the value, so Entry can only be set through the constructor.
			set
			{
			}
		}
	}
}
