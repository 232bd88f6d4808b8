using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.TuneableData;

namespace Assets.Scripts.TuneableData
{
	public class LevelSessionData
	{
		[System.Flags]
		// the member variables each have units to support. Add a unit fop support for serialisation of that member varaible
		public enum DataSectionFlags
		{
			LevelName = 1 << 0,
			Randoms = 1 << 1,
			ILevelDataSerializables = 1 << 2,
			PlayerScore = 1 << 3,
			Planning = LevelName | Randoms | ILevelDataSerializables // all the member variables I need to preserve currently 
		}

		public LevelSessionData ()
		{
		}

		private Dictionary<string, int> m_randoms = new Dictionary<string, int>( (IEqualityComparer<string>)System.StringComparer.Ordinal );
		public Dictionary<string, int> Randoms
		{
			get { return m_randoms; }
			set { m_randoms = value; }
		}

		public string LoadedLevelName {get;set;}

		// Player score tracking 
		// We will periodically assesses the score and record the score state 
		// This is used to record challenge progress with any challenge that tracks player scores.
		public PlayerScoreTracking.PlayerScoreData[] PlayerScore {get;set;}


		private Dictionary<string, string> m_ILevelDataSerializables = new Dictionary<string, string>( (IEqualityComparer<string>)System.StringComparer.Ordinal );
		/// <summary>
		/// The ILevelDataSerializable implementors in the scene. The string is the ComponentIdentifier which we can then use to find the Implementor 
		/// </summary>
		/// <value>The I level data serializables.</value>
		public Dictionary<string, string> ILevelDataSerializables
		{ 
			get { return m_ILevelDataSerializables; }
			set { m_ILevelDataSerializables = value; }
		}


		public static string DirectoryName()
		{
			return "LevelSessionData";
		}

		/// <summary>
		/// Populate the specified LevelStateData for the member variables indicated in the flags.
		/// </summary>
		/// <param name="flags"> </param>
		/// <param name="dataObject"> only needed for certain flags. Others will look up the values from ScriptingPool. If a the data object is specified then the lookup will not be performed.</param>
		public void Populate(DataSectionFlags flags, object dataObject = null)
		{
			// Each section is tested on its own, so one call can fill several sections; Planning
			// covers level name, randoms and serializables but not PlayerScore.
			if ((flags & LevelSessionData.DataSectionFlags.LevelName) == LevelSessionData.DataSectionFlags.LevelName)
			{
				// LevelName and PlayerScore both read dataObject, and it can only be one type, so
				// a single call cannot set both; one of them will log an error.
				string levelName = dataObject as string;
				if (string.IsNullOrEmpty(levelName))
				{
					Debug.LogError("LevelSessionData.Populate - attempt to set levelName without a valid string dataObject");
				}
				else
				{
					LoadedLevelName = levelName;
				}
			}

			if ( (flags & LevelSessionData.DataSectionFlags.Randoms) == LevelSessionData.DataSectionFlags.Randoms)
			{
				// Cleared first so seeds from an earlier Populate call do not survive next to the
				// fresh ones.
				Randoms.Clear();

				// discover all the random in the level 
				RandTools.DiscoverRandoms( 
					delegate(string identifier, Rand random )
					{
						// Dictionary.Add throws on a duplicate key, so two randoms with the same
						// identifier keep only the first seed and log the second.
						try 
						{
							// pack it away
							Randoms.Add( identifier, random.seed );
						} 
						catch (System.ArgumentException e) 
						{
							Debug.LogError("Failed to serialise random, duplicate name? " + identifier );
							Debug.LogException(e);
						}
					}); 
			}

			if ( (flags & LevelSessionData.DataSectionFlags.PlayerScore) == LevelSessionData.DataSectionFlags.PlayerScore)
			{
				PlayerScoreTracking scoreTracking = dataObject as PlayerScoreTracking;

				if (scoreTracking == null)
				{
					Debug.LogError("LevelSessionData.Populate - attempt to set playerScore without a valid PlayerScoreTracking dataObject");
					PlayerScore = null;
				}
				else
				{
					// store the player scores as well 
					int numPlayers = scoreTracking.GetNumPlayers;
					PlayerScore = 
						new PlayerScoreTracking.PlayerScoreData[numPlayers+1]; // We also store a score data for the combined score of all the players
					if (numPlayers > 0)
					{
						// store for each player 
						foreach( UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers)
						{
							// The enum value of each player number is used as the array index, so
							// any value of (int)playerNumber at or above numPlayers+1 would fall
							// outside the array.
							PlayerScore[(int)playerNumber] = scoreTracking.GetScoreDataForPlayer(playerNumber);
						}
					}
					// and for the total
					PlayerScore[numPlayers] = scoreTracking.GetScoreDataForPlayer(UserManager.PlayerNumber.Invalid);
				}
			}



			if ( (flags & LevelSessionData.DataSectionFlags.ILevelDataSerializables) == LevelSessionData.DataSectionFlags.ILevelDataSerializables)
			{
				// Cleared first, so only serializables found in this pass remain.
				ILevelDataSerializables.Clear();

				// discover all the ILevelDataSerializable in the scene 
				foreach( ILevelDataSerializable serializable in Helpers.ImplementorsOf<ILevelDataSerializable>( false ) )
				{
					try
					{
						Component component = serializable as Component;
						// Only implementors that are Components get an identifier; any other
						// implementor is skipped without a log.
						if (component != null)
						{
							// serialise this to a string 
							string serialisedData = serializable.SerializeToJson();
							// A null or empty serialisation is left out, so that component is not
							// restored by Apply.
							if (string.IsNullOrEmpty(serialisedData) == false)
							{
								string identifier = null;
								if (ComponentIdentifier.GenerateComponentIdentifier(component, out identifier))
								{
									if (string.IsNullOrEmpty(identifier)==false)
									{
										// pack it away
										if (m_ILevelDataSerializables.ContainsKey( identifier ) )
										{
											Debug.LogError("Trying to add serializables with identical ids. Please run the Check Unique Names tool on this level. Problem id is:" + identifier, component);
										}
										else
										{
											m_ILevelDataSerializables.Add( identifier, serialisedData );
										}
									}
								}
							}
						}
					}
					catch (System.Exception e)
					{
						Debug.LogException(e, serializable as Object);
					}
				}
			}
		}

