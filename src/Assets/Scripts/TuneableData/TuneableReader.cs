/*
 * Parses JSON tuning files into nested Dictionary<string, object> and List<object> trees, and
 * keeps a static cache of the parsed results. The files are stored base64-encoded under a
 * Resources folder. A reader instance holds the container stacks for one document, so each file
 * and each included file gets a fresh TuneableReader. JsonTextReader tokens drive ReadToken, which
 * opens and closes containers and stores values through InsertValue. A string under the key
 * "#include" instead loads another file and merges it into the object being built. Until
 * PreCacheAllTuneableFiles finishes, ReadFile parses straight from Resources; after that it serves
 * only cached entries.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using Patchable;
using ExtensionMethods;

namespace Assets.Scripts.TuneableData
{
    internal class TuneableReader
    {
        /// <summary>
        /// Serves as the Resources subfolder for synchronous loads and as the path prefix for
        /// Patchable.File.ReadAllText. ".json" is appended only for the latter.
        /// </summary>
        private const string c_tuneableFileFolder = "TuneableFiles";

        /// <summary>
        /// Only the coroutine paths need the caller: PreCacheTuneableFile and includes in
        /// ReadTunableAsync start nested coroutines on it. Synchronous ReadFile works without one.
        /// </summary>
        public TuneableReader(MonoBehaviour caller = null)
        {
            m_caller = caller;
        }

        // ---- Caching functionality ----
        #region CACHING
        private static Dictionary<string, Dictionary<string, object>> m_cachedTuneableFiles = new Dictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
        /// <summary>
        /// Used only as the lock target for the ready and valid flags.
        /// </summary>
        private static object[] m_cachedTuneableFilesMutex = new object[0];

        // Invalidate the cache when the patchables are updated
        private static CacheInvalidator m_cacheInvalidator = new CacheInvalidator();
        /// <summary>
        /// Exists only for its static constructor. Initializing m_cacheInvalidator among
        /// TuneableReader's static fields makes that constructor run, subscribing once to the
        /// patchables update event.
        /// </summary>
        private class CacheInvalidator
        {
            private static Action cpl;

            static CacheInvalidator()
            {
                Patchable.System.OnPatchablesUpdated += () =>
                {
                    // Only the valid flag is cleared. The ready flag and the cached entries stay
                    // in use until PreCacheAllTuneableFiles runs again and rebuilds them.
                    lock (m_cachedTuneableFilesMutex)
                    {
                        m_cachedTuneableFilesValid = false;
                    }
                };
            }
        }

        /// <summary>
        /// Rebuilds the cache only when it is invalid, either never built or flagged by a
        /// patchables update; otherwise it completes at once. Files are cached one at a time, and
        /// each routine finishes before the next starts.
        /// </summary>
        public static IEnumerator PreCacheAllTuneableFiles(MonoBehaviour caller)
        {
            bool invalidCache = false;
            lock (m_cachedTuneableFilesMutex)
            {
                if (m_cachedTuneableFilesValid == false)
                {
                    // Clearing ready first makes ReadFile fall back to synchronous Resources
                    // loading while the cache is emptied and refilled.
                    m_cachedTuneableFilesReady = false;
                    invalidCache = true;
                }
            }
            if (invalidCache)
            {
                m_cachedTuneableFiles.Clear();

                // The loaded assets only supply names. Their contents are read again through
                // Patchable.File.ReadAllText.
                UnityEngine.Object[] tunableAssets = Resources.LoadAll(c_tuneableFileFolder, typeof(TextAsset));
                for (int i = 0; i < tunableAssets.Length; ++i)
                {
                    // A file already cached as an include of an earlier file is skipped by the
                    // TryGetValue check in PreCacheTuneableFile.
                    TuneableReader tuneableReader = new TuneableReader(caller);
                    var routine = caller.StartCoroutine<Dictionary<string, object>>(tuneableReader.PreCacheTuneableFile(tunableAssets[i].name));
                    yield return routine.coroutine;
                }

                lock (m_cachedTuneableFilesMutex)
                {
                    m_cachedTuneableFilesReady = true;
                    // Both flags are set together, so ReadFile switches to cache lookups only
                    // after every file has been processed.
                    m_cachedTuneableFilesValid = true;
                }
            }
        }

        private static bool m_cachedTuneableFilesReady = false;
        private static bool m_cachedTuneableFilesValid = false;
        /// <summary>
        /// Returns the cached tree for filename, parsing and caching it first on a miss; the tree
        /// is yielded as the routine's last value. Requires a reader built with a caller.
        /// </summary>
        public IEnumerator PreCacheTuneableFile(string filename)
        {
            Dictionary<string, object> tuneable = null;
            if (m_cachedTuneableFiles.TryGetValue(filename, out tuneable) == false)
            {
                var readAllText = m_caller.StartCoroutine<string>(Patchable.File.ReadAllText(string.Format("{0}/{1}.json", c_tuneableFileFolder, filename)));
                yield return readAllText.coroutine;
                // The contents are base64 text wrapping ASCII JSON. Invalid base64 throws here and
                // ends the coroutine.
                var bytes = Convert.FromBase64String(readAllText.Value);
                string fileContents = Encoding.ASCII.GetString(bytes);
                
                if (!string.IsNullOrEmpty(fileContents))
                {
                    var readTunableAsync = m_caller.StartCoroutine<Dictionary<string, object>>(ReadTunableAsync(fileContents));
                    yield return readTunableAsync.coroutine;
                    tuneable = readTunableAsync.Value;
                }

                // A null result is stored too. Once the cache is ready, ReadFile finds the key and
                // logs the missing-file error instead of parsing again.
                m_cachedTuneableFiles.Add(filename, tuneable);
            }
            yield return tuneable;
        }
        #endregion //CACHING
        // ---- Caching functionality ----

        private void InsertValue(string propertyName, object value)
        {
            // The top of m_insertToArrayStack says whether the innermost open container is an
            // array (append, with propertyName ignored) or an object (set by key, overwriting any
            // earlier value). With nothing open, as when the root container starts, the value is
            // dropped.
            if (m_insertToArrayStack.Count > 0)
            {
                if (m_insertToArrayStack.Peek())
                {
                    if (m_arraysStack.Count > 0)
                    {
                        m_arraysStack.Peek().Add(value);
                    }
                }
                else
                {
                    if (m_objectsStack.Count > 0)
                    {
                        m_objectsStack.Peek()[propertyName] = value;
                    }
                }
            }
        }

        #region MERGE_INCLUDED

        /// <summary>
        /// Copies Dictionary&lt;string, object&gt; and List&lt;object&gt; nodes recursively and
        /// keeps the dictionary comparer. Any other value is returned as the same reference.
        /// Because of this, merged trees never share containers with an included tree, which may be
        /// a cache entry that later inserts would otherwise modify.
        /// </summary>
        private object DeepClone(object original)
        {
            object clone = original;
            Dictionary<string, object> objectOriginal = original as Dictionary<string, object>;
            if (objectOriginal != null)
            {
                Dictionary<string, object> objectClone = new Dictionary<string, object>(objectOriginal.Count, objectOriginal.Comparer);
                foreach (var pair in objectOriginal)
                {
                    objectClone.Add(pair.Key, DeepClone(pair.Value));
                }
                clone = objectClone;
            }
            else
            {
                List<object> arrayOriginal = original as List<object>;
                if (arrayOriginal != null)
                {
                    List<object> arrayClone = new List<object>(arrayOriginal.Count);
                    foreach (var item in arrayOriginal)
                    {
                        arrayClone.Add(DeepClone(item));
                    }
                    clone = arrayClone;
                }
            }
            return clone;
        }

        // Merges two arrays recursively
        private void MergeArrays(List<object> mergeInto, List<object> included)
        {
            // Merges by position. For example, mergeInto [1, 2, 3] with included [9] becomes [9,
            // 2, 3], and mergeInto [1] with included [9, 8] becomes [9, 8]. The count is taken
            // before the loop, so appended items are never merged into.
            int mergeIntoIndex = 0;
            int mergeIntoCount = mergeInto.Count;
            foreach (object includedValue in included)
            {
                if (mergeIntoIndex < mergeIntoCount)
                {
                    Dictionary<string, object> includedObject = includedValue as Dictionary<string, object>;
                    Dictionary<string, object> mergeIntoObject = mergeInto[mergeIntoIndex] as Dictionary<string, object>;

                    List<object> includedArray = includedValue as List<object>;
                    List<object> mergeIntoArray = mergeInto[mergeIntoIndex] as List<object>;

                    // Two objects or two arrays at the same position merge recursively. Any other
                    // pairing is replaced by a clone of the included value.
                    if (includedObject != null && mergeIntoObject != null)
                    {
                        MergeObjects(mergeIntoObject, includedObject);
                    }
                    else if (includedArray != null && mergeIntoArray != null)
                    {
                        MergeArrays(mergeIntoArray, includedArray);
                    }
                    else
                    {
                        mergeInto[mergeIntoIndex] = DeepClone(includedValue);
                    }
                }
                else
                {
                    mergeInto.Add(DeepClone(includedValue));
                }
                ++mergeIntoIndex;
            }
        }

        // Merges two objects recursively
        private void MergeObjects(Dictionary<string, object> mergeInto, Dictionary<string, object> included)
        {
            // Included keys win: matching objects and arrays merge recursively, other existing
            // values are replaced by clones, and new keys are added as clones. Keys found only in
            // mergeInto are kept.
            foreach (var pair in included)
            {
                if (mergeInto.ContainsKey(pair.Key))
                {
                    Dictionary<string, object> includedObject = pair.Value as Dictionary<string, object>;
                    Dictionary<string, object> mergeIntoObject = mergeInto[pair.Key] as Dictionary<string, object>;

                    List<object> mergeIntoArray = mergeInto[pair.Key] as List<object>;
                    List<object> includedArray = pair.Value as List<object>;

                    if (includedObject != null && mergeIntoObject != null)
                    {
                        MergeObjects(mergeIntoObject, includedObject);
                    }
                    else if (includedArray != null && mergeIntoArray != null)
                    {
                        MergeArrays(mergeIntoArray, includedArray);
                    }
                    else
                    {
                        mergeInto[pair.Key] = DeepClone(pair.Value);
                    }
                }
                else
                {
                    mergeInto.Add(pair.Key, DeepClone(pair.Value));
                }
            }
        }

        #endregion //MERGE_INCLUDED

        /// <summary>
        /// Before the cache is ready, this parses the asset from Resources using a path without
        /// extension, as Resources.Load expects. Afterwards it only consults the cache, so a file
        /// missing there gives null even if the asset exists. An error is logged whenever the
        /// result is null.
        /// </summary>
        public Dictionary<string, object> ReadFile(string filename)
        {
            Dictionary<string, object> tuneableRet = null;
            bool cachedTuneableFilesReady = false;
            lock (m_cachedTuneableFilesMutex)
            {
                cachedTuneableFilesReady = m_cachedTuneableFilesReady;
            }
            if (cachedTuneableFilesReady)
            {
                if (m_cachedTuneableFiles.TryGetValue(filename, out tuneableRet) == false)
                {
                    tuneableRet = null;
                }
            }
            else
            {
                TextAsset textAsset = (UnityEngine.TextAsset)Resources.Load(c_tuneableFileFolder + "/" + filename, typeof(TextAsset));
                if (textAsset != null && !string.IsNullOrEmpty(textAsset.text))
                {
                    var bytes = Convert.FromBase64String(textAsset.text);
                    string fileContents = Encoding.ASCII.GetString(bytes);
                    tuneableRet = ReadTunable(fileContents);
                }
            }

            if (tuneableRet == null)
            {
                Debug.LogError("TuneableReader.ReadFile - No tunables file for " + filename);
            }

            return tuneableRet;
        }

        /// <summary>
        /// Any exception while reading, such as a JSON syntax error, is logged and yields null
        /// rather than a partial tree.
        /// </summary>
        private Dictionary<string, object> ReadTunable(string json)
        {
            Dictionary<string, object> rootObject = null;
            if (!string.IsNullOrEmpty(json))
            {
                JsonTextReader reader = null;
                try
                {
                    reader = new JsonTextReader(new StringReader(json));

                    if (reader != null)
                    {
                        string key = string.Empty;
                        while (reader.Read())
                        {
                            // A string whose current key matches "#include" case-insensitively is
                            // not stored. Instead the named file is read by a fresh reader and
                            // merged into the innermost open object, so members written later in
                            // that object override it.
                            if (reader.TokenType == JsonToken.String && string.Compare(key, "#include", true) == 0)
                            {
                                TuneableReader tuneableReader = new TuneableReader();
                                Dictionary<string, object> included = tuneableReader.ReadFile(reader.Value.ToString());
                                MergeIncluded(included);
                            }
                            else
                            {
                                ReadToken(ref rootObject, reader, ref key);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    rootObject = null;
                }
            }            
            return rootObject;
        }

        /// <summary>
        /// Works like ReadTunable as a coroutine, but includes go through PreCacheTuneableFile, so
        /// included files get cached too. Only creating the reader is guarded; an error thrown by
        /// Read ends the coroutine.
        /// </summary>
        private IEnumerator ReadTunableAsync(string json)
        {
            Dictionary<string, object> rootObject = null;
            if (!string.IsNullOrEmpty(json))
            {
                JsonTextReader reader = null;
                try
                {
                    reader = new JsonTextReader(new StringReader(json));
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    reader = null;
                }

                if (reader != null)
                {
                    string key = string.Empty;
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.String && string.Compare(key, "#include", true) == 0)
                        {
                            // Without a caller no coroutine can start, so the include is skipped
                            // while the rest of the file is still parsed.
                            if (m_caller != null)
                            {
                                TuneableReader tuneableReader = new TuneableReader(m_caller);
                                var routine = m_caller.StartCoroutine<Dictionary<string, object>>(tuneableReader.PreCacheTuneableFile(reader.Value.ToString()));
                                yield return routine.coroutine;
                                Dictionary<string, object> included = routine.Value;
                                MergeIncluded(included);
                            }
                        }
                        else
                        {
                            ReadToken(ref rootObject, reader, ref key);
                        }
                    }
                }
            }
            yield return rootObject;
        }

        // Handles the individual json tokens read from the stream.
        private void ReadToken(ref Dictionary<string, object> rootObject, JsonTextReader reader, ref string key)
        {
            // Every start token pushes a container and a matching flag, and every end token pops
            // both. A property name is kept in key for the values that follow. Bytes, comments,
            // dates, constructors, raw and undefined tokens are ignored, and with Json.NET's
            // default settings date-shaped strings arrive as Date tokens.
            switch (reader.TokenType)
            {
                case JsonToken.Boolean:
                    InsertValue(key, reader.Value);
                    break;
                case JsonToken.Bytes:
                    break;
                case JsonToken.Comment:
                    break;
                case JsonToken.Date:
                    break;
                case JsonToken.EndArray:
                    m_insertToArrayStack.Pop();
                    m_arraysStack.Pop();
                    break;
                case JsonToken.EndConstructor:
                    break;
                case JsonToken.EndObject:
                    m_insertToArrayStack.Pop();
                    m_objectsStack.Pop();
                    break;
                case JsonToken.Float:
                    InsertValue(key, reader.Value);
                    break;
                case JsonToken.Integer:
                    InsertValue(key, reader.Value);
                    break;
                case JsonToken.None:
                    break;
                case JsonToken.Null:
                    InsertValue(key, reader.Value);
                    break;
                case JsonToken.PropertyName:
                    key = reader.Value.ToString();
                    break;
                case JsonToken.Raw:
                    break;
                case JsonToken.StartArray:
                    // A new array always replaces an earlier value under the same key.
                    List<object> newArray = new List<object>();
                    InsertValue(key, newArray);
                    m_arraysStack.Push(newArray);
                    m_insertToArrayStack.Push(true);
                    break;
                case JsonToken.StartConstructor:
                    break;
                case JsonToken.StartObject:
                    Dictionary<string, object> newObject = null;
                    Dictionary<string, object> existingObject = null;

                    object existingObjectValue;

                    // Inside an object, if the key already holds an object, for example from an
                    // earlier #include merge, it is reused so the new members merge into it.
                    if (m_insertToArrayStack.Count > 0 && !m_insertToArrayStack.Peek())
                    {
                        if (m_objectsStack.Count > 0)
                        {
                            if (m_objectsStack.Peek().TryGetValue(key, out existingObjectValue))
                            {
                                existingObject = existingObjectValue as Dictionary<string, object>;
                            }
                        }
                    }

                    if (existingObject != null)
                    {
                        newObject = existingObject;
                    }
                    else
                    {
                        newObject = new Dictionary<string, object>();
                        InsertValue(key, newObject);
                    }

                    m_objectsStack.Push(newObject);
                    m_insertToArrayStack.Push(false);

                    // The first object opened becomes the root. If the top level is an array, that
                    // is its first object element, and the array itself is not returned.
                    if (rootObject == null)
                    {
                        rootObject = newObject;
                    }
                    break;
                case JsonToken.String:                    
                    InsertValue(key, reader.Value);
                    break;
                case JsonToken.Undefined:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A null include, or one met while no object is open, is ignored.
        /// </summary>
        private void MergeIncluded(Dictionary<string, object> included)
        {
            if (included != null)
            {
                if (m_objectsStack.Count > 0)
                {
                    Dictionary<string, object> existingObjectValue = m_objectsStack.Peek();
                    MergeObjects(existingObjectValue, included);
                }
            }
        }
               
        private MonoBehaviour m_caller;

        /// <summary>
        /// Open containers from outermost to innermost. m_insertToArrayStack holds one flag per
        /// open container of either kind (true for arrays), and that flag picks which stack
        /// InsertValue writes to.
        /// </summary>
        private Stack<Dictionary<string, object>> m_objectsStack = new Stack<Dictionary<string, object>>();
        private Stack<List<object>> m_arraysStack = new Stack<List<object>>();
        private Stack<bool> m_insertToArrayStack = new Stack<bool>();
    }
}
