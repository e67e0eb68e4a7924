using System;

namespace SelnoVex.Tools.AZ.PSTArchive
{
	/// <summary>
	/// Contract every add-in must implement. Libraries are matched on this interface's short name,
	/// and each add-in is created with a parameterless constructor and then cast to this interface.
	/// </summary>
	public interface iPlug
	{
		/// <summary>
		/// Plug-in name
		/// </summary>
		string Name { get;}
		
		/// <summary>
		/// Plug-in Description
		/// </summary>
		string Description { get;}

		/// <summary>
		/// Profile required step
		/// </summary>
		bool ProfileRequired { get;}

		/// <summary>
		/// Gets the default profile name
		/// </summary>
		string DefaultProfile { get;}

		/// <summary>
		/// Gets the PlugIn version
		/// </summary>
		string Version { get;}

		/// <summary>
		/// Gets the author
		/// </summary>
		string Author { get;}

		/// <summary>
		/// Executes the plugin
		/// </summary>
		/// <param name="strPSTFilename">PST File name</param>
		/// <param name="strExportFolder">Export folder</param>
		/// <param name="strProfile">Plug-in Profile</param>
		/// <param name="blnWriteMessageBinary">Write messages as binary files</param>
		/// <param name="blnWriteAttachmentBinary">Write attachments as binary onlye</param>
		void Execute(string strPSTFilename, string strExportFolder, string strProfile, bool blnWriteMessageBinary, bool blnWriteAttachmentBinary);
		
		/// <summary>
		/// Cancels the execution
		/// </summary>
		void Cancel();

		/// <summary>
		/// Progress event
		/// </summary>
		event SelnoVex.Tools.AZ.PSTArchive.ExecutionProgressEventHandler ExecutionProgress;

		/// <summary>
		/// Execution complete
		/// </summary>
		event SelnoVex.Tools.AZ.PSTArchive.ExecutionCompleteEventHandler ExecutionComplete;

		/// <summary>
		/// Execution Exception
		/// </summary>
		event SelnoVex.Tools.AZ.PSTArchive.ExecutionExceptionEventHandler ExecutionException;
	}
}