		/// <summary>
		/// Restores the recorded state into the loaded scene; context is only used for the
		/// random-seeding error log.
		/// </summary>
		public void Apply(Object context)
		{
			// Fractured crates delay initialisation of the GUI. We occasionally need to force this to happen earlier 
			InitializeSleepyGuidComponents();

			// apply all the randoms 
			foreach( KeyValuePair<string, int> keyValue in Randoms)
			{
				if (RandTools.SeedRandom( keyValue.Key, keyValue.Value)==false)
				{
					Debug.LogError("Failed to seed random of name " + keyValue.Key, context);
				}
			}

			//apply the player scores 
			ActiveChallengeTracker tracker = Object.FindObjectOfType<ActiveChallengeTracker>();
			if (tracker!=null)
			{
				// PlayerScore is passed as is, so it can be null when it was never populated or
				// populating failed.
				tracker.SetChallenge(PlayerScore, ActiveChallengeTracker.ChallengeType.TotalScore);
			}

			// apply all the ILevelDataSerializable 
			foreach(KeyValuePair<string, string> keyValue in ILevelDataSerializables)
			{
				Component component = ComponentIdentifier.FindComponent(keyValue.Key, false, false);
				var ldsComponent = component as ILevelDataSerializable;
				if ( ldsComponent != null)
				{
					// yep alright, lets use this 
					ldsComponent.SerializeFromJson( keyValue.Value );
				}
				else
				{
					Debug.LogErrorFormat("Apply - Failed to find ILevelDataSerializables component with id '{0}'", keyValue.Key);
				}
			}
		}


		/// <summary>
		/// Force the initialisation of the GuidComponents. Be sparing with this, it is to initialise the fractured crates component early. 
		/// 
		/// Note I don't like this at all, Maybe GuidComponents should not be initialised at Awake.
		/// </summary>
		private static void InitializeSleepyGuidComponents()
		{
			// FindObjectsOfTypeAll also returns inactive objects, which is why components that
			// have not yet run Awake get initialised here.
			GuidComponent[] guidComponents = Resources.FindObjectsOfTypeAll<GuidComponent>();
			foreach(GuidComponent component in guidComponents)
			{
				if (component != null)
				{
					component.InitGuid();
				}
			}
		}

		/// <summary>
		/// Applies the data to a single instance. Use this only you need it for very customised reasons such as a CrateState in a level. Remember the obuject will be fired up in the level already.
		/// </summary>
		/// <param name="component">Component.</param>
		public void ApplyIndividual(Component component)
		{
			var ldsComponent = component as ILevelDataSerializable;
			// Skips the work when nothing was recorded, so an empty session gives no warnings.
			if ( ldsComponent != null && ILevelDataSerializables.Count > 0)
			{
				string identifier;
				if (ComponentIdentifier.GenerateComponentIdentifier(component, out identifier))
				{
					string jsonString;
					if (ILevelDataSerializables.TryGetValue( identifier, out jsonString))
					{
						// A stored empty string is ignored rather than passed to the component.
						if (string.IsNullOrEmpty( jsonString ) == false)
						{
							ldsComponent.SerializeFromJson(jsonString);
						}
					}
					else
					{
						Debug.LogWarning( string.Format("LevelSessionData.ApplyIndividual<{0}> - failed to retreive. Name = {1}, Id = {2}", ldsComponent.GetType().Name, component.name, identifier), component );
					}
				}
				else
				{
					Debug.LogWarning( string.Format("LevelSessionData.ApplyIndividual<{0}> - failed during GenerateComponentIdentifier. Name = {1}", ldsComponent.GetType().Name, component.name), component );
				}
			}
		}
	}
}
