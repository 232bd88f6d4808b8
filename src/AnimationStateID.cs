/*
 * Holds animator state hashes as static ints, for comparison with AnimatorStateInfo and for naming
 * in logs. The static constructor reflects over the public properties and hashes the state name
 * from each property's AnimationStateIDAttribute with Animator.StringToHash. It stores that hash
 * through the property's private setter and records hash to name for ReverseLookup. A property
 * whose attribute gives no name is hashed from its own name, so Highlighted gets the hash of
 * "Highlighted".
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class AnimationStateID 
{
	[AnimationStateIDAttribute("Aiming Pistol")]
	public static int AimingPistol 			{ get; private set; }
	[AnimationStateIDAttribute("Aiming Rifle")]
	public static int AimingRifle 			{ get; private set; }

	[AnimationStateIDAttribute("Forwards Locomotion")]
	public static int ForwardsLocomotion 	{ get; private set; }
	
	[AnimationStateIDAttribute]
	public static int Highlighted 		{ get; private set; }
	
	[AnimationStateIDAttribute("Idle")]
	public static int Idle 					{ get; private set; }
	
	[AnimationStateIDAttribute]
	public static int Normal 				{ get; private set; }

	[AnimationStateIDAttribute]
	public static int PhoneHelp				{ get; private set; }
	
	[AnimationStateIDAttribute("Pick Up Low Left")]
	public static int PickUpLowLeft 		{ get; private set; }
	
	[AnimationStateIDAttribute]
	public static int Pressed 			{ get; private set; }
	
	[AnimationStateIDAttribute("Sneaking")]
	public static int Sneaking 				{ get; private set; }
	
	[AnimationStateIDAttribute("Strafing Locomotion")]
	public static int StrafingLocomotion 	{ get; private set; }
	
	[AnimationStateIDAttribute("180 Walk Turn")]
	public static int WalkTurn180 			{ get; private set; }
	
	[AnimationStateIDAttribute("Turns")]
	public static int Turns 				{ get; private set; }
	
	[AnimationStateIDAttribute("Strafing Sneak")]
	public static int StrafingSneak 		{ get; private set; }

	[AnimationStateIDAttribute("Waiting Downed")]
	public static int WaitingDowned			{ get; private set; }

	[AnimationStateIDAttribute("Shooting Pistol")]
	public static int ShootingPistol		{ get; private set; }

	[AnimationStateIDAttribute("Shooting Rifle")]
	public static int ShootingRifle 		{ get; private set; }
	
	[AnimationStateIDAttribute("Sit Down Right Wait")]
	public static int SitDownRightWait 		{ get; private set; }
	
	[AnimationStateIDAttribute("Sit Down Left Wait")]
	public static int SitDownLeftWait 		{ get; private set; }
	
	[AnimationStateIDAttribute("Sat Down Stun Taser Loop")]
	public static int SatDownStunTaserLoop 	{ get; private set; }
	
	[AnimationStateIDAttribute("Sat Down Stun Taser Hit")]
	public static int SatDownStunTaserHit 	{ get; private set; }
	
	[AnimationStateIDAttribute("Sitting Idles")]
	public static int SittingIdles 			{ get; private set; }
	
	[AnimationStateIDAttribute("Theif Takedown Seat Reaction")]
	public static int StrangleSeatTakedown 	{ get; private set; }
	
	[AnimationStateIDAttribute("Muscle Takedown Seat Reaction")]
	public static int SlamSeatTakedown 		{ get; private set; }
	
	[AnimationStateIDAttribute("Thief Takedown")]
	public static int ThiefTakedown 		{ get; private set; }	
	
	/// <summary>
	/// Marks a property for hashing; StateName is the animator state name and may be omitted.
	/// </summary>
	private class AnimationStateIDAttribute : System.Attribute
	{
		public AnimationStateIDAttribute(string stateName)
		{
			StateName = stateName;
		}
		
		public AnimationStateIDAttribute()
		{
		}
		
		public string StateName {get; set;}
	}
	
	static AnimationStateID()
	{
		m_reverseHashLookup = new Dictionary<int, string>();
		
		// GetProperties without flags returns public properties, static ones included, so only
		// public tagged properties get values.
		foreach(var property  in typeof(AnimationStateID).GetProperties())
		{
			var attributes = property.GetCustomAttributes(typeof(AnimationStateIDAttribute), true);
			
			if(attributes.Length > 0)
			{
				string stateName = property.Name;
				var attribute = attributes[0] as AnimationStateIDAttribute;
			
				if(attribute != null)
				{
					// A null or empty StateName falls back to the property name.
					if(string.IsNullOrEmpty(attribute.StateName) == false)
					{
						stateName = attribute.StateName;
					}
				}
			
				int hash = Animator.StringToHash(stateName);
			
				property.SetValue(null, hash, null);
				// Dictionary.Add throws if two properties produce the same hash, so state names
				// must be distinct.
				m_reverseHashLookup.Add(hash, stateName);
			}
		}
	}

	/// <summary>
	/// Hash-to-name table, filled only by the static constructor.
	/// </summary>
	private static Dictionary<int, string> m_reverseHashLookup;

	/// <summary>
	/// Returns the state name for a hash, or "&lt;UNKNOWN&gt;" for a hash that no property
	/// produced.
	/// </summary>
	public static string ReverseLookup(int id)
	{
		string retVal;
		if (!m_reverseHashLookup.TryGetValue(id, out retVal))
		{
			retVal = "<UNKNOWN>";
		}
		return retVal;
	}
}
