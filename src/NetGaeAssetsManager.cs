/*
 * Keeps a list of versioned game-asset entries and fetches their listing and contents from a web
 * server by HTTP GET with JSON replies. GetGameAssetsList fetches a directory's listing, and
 * OnGameAssetsCallbackHandler merges each row into m_gaTuneableConfig, creating entries it lacks.
 * RequestGameAssetDataFromServer makes or reuses an entry, marks it not yet valid and starts a
 * download whose rows go to OnDownloadGameAssetComplete, which checks the MD5 and stores the
 * decoded payload. Every download failure goes to ErroHandler_RequestGameAssetDataFromServer,
 * which runs the same download again after a fixed delay. Entries are matched on directory, name
 * and version together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using System.Security.Cryptography;
using System.Text;
using com.ootii.Messages;
using ExitGames.Client.Photon;
using GooglePlayGames;
using ProtoBuf;

//-------------------------------------------
// Definition of Class NetGaeAssetsManager
//-------------------------------------------

public class NetGaeAssetsManager : MonoBehaviour
{
	/// <summary>
	/// One asset's record: its identity (directory, name, version), server metadata (key id, MD5,
	/// modified time as a string), the payload as raw bytes and as a UTF-8 string, and request and
	/// response timestamps.
	/// </summary>
	public class NetGaeGameAsset
	{
		String m_fileName;
		String m_dirName;
		String m_data;
		byte []m_dataBlob;
		long   m_version;
		String m_md5Hash;
		String m_keyid;
		String m_modified;
		DateTime m_responseTime;
		DateTime m_requestTime;
		bool   m_downloadFinished;

		public NetGaeGameAsset()
		{
		}

		//---------------------------------
		public String AssetName
		{
			set { m_fileName = value; }
			get { return m_fileName; }
		}
		//---------------------------------
		public String DirectoryName
		{
			set { m_dirName = value; }
			get { return m_dirName; }
		}
		//---------------------------------
		public String AssetData
		{
			set { m_data = value; }
			get { return m_data; }
		}
		//---------------------------------
		public byte [] AssetBlob
		{
			set { m_dataBlob = value; }
			get { return m_dataBlob; }
		}
		//---------------------------------
		public String KeyID
		{
			set { m_keyid = value; }
			get { return m_keyid; }
		}
		//---------------------------------
		public String Md5Hash
		{
			set { m_md5Hash = value; }
			get { return m_md5Hash; }
		}
		//---------------------------------
		public long Version
		{
			set { m_version = value; }
			get { return m_version; }
		}
		//---------------------------------
		public String ModifiedTime
		{
			set { m_modified = value; }
			get { return m_modified; }
		}
		//---------------------------------
		public DateTime RequestTime
		{
			set { m_requestTime = value; }
			get { return m_requestTime; }
		}
		//---------------------------------
		public DateTime ResponseTime
		{
			set { m_responseTime = value; }
			get { return m_responseTime; }
		}
		//---------------------------------
		public bool ValidDownload
		{
			// False by default and at every new request or failure; set true only in
			// OnDownloadGameAssetComplete after the hashes match.
			set { m_downloadFinished = value; }
			get { return m_downloadFinished; }
		}
	}

	/// <summary>
	/// Looked up by GetServerGameAssetEntry and CheckServerGameAssetEntryExist with the key from
	/// GenFullAssetName, compared ordinally so case matters.
	/// </summary>
	private Dictionary<String, NetGaeGameAsset> 	m_dlGameAssetFiles = new Dictionary<String, NetGaeGameAsset>(StringComparer.Ordinal);			// Downloaded Assets
	/// <summary>
	/// The working list of entries. Lookups scan it linearly on directory, name and version, so two
	/// versions of one asset live as separate entries.
	/// </summary>
	private List<NetGaeGameAsset>		 			m_gaTuneableConfig = new List<NetGaeGameAsset>(); 																// App Configuration Assets

	//------------------------------
	private static NetGaeAssetsManager _instance = null; 
	/// <summary>
	/// Set in Awake, so it is null until the component has awoken.
	/// </summary>
	public static NetGaeAssetsManager Instance
	{
		get { return _instance; }
	}

	//======================================
	// MonoBehaviour Event Methods
	//======================================
	void Awake()
	{
		// A second instance throws here, leaving _instance pointing at the first one.
		if (_instance != null)
		{
			throw new System.Exception("You cannot have multiple managers");
		}
		_instance = this;
	}

	//------------------------------
	void OnEnable()
	{
		// Subscribed only while enabled, so a disabled manager receives no login events.
		NetGaeLoginManager.OnLoginSuccess += HandleOnLoginSuccess;
	}
	//------------------------------
	void OnDisable()
	{
		NetGaeLoginManager.OnLoginSuccess -= HandleOnLoginSuccess;
	}

	//=============================================================
	private void HandleOnLoginSuccess(object sender, EventArgs args)
	{
	}

	//----------------------------------------------------
	public delegate void GameAssetsConfigListCallback(IList gameAssetsData);

	//=============================================================
	public List<NetGaeGameAsset> GetGameAssetConfiguration(String dirname)
	{
		// Returns null when there are no entries at all, but an empty list when entries exist and
		// none is in dirname, so callers must handle both. The list holds the same entry objects
		// as m_gaTuneableConfig, so changes made through it show up in the manager.
		if (m_gaTuneableConfig.Count > 0)
		{
			List<NetGaeGameAsset> gameAssetList = new List<NetGaeGameAsset>();

			for (int assetIdx = 0; assetIdx < m_gaTuneableConfig.Count; assetIdx++)
			{
				// string.Equals here is ordinal, so directory names must match case exactly.
				if (m_gaTuneableConfig[assetIdx].DirectoryName.Equals( dirname ))
				{
					NetGaeGameAsset gaConfig = new NetGaeGameAsset( );
					gaConfig = m_gaTuneableConfig[assetIdx];
					gameAssetList.Add( gaConfig );
				}
			}
			return gameAssetList;
		}
		return null;
	}

	//=============================================================
	internal String GenFullAssetName(String dirName, String assetName)
	{
		// Example: dirName "Audio" and assetName "Music" give the key "Audio_Music".
		String fullAssetName = dirName + "_" + assetName;
		return fullAssetName;
	}

	//=============================================================
	internal NetGaeGameAsset GetServerGameAssetEntry(String dirname, String filename)
	{
		NetGaeGameAsset gameAssetEntry = null;
		String fullAssetName = GenFullAssetName( dirname, filename );

		// TryGetValue leaves gameAssetEntry null on a miss; that is logged as an error and the
		// null is returned.
		m_dlGameAssetFiles.TryGetValue( fullAssetName, out gameAssetEntry );
		if (gameAssetEntry == null)
		{
			Debug.LogErrorFormat( "GetGameAssetEntry: Failed to find leaderboard = {0}",  fullAssetName );
		}
		return gameAssetEntry;
	}

	//=============================================================
	internal bool CheckServerGameAssetEntryExist(String dirname, String filename)
	{
		NetGaeGameAsset gameAssetEntry;
		String fullAssetName = GenFullAssetName( dirname, filename );

		// Same lookup as GetServerGameAssetEntry but without logging, for callers that expect
		// misses.
		m_dlGameAssetFiles.TryGetValue( fullAssetName, out gameAssetEntry );
		if (gameAssetEntry == null)
		{
			return false;
		}
		return true;
	}

	//=============================================================
	internal NetGaeGameAsset CheckGameAssetFileExist(String dirame, String assetname, int version)
	{
		// Returns the first entry matching all three fields, or null; the long Version is compared
		// with the int after widening.
		for (int assets=0; assets < m_gaTuneableConfig.Count; assets++)
		{
			if (m_gaTuneableConfig[assets].DirectoryName.Equals( dirame ) &&
				m_gaTuneableConfig[assets].AssetName.Equals( assetname ) &&
				m_gaTuneableConfig[assets].Version == version)
			{
				return m_gaTuneableConfig[assets];
			}
		}
		return null;
	}

	//=============================================================
	internal NetGaeGameAsset CreateGameAssetFileEntry(String dirname, String assetname, int version)
	{
		// An existing match is returned as is, so repeated calls for the same directory, name and
		// version never add a duplicate.
		NetGaeGameAsset gameAsset = CheckGameAssetFileExist( dirname, assetname, version );
		if (gameAsset != null)
		{
			return gameAsset;
		}

		NetGaeGameAsset gaFileAsset = new NetGaeGameAsset( );
		gaFileAsset.AssetName 	= assetname;
		gaFileAsset.DirectoryName = dirname;
		gaFileAsset.Version		= version;

		// A new entry starts with no hash, no key id, no data and ValidDownload false.
		m_gaTuneableConfig.Add( gaFileAsset );

		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "CreateGameAssetFileEntry : [{0}]:[{1}] Ver = [{2}]",
				gaFileAsset.DirectoryName,
				gaFileAsset.AssetName,
				gaFileAsset.Version
			);
		}
		return gaFileAsset;
	}

	//=============================================================
	internal void OnGameAssetsCallbackHandler(IList assetlist)
	{
		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnGameAssetsCallbackHandler : Assets.Count={0}",  assetlist.Count );
		}

		for (int i=0; i < assetlist.Count; i++)
		{
			// Each row is a JSON object. The casts expect the version as a long, which is how
			// MiniJSON parses integers, and the other fields as strings; a missing or differently
			// typed field throws.
			var assets = (IDictionary)assetlist[i];
			var file_name = (string)assets[NetGaeConfig.RAssetNameKey];
			var dir_name = (string)assets[NetGaeConfig.RAssetDirNameKey];
			var filever = (long)assets[NetGaeConfig.RAssetVersionKey];
			var keyid = (string)assets[NetGaeConfig.RAssetIDKey];
			var md5hash = (string)assets[NetGaeConfig.RAssetMd5Key];
			var modifiedTime = (string)assets[NetGaeConfig.RAssetDateTimeKey];

			// With Base64Encoding on, name, directory, key id and MD5 arrive as base64 of ASCII
			// text and are decoded here, while the modified time is used as sent.
			if (NetGaeConfig.Base64Encoding )
			{
				file_name = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String( file_name ));
				dir_name = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String( dir_name ));
				keyid = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String( keyid ));
				md5hash = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String( md5hash ));
			}

			// The long version is narrowed to int to match entry lookups. An existing entry only
			// gets fresh key id, hash and time; otherwise a new entry is created and filled.
			NetGaeGameAsset gameAsset = CheckGameAssetFileExist( dir_name, file_name, (int)filever );
			if (gameAsset != null)
			{
				gameAsset.KeyID = keyid;
				gameAsset.Md5Hash = md5hash;
				gameAsset.ModifiedTime = modifiedTime;

				if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
				{
					DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnGameAssetsCallbackHandler : UPDATE [{0}] : [{1}]:[{2}] Ver = [{3}] md5=[{4}] id=[{5}] Time=[{6}]",
						i,
						gameAsset.DirectoryName,
						gameAsset.AssetName,
						gameAsset.Version,
						gameAsset.Md5Hash,
						gameAsset.KeyID,
						gameAsset.ModifiedTime
					);
				}
			}
			else
			{
				var newAsset = CreateGameAssetFileEntry( dir_name, file_name, (int)filever );
				newAsset.KeyID = keyid;
				newAsset.Md5Hash = md5hash;
				newAsset.ModifiedTime = (string)assets[NetGaeConfig.RAssetDateTimeKey];

				if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
				{
					DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnGameAssetsCallbackHandler : CREATE : [{0}] : [{1}]:[{2}] Ver = [{3}] md5=[{4}] id=[{5}] Time=[{6}]",
						i,
						newAsset.DirectoryName,
						newAsset.AssetName,
						newAsset.Version,
						newAsset.Md5Hash,
						newAsset.KeyID,
						newAsset.ModifiedTime
					);
				}
			}
		}
	}

	//=============================================================
	internal void GetGameAssetsList(String dirName)
	{
		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "GetGameAssetsList :" );
		}
		// The coroutine belongs to this MonoBehaviour, so it stops if the GameObject is
		// deactivated or destroyed.
		StartCoroutine( StartGetGameAssetsList( dirName, OnGameAssetsCallbackHandler ) );
	}

	//=============================================================
	private IEnumerator StartGetGameAssetsList(String dirName, GameAssetsConfigListCallback callback)
	{
		// Encoded to match the decoding in OnGameAssetsCallbackHandler. Example: "Config" with
		// encoding on is sent as Q29uZmln.
		String encDirName = dirName;

		if (NetGaeConfig.Base64Encoding )
		{
			encDirName = Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( encDirName ) );
		}

		HTTP.Request httpRequest = new HTTP.Request("GET", NetGaeConfig.GetServerAddress + NetGaeConfig.GameAssetsURL +
			"?" + NetGaeConfig.AssetDirectoryKey + "=" + encDirName
			);

		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "StartGetGameAssetsList : URL = {0}",  httpRequest.uri );
		}

		// Yields until the request finishes. A transport exception or any status other than 200
		// ends the coroutine with no callback and no retry, unlike the data download.
		yield return httpRequest.Send( );

		if (httpRequest.exception != null)
		{
			Debug.LogWarning( httpRequest.exception );
			yield break;
		}

		int status_code = httpRequest.response.status;
		if (status_code != 200)
		{
			Debug.LogError("StartGetGameAssetsList: !ERROR Got status: " + status_code);
			yield break;
		}
		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "StartGetGameAssetsList : response = {0}",  httpRequest.response.Text );
		}

		// The reply must be an object whose DataTypeKey section holds the RAssetListKey array. A
		// missing section throws on the lookup that follows, while a missing array just skips the
		// callback.
		IDictionary response = (IDictionary)MiniJSON.Json.Deserialize( httpRequest.response.Text );
		IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
		IList assetsList = (IList)(dataSection[NetGaeConfig.RAssetListKey]);

		if (callback != null && assetsList != null)
		{
			callback( assetsList );
		}
	}


    // =============================================
    internal bool OnDownloadGameAssetComplete(String dirName, String assetName, int version, IDictionary assetDownload)
    {
        // Returns false only when the MD5 check fails. A missing entry or an empty row returns
        // true and changes nothing, so the download loop carries on.
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGameAssets))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnDownloadGameAssetComplete : asset = {0}", assetName);
        }

        NetGaeGameAsset gameAsset = CheckGameAssetFileExist(dirName, assetName, version);
        if (gameAsset != null && assetDownload.Count > 0)
        {
            // The text is always base64 and is decoded further down; only the server hash depends
            // on Base64Encoding.
            String serverMD5     = (string)assetDownload[NetGaeConfig.RAssetMd5Key];
            String assetText     = (string)assetDownload[NetGaeConfig.RAssetB64TextKey];
            String modifiedTime = (string)assetDownload[NetGaeConfig.RAssetDateTimeKey];

            if (NetGaeConfig.Base64Encoding)
            {
                serverMD5 = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(serverMD5));
            }

            // For some self redirected files we have an empty asset, so need to check before md5
            string assetMD5 = string.Empty;
            if (!string.IsNullOrEmpty(assetText))
            {
                // The hash is taken over the base64 text itself, not over the decoded bytes.
                assetMD5 = NetManager.GenerateMd5Sum(assetText);
            }

            // A mismatch marks the entry invalid and returns false, which makes
            // StartGameAssetDataDownload call the error handler and schedule a retry.
            if (!assetMD5.Equals(serverMD5))		// Ensure that the byte array matches with the hash
            {
                Debug.LogErrorFormat("OnDownloadGameAssetComplete: MD5 ERROR - serverMD5={0} text= {1}", serverMD5, assetMD5);
                gameAsset.ValidDownload = false;
                return false;
            }
            else
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGameAssets))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnDownloadGameAssetComplete : asset = {0} md5 Matched", assetName);
                }

                // Hash, time and ResponseTime are replaced only after a match, so a failed
                // download leaves the previous metadata in place.
                gameAsset.Md5Hash = serverMD5;
                gameAsset.ModifiedTime = modifiedTime;
                gameAsset.ResponseTime = DateTime.Now;
                gameAsset.ValidDownload = true;

                if (!string.IsNullOrEmpty(assetText))
                {
                    // Keeps both the decoded bytes and their UTF-8 reading; text that is not valid
                    // base64 throws FormatException here.
                    gameAsset.AssetBlob = Convert.FromBase64String(assetText);
                    gameAsset.AssetData = System.Text.Encoding.UTF8.GetString(gameAsset.AssetBlob);

                    // Both branches log only directory and name, with the content string left
                    // empty.
                    if (dirName == "Localisation")
                    {
                        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGameAssets))
                        {
                            String content = String.Empty;
                            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnDownloadGameAssetComplete : [{0}]::[{1}] content = {2}",
                                dirName, assetName,
                                content);
                        }
                    }
                    else if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeGameAssets))
                    {
                        String content = String.Empty;
                        DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeGameAssets, "OnDownloadGameAssetComplete : [{0}]::[{1}] content = {2}",
                            dirName, assetName,
                            content);
                    }
                }
            }
        }
        return true;
    }

	//=============================================================
	internal void ErroHandler_RequestGameAssetDataFromServer(String dirname, String assetname, int version)
	{
		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "ErroHandler_RequestGameAssetDataFromServer : dir = {0} name= {1} verison={2}",  dirname, assetname, version );
		}

		// Only an entry that already exists is reset and retried; for an unknown directory, name
		// and version nothing is scheduled.
		NetGaeGameAsset gameAssetEntry = CheckGameAssetFileExist( dirname, assetname, version );

		if (gameAssetEntry != null)
		{
			gameAssetEntry.RequestTime = DateTime.Now;
			gameAssetEntry.ResponseTime = DateTime.Now;
			gameAssetEntry.ValidDownload = false;

			// Starts a new download with the same arguments after a delay, so a failure that keeps
			// happening keeps requesting the file at a limited rate.
			StartCoroutine( RetryGameAssetDataDownload( dirname, assetname, version ) );
		}
	}

	//=============================================================
	private const float kAssetRetryDelaySeconds = 5.0f;

	/// <summary>
	/// Waits kAssetRetryDelaySeconds (5 seconds) and then runs the download as a nested coroutine;
	/// its own failures re-enter the error handler, which starts the next retry.
	/// </summary>
	private IEnumerator RetryGameAssetDataDownload(String dirname, String assetname, int version)
	{
		yield return new WaitForSeconds( kAssetRetryDelaySeconds );
		yield return StartCoroutine( StartGameAssetDataDownload(dirname, assetname, version, OnDownloadGameAssetComplete ) );
	}

	//=============================================================
	internal void RequestGameAssetDataFromServer(String dirname, String assetname, int version)
	{
		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "RequestGameAssetDataFromServer : dir = {0} name= {1} verison={2}",  dirname, assetname, version );
		}

		// Reuses a matching entry or creates one, then stamps both times and clears ValidDownload
		// before starting, so the flag reads false until this request succeeds.
		NetGaeGameAsset gameAssetEntry = CheckGameAssetFileExist( dirname, assetname, version );
		if (gameAssetEntry == null)
		{
			gameAssetEntry = CreateGameAssetFileEntry( dirname, assetname, version );
		}

		gameAssetEntry.RequestTime = DateTime.Now;
		gameAssetEntry.ResponseTime = DateTime.Now;
		gameAssetEntry.ValidDownload = false;

		StartCoroutine( StartGameAssetDataDownload(dirname, assetname, version, OnDownloadGameAssetComplete ) );
	}

	//=============================================================
	public delegate bool PullGameAssetVersionDataCallback(String dirame, String assetname, int version, IDictionary assetData);

	//=============================================================
	// Pull Game Asset Data Downloads
	//=============================================================
	private IEnumerator StartGameAssetDataDownload(String dirname, String assetname, int version, PullGameAssetVersionDataCallback callback)
	{
		// Directory and name are base64-encoded when encoding is on, and the version is always
		// plain decimal. Example: "Config", "Rates", 3 are sent as Q29uZmln, UmF0ZXM= and 3.
		String encDirName  = dirname;
		String encAssetName = assetname;

		if (NetGaeConfig.Base64Encoding)
		{
			encDirName  = Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( dirname ) );
			encAssetName = Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes( assetname ) );
		}

		HTTP.Request httpRequest = new HTTP.Request("GET", NetGaeConfig.GetServerAddress + NetGaeConfig.GameAssetsURL +
			"?" + NetGaeConfig.AssetDirectoryKey + "=" + encDirName +
			"&" + NetGaeConfig.AssetNameKey + "=" + encAssetName + 
			"&" + NetGaeConfig.AssetVersionKey + "=" + version.ToString()
			);

		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "StartGameAssetDataDownload : URI = {0}",  httpRequest.uri );
		}

		yield return httpRequest.Send( );

		// A transport exception, a non-200 HTTP status and a body status code of 101 each go to
		// the error handler, which retries after the delay.
		if (httpRequest.exception != null)
		{
			Debug.LogWarning( httpRequest.exception );
			ErroHandler_RequestGameAssetDataFromServer( dirname, assetname, version );
			yield break;
		}

		if (DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetGaeGameAssets ))
		{
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetGaeGameAssets, "StartGameAssetDataDownload : response = {0}",  httpRequest.response.Text );
		}

		int status_code = httpRequest.response.status;
		if (status_code != 200)
		{
			Debug.LogWarning("GetPlayerLevelSessionData: Level : " + assetname + " !ERROR Got status: " + status_code);
			ErroHandler_RequestGameAssetDataFromServer( dirname, assetname, version );
			yield break;
		}

		IDictionary response = (IDictionary)MiniJSON.Json.Deserialize( httpRequest.response.Text );
		Debug.Log("GetPlayerLevelData: Code :" + response[NetGaeConfig.HttpStatusCodeKey] );

		// This status field comes from the JSON body, separate from the HTTP status; the cast
		// needs an integer, which MiniJSON yields as Int64.
		Int64 statuscode = (Int64)response[NetGaeConfig.HttpStatusCodeKey];
		if ((int)statuscode == 101)
		{
			Debug.LogWarning("StartGameAssetDataDownload: Failed to Game Asset on Server !!! " + assetname );
			ErroHandler_RequestGameAssetDataFromServer( dirname, assetname, version );
			yield break;
		}

		IDictionary dataSection = (IDictionary)response[NetGaeConfig.DataTypeKey];
		// Each row goes to the callback with the same directory, name and version. The first
		// rejected row triggers a retry and skips the rest, and a null array ends with no callback
		// and no retry.
		IList assetRows = (IList)dataSection[NetGaeConfig.RAssetSectionKey];
		if (assetRows != null)
		{
			for (int i = 0; i < assetRows.Count; ++i)
			{
				IDictionary assetSection = (IDictionary)assetRows[i];

				if (callback != null && assetSection != null)
				{
					bool processAsset = callback( dirname, assetname, version, assetSection );
					if (!processAsset)
					{
						ErroHandler_RequestGameAssetDataFromServer( dirname, assetname, version );
						yield break;
					}
				}
			}
		}
	}
}
