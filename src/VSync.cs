/// <summary>
/// The enum values are the same as QualitySettings.vSyncCount and index kTargetPhysicsHz.
/// </summary>
public class VSync 
    {
        public enum VSyncType
        {
		    Off             = 0,
		    On              = 1,
		    EverySecond     = 2,
    }

    // These define the target physics update rate for each VSync setting to try to improve determinism across PC setups
    static int[] kTargetPhysicsHz = 
        {
        60, // VSync off
        60,  // VSync on - though we probably can't deliver this if the frame rate drops
        30 // VSync every second
        };

	public static VSync.VSyncType GetVSyncType()
        {
        return VSyncTypeFromInt(UnityEngine.QualitySettings.vSyncCount);
        }

	public static void SetVSyncType(VSync.VSyncType type)
        {
        int vSyncType = VSyncTypeAsInt(type);
        UnityEngine.QualitySettings.vSyncCount = vSyncType;

        // Update the fixed timestep on physics to try and make new levels more physically deterministic
        UnityEngine.Time.fixedDeltaTime = (float)(1.0 / (float)kTargetPhysicsHz[vSyncType]);
        }

	public static int VSyncTypeAsInt(VSync.VSyncType type)
        {
        return (int)type;
        }

	public static VSync.VSyncType VSyncTypeFromInt(int type)
        {
        // This is a plain cast; a vSyncCount above 2 gives a value outside the enum.
        return (VSync.VSyncType)type;
        }

	public static VSync.VSyncType DefaultVSync()
        {
        return VSync.VSyncType.On;
        }

	public static int NumSettings()
        {
        // Must match the number of enum values and kTargetPhysicsHz entries.
        return 3;
        }
    }
