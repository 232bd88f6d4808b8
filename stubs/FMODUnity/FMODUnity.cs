// Stand-in for the FMOD Studio Unity integration (FMODUnity): RuntimeManager updates the plain Studio system each frame.
using UnityEngine;

namespace FMODUnity
{
	public class RuntimeManager : MonoBehaviour
	{
		static RuntimeManager s_Instance;
		readonly FMOD.Studio.System m_StudioSystem = new FMOD.Studio.System();

		static RuntimeManager Instance
		{
			get
			{
				if (s_Instance == null)
				{
					var go = new GameObject("FMOD.UnityIntegration.RuntimeManager");
					DontDestroyOnLoad(go);
					s_Instance = go.AddComponent<RuntimeManager>();
				}
				return s_Instance;
			}
		}

		public static FMOD.Studio.System StudioSystem
		{
			get { return Instance.m_StudioSystem; }
		}

		// Every path names an event (no banks are loaded to say otherwise).
		public static FMOD.Studio.EventInstance CreateInstance(string path)
		{
			FMOD.Studio.EventInstance instance;
			StudioSystem.GetEvent(path).createInstance(out instance);
			return instance;
		}

		void Update()
		{
			m_StudioSystem.update();
		}
	}

	public class StudioListener : MonoBehaviour
	{
	}

	public static class RuntimeUtils
	{
		public static FMOD.VECTOR ToFMODVector(this Vector3 v)
		{
			return new FMOD.VECTOR { x = v.x, y = v.y, z = v.z };
		}

		public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 position)
		{
			return new FMOD.ATTRIBUTES_3D { position = position.ToFMODVector(), forward = Vector3.forward.ToFMODVector(), up = Vector3.up.ToFMODVector() };
		}
	}
}
