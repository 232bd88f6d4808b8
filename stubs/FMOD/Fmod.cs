// Stand-in for the FMOD low-level API (FMOD namespace): result codes, handles, 3D attributes, channel groups; plays nothing.
namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_EVENT_NOTFOUND,
		ERR_STUDIO_NOT_LOADED,
	}

	public enum DSP_PAN_3D_ROLLOFF_TYPE
	{
		LINEARSQUARED,
		LINEAR,
		INVERSE,
		INVERSETAPERED,
	}

	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}

	public struct ATTRIBUTES_3D
	{
		public VECTOR position;
		public VECTOR velocity;
		public VECTOR forward;
		public VECTOR up;
	}

	public class HandleBase
	{
		protected bool m_Released;

		public virtual bool isValid()
		{
			return !m_Released;
		}
	}

	public class Channel : HandleBase
	{
	}

	// An event's group; the plain engine mixes nothing, so it holds no channels.
	public class ChannelGroup : HandleBase
	{
		public RESULT getNumChannels(out int numchannels)
		{
			numchannels = 0;
			return RESULT.OK;
		}

		public RESULT getChannel(int index, out Channel channel)
		{
			channel = null;
			return RESULT.ERR_INVALID_PARAM;
		}
	}
}
