// Stand-in for the FMOD Studio API (FMOD.Studio): event descriptions and instances that keep their state; plays nothing.
using System.Collections.Generic;

namespace FMOD.Studio
{
	public enum PLAYBACK_STATE
	{
		PLAYING,
		SUSTAINING,
		STOPPED,
		STARTING,
		STOPPING,
	}

	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE,
	}

	// The Studio system: knows the descriptions by path and advances the instances on update().
	public class System
	{
		static readonly Dictionary<string, EventDescription> s_Descriptions = new Dictionary<string, EventDescription>();
		static readonly List<EventInstance> s_Instances = new List<EventInstance>();

		internal EventDescription GetEvent(string path)
		{
			lock (s_Descriptions)
			{
				EventDescription description;
				if (!s_Descriptions.TryGetValue(path, out description))
				{
					description = new EventDescription(path);
					s_Descriptions[path] = description;
				}
				return description;
			}
		}

		internal static void Add(EventInstance instance)
		{
			lock (s_Instances)
			{
				s_Instances.Add(instance);
			}
		}

		// No bank gives an event a length, so an event ends OneShotUpdates updates after it starts (about half a second, long enough
		// for the AI to hear it a frame later); a snapshot or a looping event lasts until stopped.
		public RESULT update()
		{
			lock (s_Instances)
			{
				for (int i = s_Instances.Count - 1; i >= 0; --i)
				{
					if (s_Instances[i].Advance())
					{
						s_Instances.RemoveAt(i);
					}
				}
			}
			return RESULT.OK;
		}
	}

	public class EventDescription : HandleBase
	{
		readonly string m_Path;

		internal EventDescription(string path)
		{
			m_Path = path;
		}

		// Looping is authored in the event, not set by the game (FMODAudioSource.SetLooping does nothing): the game's audio list puts its looping events in event:/Loops/.
		internal bool Sustains
		{
			get { return m_Path.StartsWith("snapshot:/") || m_Path.StartsWith("event:/Loops/"); }
		}

		public RESULT createInstance(out EventInstance instance)
		{
			instance = new EventInstance(this);
			System.Add(instance);
			return RESULT.OK;
		}

		// No bank data: no spatializer distances (0 is the value for a 2D event).
		public RESULT getMinimumDistance(out float distance)
		{
			distance = 0f;
			return RESULT.OK;
		}

		public RESULT getMaximumDistance(out float distance)
		{
			distance = 0f;
			return RESULT.OK;
		}
	}

	public class ParameterInstance : HandleBase
	{
		float m_Value;

		public RESULT getValue(out float value)
		{
			value = m_Value;
			return RESULT.OK;
		}

		public RESULT setValue(float value)
		{
			m_Value = value;
			return RESULT.OK;
		}
	}

	public class EventInstance : HandleBase
	{
		readonly EventDescription m_Description;
		readonly Dictionary<string, ParameterInstance> m_Parameters = new Dictionary<string, ParameterInstance>();
		readonly ChannelGroup m_Group = new ChannelGroup();
		PLAYBACK_STATE m_State = PLAYBACK_STATE.STOPPED;
		bool m_Paused;
		float m_Volume = 1f;
		float m_Pitch = 1f;
		ATTRIBUTES_3D m_Attributes;

		internal EventInstance(EventDescription description)
		{
			m_Description = description;
		}

		// One update of the system; true once the instance is released and stopped (destroyed).
		internal const int OneShotUpdates = 30;
		int m_Updates;

		internal bool Advance()
		{
			if (m_State == PLAYBACK_STATE.STOPPING || (m_State == PLAYBACK_STATE.PLAYING && !m_Paused && !m_Description.Sustains && ++m_Updates >= OneShotUpdates))
			{
				m_State = PLAYBACK_STATE.STOPPED;
			}
			return m_Released && m_State == PLAYBACK_STATE.STOPPED;
		}

		public override bool isValid()
		{
			return Check() == RESULT.OK;
		}

		RESULT Check()
		{
			return m_Released && m_State == PLAYBACK_STATE.STOPPED ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT getDescription(out EventDescription description)
		{
			description = m_Description;
			return Check();
		}

		public RESULT start()
		{
			if (Check() == RESULT.OK)
			{
				m_State = PLAYBACK_STATE.PLAYING;
			}
			return Check();
		}

		public RESULT stop(STOP_MODE mode)
		{
			if (m_State != PLAYBACK_STATE.STOPPED)
			{
				m_State = mode == STOP_MODE.IMMEDIATE ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.STOPPING;
			}
			return Check();
		}

		// Marks the instance for destruction once it has stopped.
		public RESULT release()
		{
			RESULT result = Check();
			m_Released = true;
			return result;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			state = m_State;
			return Check();
		}

		public RESULT setPaused(bool paused)
		{
			m_Paused = paused;
			return Check();
		}

		public RESULT setVolume(float volume)
		{
			m_Volume = volume;
			return Check();
		}

		public RESULT getVolume(out float volume)
		{
			volume = m_Volume;
			return Check();
		}

		public RESULT setPitch(float pitch)
		{
			m_Pitch = pitch;
			return Check();
		}

		public RESULT getPitch(out float pitch)
		{
			pitch = m_Pitch;
			return Check();
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
		{
			m_Attributes = attributes;
			return Check();
		}

		public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
		{
			attributes = m_Attributes;
			return Check();
		}

		// Without bank data every parameter name is the event's own; each is made on first lookup and keeps its value.
		public RESULT getParameter(string name, out ParameterInstance parameter)
		{
			lock (m_Parameters)
			{
				if (!m_Parameters.TryGetValue(name, out parameter))
				{
					parameter = new ParameterInstance();
					m_Parameters[name] = parameter;
				}
			}
			return Check();
		}

		public RESULT getChannelGroup(out ChannelGroup group)
		{
			group = m_State == PLAYBACK_STATE.STOPPED ? null : m_Group;
			return group == null ? RESULT.ERR_STUDIO_NOT_LOADED : Check();
		}
	}
}
