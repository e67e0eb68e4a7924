using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.IO;

namespace SelnoVex.Tools.AZ.PSTArchive
{
	/// <summary>
	/// Static helpers that find add-in libraries in a folder, list the add-in types inside them and
	/// create instances of those types.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// Gets a list of all files containing the Plug-In Interface
		/// </summary>
		/// <returns>File info list</returns>
		public static List<FileInfo> GetPluginFileList(string strFolder)
		{
			// declara objects
			List<FileInfo> lstPlugs = new List<FileInfo>();


			// check if directory exists
			if (Directory.Exists(strFolder) == false)
			{
				// A missing folder gives an empty list, not an exception.
				return lstPlugs;
			}

			// check folder for plugs files
			foreach (string strFolderFile in Directory.GetFiles(strFolder))
			{
				// Every file in the folder is opened as an assembly, whatever its extension;
				// subfolders are not searched.
				if (FileContainsPlugins(strFolderFile))
				{
					FileInfo fleFile = new FileInfo(strFolderFile);
					lstPlugs.Add(fleFile);
				}
			}

			// return
			return lstPlugs;
		}
        
		/// <summary>
		/// Checks if a file has at least one plugin interface
		/// </summary>
		/// <param name="strFilename">File including the full path</param>
		/// <returns>Boolean result</returns>
		public static bool FileContainsPlugins(string strFilename)
		{
			// declara objects
			List<string> lstPlugs = new List<string>();

			// check if file exists
			if(File.Exists(strFilename) == false)
			{
				return false;
			}
			
			// read
			lstPlugs = GetPlugins(strFilename);

			// check count
			return lstPlugs.Count != 0;
		}

		/// <summary>
		/// Gets all plugins from an assembly
		/// </summary>
		/// <param name="strFilename">File including full path</param>
		/// <returns>List of assemlby names</returns>
		public static List<string> GetPlugins(string strFilename)
		{
			// declara objects
			Assembly objAssembly;
			List<string> lstPlugs = new List<string>();

			// check if file exists
			if (File.Exists(strFilename) == false)
			{
				// A missing file gives an empty list, so callers cannot tell it apart from an
				// assembly with no add-ins.
				return lstPlugs;
			}
			
			// read			
			try
			{
				// load dll
				objAssembly = Assembly.LoadFile(strFilename);

				// get types
				foreach (Type objType in objAssembly.GetTypes())
				{
					// get interface names
					foreach (Type typPlugIn in objType.GetInterfaces())
					{
						// compare
						if (typPlugIn.Name == typeof(iPlug).Name)
						{
							// The match is on the interface's short name only, so any interface
							// named iPlug in any namespace counts. A type is added once for each
							// matching interface it implements.
							lstPlugs.Add(objType.FullName);
						}
					}
				}
			}
			catch (BadImageFormatException)
			{
			}
			catch
			{
				// Only a file that is not a valid assembly is skipped; a type-load failure or any
				// other error reaches the caller.
				throw;
			}

			// clear objects
			objAssembly = null;

			// output
			return lstPlugs;
		}

		/// <summary>
		/// Gets a plugin from an assembly
		/// </summary>
		/// <param name="strFilename">File including full path</param>
		/// <param name="strPlug">Plugin name</param>
		/// <returns>iPlug</returns>
		public static iPlug GetPlugin(string strFilename, string strPlug)
		{
			// check if file is set
			if(File.Exists(strFilename) == false)
			{
				// Returns null when the file is missing, when it is not a valid assembly, and when
				// the type is not found by its full name.
				return null;
			}

			// load plug-in
			try
			{
				// read plug-in
				ObjectHandle objHandle = Activator.CreateInstanceFrom(strFilename, strPlug);

				// output
				return (iPlug)objHandle.Unwrap();
			}
			catch (BadImageFormatException)
			{
			}
			catch
			{
				// Other errors, including a failed cast to iPlug, reach the caller.
				throw;
			}

			return null;
		}
        
		/// <summary>
		/// Gets the plug-in folder name I.e. Location of folder for plugins
		/// This includes a Windows/Application path
		/// </summary>
		/// <param name="strFolderName">Folder name</param>
		/// <returns>Rooted Folder name</returns>
		public static string GetPluginFolder(string strFolderName)
		{
            // is it a full path
			if (Directory.Exists(strFolderName))
            {
                // get path
                string strFolder =  Path.GetFullPath(strFolderName);
                
                // output
                return strFolder;
            }
			
			// concatinate
			string strPluginFolderName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFolderName);

			// check if exists
			if (Directory.Exists(strPluginFolderName))
			{
				// A relative name is tried against the current directory first, then against the
				// application base directory.
				return strPluginFolderName;
			}
			
			// try to create folder							 
			try
			{
				// The folder is created under the application base directory, so the caller always
				// gets a path that exists, or null when creation fails.
				Directory.CreateDirectory(strPluginFolderName);
				return strPluginFolderName;
			}
			catch
			{
				return null;
			}
		}
	}
}
