/*
 * Brings the game's patchable data files up to date at startup and picks where each file is read
 * from afterwards. Two version sets share one lock: the vanilla set built into Resources and the
 * working set that lookups consult. Initialise runs as a coroutine in phases. It loads the vanilla
 * and local sets, polls the server configuration and compares set ids. If the server is newer, it
 * downloads and saves each changed file, saves the server set as the new local set, deletes stale
 * files and promotes the server set. Patchable.File then reads a file from Resources when its
 * working version equals its vanilla version, and otherwise from the download store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

namespace Patchable
{
	public class System
	{
		/// <summary>
		/// Loaded in phase 1 and overwritten with the server versions in phase 3b, so the next run
		/// starts from the last fully promoted set.
		/// </summary>
		public const string LocalVersionsFilename = "localVersions.json";
		/// <summary>
		/// Resources path without extension, as Resources.Load expects; LoadVanillaFileSet reads
		/// the built-in version set from it.
		/// </summary>
		public const string VanillaVersionsResourceName = "Patchables/vanillaVersions";
		/// <summary>
		/// Written only by the optional phase 4 at the end of Initialise.
		/// </summary>
		public const string VanillaVersionsFilename = "vanillaVersions.json";

		////////////////////////////////////////////////////////////////////////
		/* Status */
		public enum Status
		{
			/// <summary>
			/// Initialise sets initialising on entry and assigns its final result value only at its
			/// DONE label.
			/// </summary>
			uninitialised = 0,
			initialising,
			aborted,
			/// <summary>
			/// Set when any single wait inside Initialise passes its own Timeout-second deadline.
			/// </summary>
			timedOut,
			upToDate,
			/// <summary>
			/// Stays the final status when the server set is newer but a download, a file save or
			/// the local versions save did not succeed.
			/// </summary>
			outOfDate,
		};

		////////////////////////////////////////////////////////////////////////
		/* useful Patchables data */

		private static object[] m_mutex = new object[0];

		/// <summary>
		/// Written by the status property under m_mutex, like every other static field below.
		/// </summary>
		private static Status m_status = Status.uninitialised;

		/// <summary>
		/// Polled after each yield in Initialise; setting it from outside stops the update at the
		/// next frame, and DONE clears it so the next run is not aborted at once.
		/// </summary>
		private static bool m_abortUpdatePatchables = false;

		/// <summary>
		/// Checked only after the awaited load and save coroutines; the polling loops use a local
		/// deadline instead, and DONE clears this flag.
		/// </summary>
		private static bool m_timedOut = false;

		/// <summary>
		/// Seconds allowed for each individual wait; every wait restarts its deadline, so a whole
		/// update can run far longer than this.
		/// </summary>
		private static float m_timeout = 30.0f;

		/// <summary>
		/// Set currently in effect: GetVersionNumber and Patchable.File read it, and Initialise
		/// replaces it in phase 1, on promotion and on abort or timeout.
		/// </summary>
		private static FileSet m_workingFileSet = new FileSet();

		/// <summary>
		/// Replaced by LoadVanillaFileSet; an empty FileSet is stored when the resource is missing
		/// or fails to parse.
		/// </summary>
		private static FileSet m_vanillaFileSet = new FileSet();

		////////////////////////////////////////////////////////////////////////
		/* public PatchableSystem static methods */

		/*! @brief Notification event that Patchable file have been updated. Subscribe to this event, as needed */
		public static event Action OnPatchablesUpdated;

		/*! @brief for yielding (used in coroutines) */
		public static YieldInstruction WaitForIt()
		{
			// Every polling loop yields this, so each resumes once per frame and checks abort and
			// its deadline once per frame.
			return new WaitForEndOfFrame();
		}

		/*! @brief Patchables Initialisation status, access must be thread safe */
		public static Status status
		{
			get
			{
				Status tmp = Status.uninitialised;
				// All static fields share this one lock object, so reads and writes through these
				// properties are serialised with each other.
				lock (m_mutex)
				{
					tmp = m_status;
				}
				return tmp;
			}
			set
			{
				lock (m_mutex)
				{
					m_status = value;
				}
			}
		}

		/*! @brief Patchables abort updating flag, access must be thread safe */
		public static bool AbortUpdatePatchables
		{
			get
			{
				bool result = false;
				lock (m_mutex)
				{
					result = m_abortUpdatePatchables;
				}
				return result;
			}
			set
			{
				lock (m_mutex)
				{
					m_abortUpdatePatchables = value;
				}
			}
		}

		/*! @brief Patchables Initialisation timedOut flag, access must be thread safe */
		public static bool TimedOut
		{
			get
			{
				bool result = false;
				lock (m_mutex)
				{
					result = m_timedOut;
				}
				return result;
			}
			set
			{
				lock (m_mutex)
				{
					m_timedOut = value;
				}
			}
		}

		/*! Timeout in seconds, access must be thread safe */
		public static float Timeout
		{
			get
			{
				float result = 0.0f;
				lock (m_mutex)
				{
					result = m_timeout;
				}
				return result;
			}
			set
			{
				lock (m_mutex)
				{
					m_timeout = value;
				}
			}
		}

		/*! @brief Patchables FileSet working data */
		private static FileSet WorkingFileSet
		{
			get
			{
				FileSet result = null;
				lock (m_mutex)
				{
					result = m_workingFileSet;
				}
				return result;
			}
			set
			{
				lock (m_mutex)
				{
					m_workingFileSet = value;
					// Mirrors the new set id into the analytics helper, using 0 for a null set.
					GameAnalytics.GAHelpers.PatchablesFileSetId = (int)(m_workingFileSet != null ? m_workingFileSet.fileSetId : 0);
				}
			}
		}

		/*! @brief Patchables FileSet id */
		public static long fileSetId
		{
			get
			{
				FileSet fileSet = null;
				lock (m_mutex)
				{
					fileSet = m_workingFileSet;
				}
				// The reference is copied under the lock and read outside it; a null set reports
				// id 0.
				return fileSet != null ? fileSet.fileSetId : 0L;
			}
		}

		/*! @brief Patchables FileSet vanilla fileset data */
		private static FileSet VanillaFileSet
		{
			get
			{
				FileSet result = null;
				lock (m_mutex)
				{
					result = m_vanillaFileSet;
				}
				return result;
			}
			set
			{
				lock (m_mutex)
				{
					m_vanillaFileSet = value;
				}
			}
		}

		/* public PatchableSystem static methods */
		////////////////////////////////////////////////////////////////////////

		/*! @brief Initialise the patchables system */
		public static IEnumerator Initialise(MonoBehaviour caller)
		{
			// Reset so that only failures from this run decide whether phase 4 saves the vanilla
			// versions.
			TestScript.BuildVanillaVersions.result = TestScript.ResultCode.Success;

			status = Status.initialising;

			Status resultStatus = Status.uninitialised;
			bool notifyUpdated = false;

			// load up the Vanilla file set
			LoadVanillaFileSet();
			// Holds the last committed set, which ABORT and TIMEOUT restore as the working set; it
			// starts as vanilla and advances after phase 1 and after promotion.
			FileSet abortFileSet = VanillaFileSet; // the base line abort - will be replaced after local versions load

			//////////////////////////////////////////////////////////////////////////////
			// Phase 1) Load local versions file
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 1) Load local versions file");
			// The extension wrapper exposes the coroutine to wait on and the FileSet it produced
			// in Value.
			var loadLocalVersions = caller.StartCoroutine<FileSet>(FileSet.LoadFileSetAsync(LocalVersionsFilename));
			yield return loadLocalVersions.coroutine;
			if (AbortUpdatePatchables)
			{
				goto ABORT;
			}
			if (TimedOut)
			{
				goto TIMEOUT;
			}

			// The local set is used only if its id is strictly greater, e.g. local 5 and vanilla 7
			// selects vanilla, and equal ids also select vanilla.
			FileSet localVersions = (loadLocalVersions.Value.fileSetId > VanillaFileSet.fileSetId) ? loadLocalVersions.Value : VanillaFileSet; // make sure we never use a LocalVersions.json that is older than the VanillaVersions.json
			WorkingFileSet = localVersions;
			abortFileSet = localVersions;

			//////////////////////////////////////////////////////////////////////////////
			// Phase 2) Downloaded server versions file using NetGaeConfigManager
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 2) Download server versions file using NetGaeConfigManager");
			NetGaeConfigManager.NetGAConfig netGaeGameConfig = null;

			bool downloadServerVersionsOK = true;

			// Deadline for this polling loop, measured in real time so it is unaffected by time
			// scaling.
			float timeout = Time.realtimeSinceStartup + Timeout;
			do
			{
				// A null configuration means it is not available yet, so the loop keeps polling
				// once per frame until it appears, the deadline passes or an abort is requested.
				if (NetGaeAssetsManager.Instance != null)
				{
					netGaeGameConfig = NetGaeConfigManager.Instance.GetGameAssetConfiguration();
				}

				yield return WaitForIt();
				if (AbortUpdatePatchables)
				{
					goto ABORT;
				}
				if (Time.realtimeSinceStartup > timeout)
				{
					goto TIMEOUT;
				}
			} while (netGaeGameConfig == null);
			if (!downloadServerVersionsOK)
			{
				TestScript.BuildVanillaVersions.result = TestScript.ResultCode.ErrorBuildVanillaVersionsFailedDownloadServerVersions;
			}

			if (downloadServerVersionsOK)
			{
				//////////////////////////////////////////////////////////////////////////////
				// manufacture a server version FileSet from netGaeGameConfig
				FileSet serverVersions = new FileSet(netGaeGameConfig);

				//////////////////////////////////////////////////////////////////////////////
				// Phase 3) Compare local and server versions
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 3) Compare local and server versions, localVersions.fileSetId {0}, serverVersions.fileSetId {1}", localVersions.fileSetId, serverVersions.fileSetId);
				// Equal or newer local ids count as current, e.g. local 12 and server 12 gives
				// upToDate with no downloads, while server 13 gives outOfDate.
				resultStatus = localVersions.fileSetId >= serverVersions.fileSetId ? Status.upToDate : Status.outOfDate;
				if (resultStatus == Status.outOfDate)
				{
					bool downloadedSuccessfully = true;

					//////////////////////////////////////////////////////////////////////////////
					// Phase 3a) Download any left overs (files that we didn't previously successfully save to local disk)
					foreach (KeyValuePair<string, long> kvp in serverVersions)
					{
						DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 3a) Compare for {0} local = {1} server = {2}", kvp.Key, localVersions.GetVersionNumber(kvp.Key), kvp.Value);
						if (localVersions.GetVersionNumber(kvp.Key) != kvp.Value)
						{
							// download the content...
							var dirname = global::System.IO.Path.GetDirectoryName(kvp.Key);
							var assetname = global::System.IO.Path.GetFileName(kvp.Key);
							// The server request API takes an int version, so the long version is
							// narrowed here.
							int version = (int)kvp.Value;

							DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 3a) RequestGameAssetDataFromServer {0} {1} {2}", dirname, assetname, version);
							// The request only starts the download; the loop below polls
							// CheckGameAssetFileExist each frame until it returns an asset flagged
							// ValidDownload.
							NetGaeAssetsManager.Instance.RequestGameAssetDataFromServer(dirname, assetname, version);

							var gameAsset = default(NetGaeAssetsManager.NetGaeGameAsset);

							bool downloadComplete = false;

							timeout = Time.realtimeSinceStartup + Timeout;
							do
							{
								gameAsset = NetGaeAssetsManager.Instance.CheckGameAssetFileExist(dirname, assetname, version);
								downloadComplete = gameAsset != null && gameAsset.ValidDownload;

								yield return WaitForIt();
								if (AbortUpdatePatchables)
								{
									goto ABORT;
								}
								if (Time.realtimeSinceStartup > timeout)
								{
									goto TIMEOUT;
								}
							} while (!downloadComplete);

							DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 3a) RequestGameAssetDataFromServer COMPLETE {0} {1} {2} downloadedSuccessfully = {3}", dirname, assetname, version, downloadedSuccessfully);

							if (downloadedSuccessfully)
							{
								//////////////////////////////////////////////////////////////////////////////
								// 3a) save all files downloaded from the server to the local file store
								SaveDataAsync saveDataAsync = new SaveDataAsync(mountPoint.downloadData, 0, GetDirectoryName(kvp.Key), GetFileName(kvp.Key, kvp.Value), gameAsset.AssetData);

								timeout = Time.realtimeSinceStartup + Timeout;
								while(!saveDataAsync.Finished())
								{
									yield return WaitForIt();
									if (AbortUpdatePatchables)
									{
										goto ABORT;
									}
									if (Time.realtimeSinceStartup > timeout)
									{
										goto TIMEOUT;
									}
								}

								// A failed save stops further downloads through break, which skips
								// promotion; files saved earlier stay on disk, status stays
								// outOfDate and the working set stays the local one.
								if(!saveDataAsync.success)
								{
									TestScript.BuildVanillaVersions.result = TestScript.ResultCode.ErrorBuildVanillaVersionsFailedSaveVersion;
									downloadedSuccessfully = false;
									Debug.LogErrorFormat("Patchables.File.Initialise - failed to save downloaded file ('{0}.{1}') to local filstore.", kvp.Key, kvp.Value.ToString());
									break;
								}
							}
							else
							{
								Debug.LogErrorFormat("Patchables.File.Initialise - failed to downloaded file ('{0}.{1}') from server.", kvp.Key, kvp.Value.ToString());
								break;
							}
						}
						// Lets an abort take effect between entries even when an entry needed no
						// download.
						if (AbortUpdatePatchables)
						{
							goto ABORT;
						}
					}


					//////////////////////////////////////////////////////////////////////////
					// Phase 3b) if all files downloaded successfully, save the new local file sets (i.e. the server versions)
					if (downloadedSuccessfully)
					{
						DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "3b) promote the server versions to be the new local versions");
						// The new version list is saved before any old file is deleted, so stale
						// files are removed only after the new list is stored.
						var saveServerVersions = caller.StartCoroutine<bool>(FileSet.SaveFileSetAsync(LocalVersionsFilename, serverVersions));
						yield return saveServerVersions.coroutine;
						if (AbortUpdatePatchables)
						{
							goto ABORT;
						}
						if (TimedOut)
						{
							goto TIMEOUT;
						}

						// if we saved the files ok...
						if (saveServerVersions.Value)
						{
							//////////////////////////////////////////////////////////////////////////
							// Phase 3c) Delete any all files from the filestore that are no longer referenced by (new) local versions
							DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "3c) Delete any all files from the filestore that are not longer referenced by (new) local versions");
							// Walks the previous local entries and deletes each stored file whose
							// version the server set no longer uses, e.g. local a at version 3 and
							// server a at version 4 deletes a.3.
							foreach (KeyValuePair<string, long> kvp in localVersions)
							{
								DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 3c) Compare for {0} local = {1} server = {2}", kvp.Key, kvp.Value, serverVersions.GetVersionNumber(kvp.Key));
								if (serverVersions.GetVersionNumber(kvp.Key) != kvp.Value)
								{
									// delete the old file...
									DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Phase 3c) DeleteFileSetAsync for {0} local = {1} server = {2}", kvp.Key, kvp.Value, serverVersions.GetVersionNumber(kvp.Key));
									DeleteDataAsync deleteDataAsync = new DeleteDataAsync(mountPoint.downloadData, 0, GetDirectoryName(kvp.Key), GetFileName(kvp.Key, kvp.Value));

									timeout = Time.realtimeSinceStartup + Timeout;
									while (!deleteDataAsync.Finished())
									{
										yield return WaitForIt();
										if (AbortUpdatePatchables)
										{
											goto ABORT;
										}
										if (Time.realtimeSinceStartup > timeout)
										{
											goto TIMEOUT;
										}
									}
								}
								if (AbortUpdatePatchables)
								{
									goto ABORT;
								}
							}

							// migrate the serverVersions into the workingfile set
							{
								// From here version lookups use the server set, and any later
								// abort or timeout falls back to it rather than to the old local
								// set.
								WorkingFileSet = serverVersions;
								abortFileSet = serverVersions;
								resultStatus = Status.upToDate;
								// The event is raised only at DONE, after the final status has
								// been stored.
								notifyUpdated = true;
							}
						}
					}
				}
			}

			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "ENFORCED WAIT BEGIN");
			// Keeps the update running at least one second of real time; only an abort ends this
			// wait early, as it has no deadline.
			float startTime = Time.realtimeSinceStartup;
			float waitTime = 1.0f;
			do
			{
				yield return WaitForIt();
				if (AbortUpdatePatchables)
				{
					goto ABORT;
				}
			} while (Time.realtimeSinceStartup - startTime < waitTime);
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "ENFORCED WAIT END");

			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "saveVanillaVersions = {0} result = {1}", TestScript.BuildVanillaVersions.saveVanillaVersions, TestScript.BuildVanillaVersions.result.ToString());
			// Phase 4 runs only when the test flag asks for it and no failure was recorded in this
			// run.
			if (TestScript.BuildVanillaVersions.saveVanillaVersions && TestScript.BuildVanillaVersions.result == TestScript.ResultCode.Success)
			{
				//////////////////////////////////////////////////////////////////////////////
				// Optional Phase 4) Save WorkingFileSet versions to disk as Vanilla fileset
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Save WorkingFileSet versions to disk as Vanilla fileset");
				var saveVanillaVersions = caller.StartCoroutine<bool>(FileSet.SaveFileSetAsync(VanillaVersionsFilename, WorkingFileSet));
				yield return saveVanillaVersions.coroutine;
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Save Vanilla COMPLETE - result = {0}", saveVanillaVersions.Value);

				if (!saveVanillaVersions.Value)
				{
					TestScript.BuildVanillaVersions.result = TestScript.ResultCode.ErrorBuildVanillaVersionsFailedSaveVanillaVersions;
				}
			}
			goto DONE;

			// Abort discards any uncommitted progress by restoring the last committed set.
			ABORT:
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Patchables.File.Initialise - ABORTED");
			resultStatus = Status.aborted;
			WorkingFileSet = abortFileSet;
			goto DONE;

			// Falls through to DONE after restoring the last committed set, the same as ABORT.
			TIMEOUT:
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "Patchables.File.Initialise - TIMEOUT");
			resultStatus = Status.timedOut;
			WorkingFileSet = abortFileSet;

			DONE:
			AbortUpdatePatchables = false;
			TimedOut = false;
			status = resultStatus;
			// Subscribers are told only when the server set was promoted in this run.
			if (notifyUpdated && OnPatchablesUpdated != null)
			{
				OnPatchablesUpdated();
			}
		}


		/* Initialise must be executed and return */
		////////////////////////////////////////////////////////////////////////

		/*!
			 @brief Load the Vanilla FileSet
		*/
		private static void LoadVanillaFileSet()
		{
			FileSet fileSet = null;

			// The resource holds JSON, which Newtonsoft.Json deserializes into a FileSet; any
			// exception is logged and treated like a missing resource.
			TextAsset ta = Resources.Load(VanillaVersionsResourceName, typeof(TextAsset)) as TextAsset;
			if (ta != null)
			{
				try
				{
					string json = ta.text;
					if (!string.IsNullOrEmpty(json))
					{
						using(global::System.IO.StringReader sr = new global::System.IO.StringReader(json))
						{
							Newtonsoft.Json.JsonSerializer jsonSerializer = new Newtonsoft.Json.JsonSerializer();
							fileSet = (FileSet)jsonSerializer.Deserialize(sr, typeof(FileSet));
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					fileSet = null;
				}
			}
			// Storing an empty set instead of null keeps GetVanillaVersionNumber and the id
			// comparison in Initialise from dereferencing null.
			if (fileSet == null)
			{
				fileSet = new FileSet();
			}

			VanillaFileSet = fileSet;
		}

		/*! @brief Patchables root dir */
		public static string PatchableRootDir
		{
			get
			{
				return "Patchables";
			}
		}

		/*! @brief Derive a directory name from the given path */
		public static string GetDirectoryName(string path)
		{
			// A path without a directory, e.g. strings.json, yields just the Patchables root.
			var dir = global::System.IO.Path.Combine(PatchableRootDir, global::System.IO.Path.GetDirectoryName(path));
			return dir;
		}

		/*! @brief Derive a file name from the given path and an optional version number */
		public static string GetFileName(string path, long? versionNum = null)
		{
			string filename = null;
			if (versionNum != null)
			{
				// Appends the version to the bare file name, e.g. ui/strings.json with version 4
				// gives strings.json.4.
				filename = String.Format("{0}.{1}", global::System.IO.Path.GetFileName(path), versionNum.ToString());
			}
			else
			{
				filename = global::System.IO.Path.GetFileName(path);
			}
			return filename;
		}

		/*! @brief Get version number of the Vanilla file */
		internal static long GetVanillaVersionNumber(string filename)
		{
			return VanillaFileSet.GetVersionNumber(filename);
		}

		/*! @brief Get version number of the working file */
		internal static long GetVersionNumber(string filename)
		{
			return WorkingFileSet.GetVersionNumber(filename);
		}
	}

	/// <summary>
	/// Reads a patchable text file from whichever place holds its version in effect.
	/// </summary>
	public class File
	{
		/// <summary>
		/// Coroutine whose last yielded item is the file text, or null when nothing was loaded; the
		/// items before it are frame waits.
		/// </summary>
		internal static IEnumerator ReadAllText(string filename)
		{
			string fileContents = null;
			long vanillaVersionNum;
			long versionNum;
			bool isVanillaVersion = IsVanillaVersion(filename, out vanillaVersionNum, out versionNum);
			if (isVanillaVersion)
			{
				// read loal from Resources file
				var ta = Resources.Load(global::System.IO.Path.ChangeExtension(filename, null), typeof(TextAsset)) as TextAsset;
				if (ta != null)
				{
					fileContents = ta.text; // save the text as the yield value
				}
			}
			else
			{
				// read from patchable filestore
				LoadDataAsync loadDataAsync = new LoadDataAsync(mountPoint.downloadData, 0, Patchable.System.GetDirectoryName(filename), Patchable.System.GetFileName(filename, versionNum));

				// This wait checks neither the abort flag nor a timeout, so it lasts until the
				// load finishes.
				while (!loadDataAsync.Finished())
				{
					yield return Patchable.System.WaitForIt();
				}

				fileContents = loadDataAsync.data;
			}

			yield return fileContents;
		}

		/*! @brief check of the given file is (locally) vanilla */
		internal static bool IsVanillaVersion(string filename)
		{
			long vanillaVersionNum;
			long versionNum;
			var result = IsVanillaVersion(filename, out vanillaVersionNum, out versionNum);
			return result;
		}

		/// <summary>
		/// A file counts as vanilla when its working version equals its built-in version, e.g. both
		/// 3 reads from Resources, while working 5 reads strings.json.5 from the download store.
		/// </summary>
		private static bool IsVanillaVersion(string filename, out long vanillaVersionNum, out long versionNum)
		{
			vanillaVersionNum = Patchable.System.GetVanillaVersionNumber(filename);
			versionNum = Patchable.System.GetVersionNumber(filename);

			return versionNum == vanillaVersionNum;
		}
	}
}
