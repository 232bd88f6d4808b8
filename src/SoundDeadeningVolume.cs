/*
 * Keeps a static array of enabled volumes so callers can move them all onto the "Ignore Raycast"
 * layer and later back onto "NoRender". Array membership follows OnEnable and OnDisable.
 */
using UnityEngine;

public class SoundDeadeningVolume : SoundDeadeningObject
{
	/// <summary>
	/// These layer indices are filled in by the first Awake. Before that they are 0, and
	/// NameToLayer gives −1 for a layer name that does not exist.
	/// </summary>
	private static int raycastNoRenderLayer = 0;
	private static int ignoreRaycastLayer = 0;

	static private SoundDeadeningVolume[] m_all = new SoundDeadeningVolume[0];

	/// <summary>
	/// Every volume is set to NoRender regardless of the layer it had before DisableRaycasts.
	/// </summary>
	public static void EnableRaycasts()
	{
		foreach ( SoundDeadeningVolume soundDeadeningVolume in m_all )
        {
            // restore layers.
            soundDeadeningVolume.gameObject.layer = SoundDeadeningVolume.raycastNoRenderLayer;
        }
	}

	public static void DisableRaycasts()
	{
		foreach ( SoundDeadeningVolume soundDeadeningVolume in m_all )
        {
            // set current layer to ignore raycast.
            soundDeadeningVolume.gameObject.layer = SoundDeadeningVolume.ignoreRaycastLayer;
        }
	}

	protected override void Awake()
	{
		base.Awake();
		SoundDeadeningVolume.raycastNoRenderLayer = LayerMask.NameToLayer( "NoRender" );
		SoundDeadeningVolume.ignoreRaycastLayer = LayerMask.NameToLayer( "Ignore Raycast" );
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Helpers.AddToArray( ref m_all, this );
	}

	protected override void OnDisable()
	{
		// Removed from the array before base teardown, so raycast toggles no longer touch this
		// volume.
		Helpers.RemoveFromArrayQuick<SoundDeadeningVolume>( ref m_all, this );
		base.OnDisable();
	}
}
