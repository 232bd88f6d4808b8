// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): a MediaPlayer that opens, plays and finishes with its events, decoding nothing.
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
	public enum ErrorCode
	{
		None,
		LoadFailed,
		DecodeFailed,
	}

	public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
	{
		public enum EventType
		{
			MetaDataReady,
			ReadyToPlay,
			Started,
			FirstFrameReady,
			FinishedPlaying,
			Closing,
			Error,
		}
	}

	public interface IMediaControl
	{
		bool IsLooping();
		bool IsPlaying();
		bool IsFinished();
	}

	// No frames are decoded, so a video is over once its first frame is "shown"; a looping one plays until closed.
	public class MediaPlayer : MonoBehaviour, IMediaControl
	{
		public enum FileLocation
		{
			AbsolutePathOrURL,
			RelativeToProjectFolder,
			RelativeToStreamingAssetsFolder,
			RelativeToDataFolder,
			RelativeToPeristentDataFolder,
		}

		enum State
		{
			Closed,
			Opening,
			Paused,
			Playing,
			Finished,
		}

		public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
		public string m_VideoPath;
		public bool m_AutoOpen = true;
		public bool m_AutoStart = true;
		public bool m_Loop;
		MediaPlayerEvent m_Events;
		State m_State;
		bool m_PlayWhenReady;

		public MediaPlayerEvent Events
		{
			get { return m_Events ?? (m_Events = new MediaPlayerEvent()); }
		}

		public IMediaControl Control
		{
			get { return this; }
		}

		public bool IsLooping()
		{
			return m_Loop;
		}

		public bool IsPlaying()
		{
			return m_State == State.Playing;
		}

		public bool IsFinished()
		{
			return m_State == State.Finished;
		}

		void Start()
		{
			if (m_AutoOpen && m_State == State.Closed && !string.IsNullOrEmpty(m_VideoPath))
			{
				OpenVideoFromFile(m_VideoLocation, m_VideoPath, m_AutoStart);
			}
		}

		public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
		{
			CloseVideo();
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			m_VideoLocation = location;
			m_VideoPath = path;
			m_PlayWhenReady = autoPlay;
			m_State = State.Opening;
			return true;
		}

		public void CloseVideo()
		{
			if (m_State != State.Closed)
			{
				m_State = State.Closed;
				Raise(MediaPlayerEvent.EventType.Closing);
			}
		}

		void Update()
		{
			// A missing or unreadable file still opens and plays here; AVPro raises an Error event
			// instead.
			if (m_State == State.Opening)
			{
				m_State = State.Paused;
				Raise(MediaPlayerEvent.EventType.MetaDataReady);
				Raise(MediaPlayerEvent.EventType.ReadyToPlay);
				if (m_PlayWhenReady && m_State == State.Paused)
				{
					m_State = State.Playing;
					Raise(MediaPlayerEvent.EventType.Started);
					Raise(MediaPlayerEvent.EventType.FirstFrameReady);
				}
			}
			else if (m_State == State.Playing && !m_Loop)
			{
				m_State = State.Finished;
				Raise(MediaPlayerEvent.EventType.FinishedPlaying);
			}
		}

		void Raise(MediaPlayerEvent.EventType type)
		{
			m_Events?.Invoke(this, type, ErrorCode.None);
		}
	}

	public class DisplayUGUI : MonoBehaviour
	{
		public MediaPlayer _mediaPlayer;
	}
}
