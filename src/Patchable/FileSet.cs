/*
 * Holds the versions of the files that make up a patch set, keyed by "directory/filename",
 * together with a set id. A set is built either from a game config or from JSON, and
 * GetVersionNumber reports 0 for any file not in the set. The two coroutines read and write the
 * JSON through LoadDataAsync and SaveDataAsync. Both poll every frame and give up when aborted or
 * when System.Timeout elapses, and each yields its result as its final value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using Photon;
using UnityEngine;

namespace Patchable
{
	/// <summary>
	/// This contains what should/could be on the patching server for a fileset
	/// (usually the same as the content-set) - typically including asset bundles,
	/// raw assets, and not including non-asset files like database files.
	/// </summary>
	[JsonObject]
	public class FileSet : IEnumerable
	{
		/// <summary>
		/// Backing field for fileSetId. It reaches the JSON through that public property, because
		/// the class is opt-out.
		/// </summary>
		long m_fileSetId;
		/// <summary>
		/// Marked so the private dictionary is serialized. The ordinal comparer makes keys
		/// case-sensitive.
		/// </summary>
		[JsonProperty]
		Dictionary<string,long/*version number*/> m_fileset = new Dictionary<string,long> (StringComparer.Ordinal);

		public FileSet() : this(null) {}
		/// <summary>
		/// A null config leaves an empty set with id 0. Keys join DirectoryName and FileName with
		/// "/", for example "Audio/music.bank", and a repeated key keeps the last version.
		/// </summary>
		public FileSet(NetGaeConfigManager.NetGAConfig netGaeGameConfig)
		{
			if (netGaeGameConfig != null) {
				fileSetId = netGaeGameConfig.Version;
                foreach (var gameAsset in netGaeGameConfig.GameAssets) {
                    m_fileset[string.Format ("{0}/{1}", gameAsset.DirectoryName, gameAsset.FileName)] = gameAsset.Version;
                }
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{            
			// Yields KeyValuePair<string,long> entries, boxed as object.
			return m_fileset.GetEnumerator();
		}

		public long fileSetId {
			get { return m_fileSetId; }
			set { m_fileSetId = value; }
		}

		internal long GetVersionNumber(string filename)
		{
			long version;
			// A file that is not in the set reports version 0.
			if (!m_fileset.TryGetValue(filename, out version))
			  version = 0;
			return version;
		}
		
		/// <summary>
		/// The final yielded value is always a FileSet, never null. An abort, a timeout, empty
		/// contents or a parse exception all fall back to a new empty set. A timeout also sets
		/// System.TimedOut.
		/// </summary>
		internal static IEnumerator LoadFileSetAsync(string path)
		{
			string directory = System.GetDirectoryName(path);
			string filename = System.GetFileName(path);

			FileSet fileSet = null;

			LoadDataAsync loadFileSetAsync = new LoadDataAsync(mountPoint.downloadData, 0 , directory, filename);

			bool aborted = false;
			float abortTimeout = (Time.realtimeSinceStartup) + System.Timeout;
			while (!loadFileSetAsync.Finished())
			{
				yield return System.WaitForIt();
				if (System.AbortUpdatePatchables)
				{
					aborted = true;
					break;
				}
				if(Time.realtimeSinceStartup > abortTimeout)
				{
					System.TimedOut = true;
					aborted = true;
					break;
				}
			}

			if (!aborted)
			{
				try
				{
					string fileContents = loadFileSetAsync.data;

					if (!string.IsNullOrEmpty(fileContents))
					{
						// Every line of the file is logged only when the Patchables log group is
						// active.
						if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.Patchables))
						{
							DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "LoadFileSetAsync - fileContents valid");

							string[] lines = fileContents.Split(new string[]{ "\r\n","\n" }, StringSplitOptions.None);
							int lineNum = 1;
							foreach (string line in lines)
							{
								DebugHelpers.LogFormat(DebugHelpers.LogGroup.Console, "{0}:  {1}", lineNum++, line);
							}
						}

						using (StringReader fileContentReader = new StringReader(fileContents))
						{
							JsonSerializer serializer = new JsonSerializer();
							fileSet = (FileSet) serializer.Deserialize (fileContentReader, typeof(FileSet));
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException (e);
					fileSet = null;
				}
			}

			if(fileSet == null)
			{
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.Patchables, "LoadFileSetAsync - fileset could not be loaded - default to empty, version 0 fileset");
                fileSet = new FileSet();
			}

			yield return fileSet;
		}

		/// <summary>
		/// The final yielded value is a bool. It is true only when the save finished without an
		/// abort or timeout and SaveDataAsync reported success. A failure logs a warning.
		/// </summary>
		internal static IEnumerator SaveFileSetAsync(string path, FileSet fileset)
		{
		    bool success = false;

		    string directory = System.GetDirectoryName(path);
		    string filename = System.GetFileName(path);

		    using (StringWriter sw = new StringWriter())
		    {
		        //use Newtonsoft's JsonTextWriter so that we can version the output file if necessary
		        JsonTextWriter jsonLevelWriter = new JsonTextWriter(sw);
		        JsonSerializerSettings JSSettings = new JsonSerializerSettings();
		        jsonLevelWriter.Formatting = Formatting.Indented;
		        JsonSerializer serializer = JsonSerializer.Create(JSSettings);
		        serializer.Serialize(jsonLevelWriter, fileset);

				SaveDataAsync saveDataAsync = new SaveDataAsync(mountPoint.downloadData, 0, directory, filename, sw.ToString());

				bool aborted = false;
				float abortTimeout = (Time.realtimeSinceStartup) + System.Timeout;
		        while (!saveDataAsync.Finished())
		        {
		            yield return System.WaitForIt();
					if (System.AbortUpdatePatchables)
		            {
		                aborted = true;
		                break;
		            }
		            if (Time.realtimeSinceStartup > abortTimeout)
		            {
						System.TimedOut = true;
		                aborted = true;
		                break;
		            }
		        }
				if (!aborted)
				{
					success = saveDataAsync.success;
				}
		    }

		    if (!success)
		    {
		        Debug.LogWarning("SaveProfile failed.");
		    }

		    yield return success;
		}
	}
}
