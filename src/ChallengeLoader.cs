/*
 * Start collects the non-.meta files in the challenge session data folder. Update waits for
 * LevelData, then copies the first file into the LevelSessionData directory and sets
 * LoadPreviousDataFile. The load happens at most once.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.TuneableData;


public class ChallengeLoader : MonoBehaviour
{
	public static string DirectoryName( )
	{
		// Builds the path with backslash separators.
		return string.Format( "{0}\\Resources\\ChallengeLevelSessionData", Application.dataPath );
	}

	List<string> challengeFiles = new List<string>();

	bool requestChallengeLoad = true;

	// Use this for initialization
	void Start () 
	{
		string [ ] files = Directory.GetFiles( DirectoryName( ) );
		foreach (string fileName in files) 
		{
			if(!fileName.Contains(".meta"))
			{
				challengeFiles.Add(fileName);
			}
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (requestChallengeLoad )
		{
			// An empty file list cancels the request, so index 0 below is never read from an empty
			// list.
			if (requestChallengeLoad == true && challengeFiles.Count == 0)
			{
				 requestChallengeLoad = false;
			}
		}
		if (requestChallengeLoad )
		{	
			LevelData levelData = (LevelData)PersistentScripts.LevelData;
			
			// Retries each frame until PersistentScripts provides LevelData.
			if ( levelData != null )
			{
				string fileToLoad = challengeFiles[ 0 ];
				// Index just past the last backslash: "a\b\c.txt" gives "c.txt", and a path with
				// no backslash gives 0, keeping the whole string.
				int n = fileToLoad.LastIndexOf("\\") + "\\".Length;
				string fileName = fileToLoad.Substring(n);
				File.Copy(fileToLoad, LevelSessionData.DirectoryName() + "\\" + fileName, true);
				
				levelData.LoadPreviousDataFile = true;
				requestChallengeLoad = false;		
			}
		}
	}
}
