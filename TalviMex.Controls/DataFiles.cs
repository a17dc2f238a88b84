using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Opens and saves worksheets through the enabled file-type plug-ins: the first plug-in that
	/// lists the file's extension for the action and accepts the stream does the work.
	/// </summary>
	/// <remarks>
	/// A request that includes the settings section (FileRequestType.Other) loads or saves the
	/// whole document; any other request (the clipboard's SandboxedObjects) carries only regions:
	/// the selected ones when saving, and when opening they are put in at the pointer and selected.
	/// Problems go to the context's ErrorOccured event, and every call ends with the context's
	/// OnActionCompleted.
	/// </remarks>
	public static class DataFiles
	{
		/// <summary>
		/// The registered plug-ins, among which a caller looks for its data input and output
		/// plug-in type.
		/// </summary>
		public static IEnumerable<PluginInfo> HandleDataInputOutputPlugins
		{
			get { return GlobalProfile.Plugins; }
		}

		/// <summary>
		/// The extensions (with their dot) that some enabled plug-in opens.
		/// </summary>
		public static IEnumerable<string> GetOpenFileTypesExtensions()
		{
			List<string> extensions = new List<string>();
			foreach (IPluginOpenFileTypes plugin in GetPlugins<IPluginOpenFileTypes>())
			{
				foreach (FileType fileType in plugin.FileTypesHandled)
				{
					if ((fileType.Behavior & FileBehavior.Open) != FileBehavior.Open)
						continue;
					foreach (string extension in fileType.Extensions)
					{
						if (!extensions.Contains(extension.ToLower()))
							extensions.Add(extension.ToLower());
					}
				}
			}
			return extensions;
		}

		/// <summary>
		/// Reads the title and identity of each file (found by SessionsManager.GetFileByName). A
		/// file without a title is listed under its name; a file no plug-in reads is left out.
		/// </summary>
		public static List<DataFile> LoadFilesInfo(SessionProfile sessionProfile, IEnumerable<string> files, bool sort)
		{
			List<DataFile> result = new List<DataFile>();
			foreach (string file in files)
			{
				FileContext context = new FileContext(sessionProfile, file)
				{
					RequestType = FileRequestType.MetaData,
					SuppressUI = true
				};
				try
				{
					using (Stream stream = SessionsManager.Current.GetFileByName(file))
					{
						if (!TryRead(stream, context, new List<RegionsList>()))
							continue;
					}
				}
				catch (Exception)
				{
					continue;
				}
				WorksheetInfo info = (WorksheetInfo)FileContext.GenerateMetaContext(sessionProfile, context, context.MetaData).MetaData;
				string text = string.IsNullOrEmpty(info.Title) ? Path.GetFileNameWithoutExtension(file) : info.Title;
				result.Add(new DataFile(text, file, info, context.Shortcut, context.Revision, context.Id));
			}
			if (sort)
				result.Sort();
			return result;
		}

		#region Open

		/// <summary>
		/// Opens the file named by the context.
		/// </summary>
		public static bool OpenFileType(Worksheet worksheet, FileContext context)
		{
			if (context.Async)
			{
				StartThread(() =>
				{
					using (Stream stream = new FileStream(context.FileName, FileMode.Open, FileAccess.Read))
						Open(stream, worksheet, context);
				}, worksheet, context);
				return true;
			}
			using (Stream stream = new FileStream(context.FileName, FileMode.Open, FileAccess.Read))
				return Open(stream, worksheet, context);
		}

		/// <summary>
		/// Reads the stream into the worksheet; with Async set the reading runs on another thread
		/// and true only means that it started.
		/// </summary>
		public static bool OpenFileType(Stream stream, Worksheet worksheet, FileContext context)
		{
			if (context.Async)
			{
				StartThread(() => Open(stream, worksheet, context), worksheet, context);
				return true;
			}
			return Open(stream, worksheet, context);
		}

		private static bool Open(Stream stream, Worksheet worksheet, FileContext context)
		{
			bool document = IsDocumentRequest(context);
			bool success = false;
			if (document)
				worksheet.Status.Add(DocumentStatusValue.Opening);
			try
			{
				List<RegionsList> regionsLists = new List<RegionsList>();
				if (!TryRead(stream, context, regionsLists))
					context.RaiseError(string.Format("The file \"{0}\" cannot be opened.", Path.GetFileName(context.FileName)));
				else
				{
					worksheet.Load(regionsLists, context, document);
					success = true;
				}
			}
			catch (Exception e)
			{
				context.RaiseError(e.Message);
			}
			finally
			{
				if (document)
					worksheet.Status.Remove(DocumentStatusValue.Opening);
			}
			context.UpdateStatus(worksheet, success);
			return success;
		}

		/// <summary>
		/// Gives the stream to each plug-in that opens the extension until one reads it.
		/// </summary>
		private static bool TryRead(Stream stream, FileContext context, List<RegionsList> regionsLists)
		{
			foreach (IPluginOpenFileTypes plugin in GetPlugins<IPluginOpenFileTypes>())
			{
				if (IsHandled(plugin, context.Extension, FileBehavior.Open) && plugin.OpenFileType(stream, regionsLists, context))
					return true;
			}
			return false;
		}

		#endregion

		#region Save

		/// <summary>
		/// Saves into the file named by the context; with SaveInTempFile the data goes to a
		/// temporary file first, which replaces the file once it is written.
		/// </summary>
		public static bool SaveFileType(Worksheet worksheet, FileContext context)
		{
			bool success;
			using (Stream stream = new FileStream(context.SaveFileName, FileMode.Create, FileAccess.Write))
				success = Save(stream, worksheet, context);
			if (context.SaveInTempFile)
			{
				if (success)
				{
					if (File.Exists(context.FileName))
						File.Delete(context.FileName);
					File.Move(context.SaveFileName, context.FileName);
				}
				else
					File.Delete(context.SaveFileName);
			}
			return success;
		}

		/// <summary>
		/// Writes the worksheet, or its selected regions, into the stream; saving always runs on
		/// the calling thread.
		/// </summary>
		public static bool SaveFileType(Stream stream, Worksheet worksheet, FileContext context)
		{
			return Save(stream, worksheet, context);
		}

		private static bool Save(Stream stream, Worksheet worksheet, FileContext context)
		{
			bool document = IsDocumentRequest(context);
			bool success = false;
			RegionsManager manager = worksheet.RegionsManager;
			if (document)
			{
				context.Id = worksheet.Params.Id;
				context.Revision = worksheet.Params.Revision;
				context.Mode = worksheet.Mode;
				context.Shortcut = worksheet.Params.Shortcut;
				context.MetaData = new Dictionary<string, WorksheetInfo>(worksheet.metaData);
				context.PageModel = new PageModel(worksheet.PageModel);
				context.PagesOptions = worksheet.pagesOptions;
				context.worksheetStatus = worksheet.Status.Value;
				context.WorksheetSize = worksheet.Size;
				worksheet.Status.Add(DocumentStatusValue.Saving);
			}
			else
			{
				manager = new RegionsManager();
				manager.Content.Objects.AddRange(worksheet.GetSelectedRegions());
				context.RegionsBounds = worksheet.GetRegionsBounds(true, int.MaxValue);
			}
			try
			{
				foreach (IPluginSaveFileTypes plugin in GetPlugins<IPluginSaveFileTypes>())
				{
					if (IsHandled(plugin, context.Extension, FileBehavior.Save) && plugin.SaveFileType(stream, manager, context))
					{
						success = true;
						break;
					}
				}
				if (!success)
					context.RaiseError(string.Format("The file \"{0}\" cannot be saved in this format.", Path.GetFileName(context.FileName)));
				else if (document)
				{
					worksheet.Params.Revision = context.Revision;
					worksheet.History.MarkAsSaved();
				}
			}
			catch (Exception e)
			{
				success = false;
				context.RaiseError(e.Message);
			}
			finally
			{
				if (document)
					worksheet.Status.Remove(DocumentStatusValue.Saving);
			}
			context.UpdateStatus(worksheet, success);
			return success;
		}

		#endregion

		#region Helpers

		private static IEnumerable<T> GetPlugins<T>() where T : class
		{
			foreach (PluginInfo info in GlobalProfile.Plugins.ToArray())
			{
				T plugin = info.Plugin as T;
				if (info.Enabled && plugin != null)
					yield return plugin;
			}
		}

		private static bool IsHandled(IPluginHandleFileTypes plugin, string extension, FileBehavior behavior)
		{
			foreach (FileType fileType in plugin.FileTypesHandled)
			{
				if ((fileType.Behavior & behavior) != behavior)
					continue;
				foreach (string item in fileType.Extensions)
				{
					if (string.Equals(item, extension, StringComparison.OrdinalIgnoreCase))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A request with the settings section stands for the whole document.
		/// </summary>
		private static bool IsDocumentRequest(FileContext context)
		{
			return (context.RequestType & FileRequestType.Other) == FileRequestType.Other;
		}

		/// <summary>
		/// Runs an asynchronous open; a failure that escapes it is reported through the context.
		/// </summary>
		private static void StartThread(ThreadStart action, Worksheet worksheet, FileContext context)
		{
			Thread thread = new Thread(() =>
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					context.RaiseError(e.Message);
					context.UpdateStatus(worksheet, false);
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		#endregion
	}
}
