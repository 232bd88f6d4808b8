using System;
using System.Reflection;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;

public class AnimationID
{
	public const int NONE = 0, _ = 0;
	//Automatically generated class, do not edit directly, use AnimationID.ssc dynamically generated from your animator controller by using Tools/GenerateAnimParameterIDs

    public enum NetAnimID : byte
    {
        UndefinedAnim                                    = 0,
        AbilityInteraction                               = 1,
        AimingGun                                        = 2,
        AimingGunFloat                                   = 3,
        AimingItem                                       = 4,
        CoverInteraction                                 = 5,
        DoorInteraction                                  = 6,
        GeneralInteraction                               = 7,
        GunAimType                                       = 8,
        HeldWeaponType                                   = 9,
        HumanInteraction                                 = 10,
        HumanReaction                                    = 11,
        IdlePlaying                                      = 12,
        IdleType                                         = 13,
        LadderInteraction                                = 14,
        LeftArmFull                                      = 15,
        PreviousLeftArmValue                             = 16,
        MeleeAttack                                      = 17,
        MeleeInteraction                                 = 18,
        MeleeReaction                                    = 19,
        PickingUpItem                                    = 20,
        PickUpHeight                                     = 21,
        Reload                                           = 22,
        Reporting                                        = 23,
        RightArmFull                                     = 24,
        RightStickEngaged                                = 25,
        Scared                                           = 26,
        ShotFired                                        = 27,
        ShotReaction                                     = 28,
        ShotReactionType                                 = 29,
        SneakType                                        = 30,
        Speed                                            = 31,
        Stunned                                          = 32,
        TacticalGesture                                  = 33,
        TakeDownInteraction                              = 34,
        TakeDownReaction                                 = 35,
        ThreatenInteraction                              = 36,
        ThreatenReaction                                 = 37,
        TurningIndicator                                 = 38,
        VelX                                             = 39,
        VelZ                                             = 40,
        VentInteraction                                  = 41,
        VentInteractionActive                            = 42,
        Throw                                            = 43,
        ThrowType                                        = 44,
        ExplosionReaction                                = 45,
        ArmAngle                                         = 46,
        PreviousSitting                                  = 47,
        SeatDeathType                                    = 48,
        SittingIdleType                                  = 49,
        ReloadVariantType                                = 50,
        AimingGunRetracted                               = 51,
        MeleeAttackType                                  = 52,
        LevelTransition                                  = 53,
        LevelTransitionType                              = 54,
        IKGrab                                           = 55,
        IKGrabAnimationType                              = 56,
        LockOutStrafe                                    = 57,
        LocomotionType                                   = 58,
        HoldingRifleMask                                 = 59,
        PreviousSneakValue                               = 60,
        InteractStrafe                                   = 61,
        TurnAngle                                        = 62,
        LowerPistolArms                                  = 63,
        ShotBehindReact                                  = 64,
    }

    private class AnimationIDAttribute : Attribute
    {
        public AnimationIDAttribute()
        {

        }
    }

    static AnimationID()
    {
        m_reverseHashLookup = new Dictionary<int, string>();
        m_reverseNetAnimHashLookup = new Dictionary<int, NetAnimID>();
        m_netAnimHashLookup = new Dictionary<NetAnimID, int>();

        PropertyInfo[] props = typeof(AnimationID).GetProperties();

        foreach( PropertyInfo info in props )
        {
            object[] attrs = info.GetCustomAttributes(typeof(AnimationIDAttribute), true);
            if( attrs.Length > 0 )
            {
                int hash = UnityEngine.Animator.StringToHash( info.Name );
                info.SetValue(null, hash, null);

                m_reverseHashLookup.Add( hash, info.Name );

                NetAnimID netId = NameToNetAnimID(info.Name);
                m_reverseNetAnimHashLookup.Add( hash, netId );
                m_netAnimHashLookup.Add( netId, hash );
            }
        }
    }

    public static NetAnimID NameToNetAnimID( string animationIdName )
    {
        int numValues = Enum.GetNames(typeof(NetAnimID)).Length;
        for(int i = 1; i < numValues; ++i)
        {
            var v = (NetAnimID)i;

            if (animationIdName.Equals(v.ToString()) == true)
                return v;
        }

        return NetAnimID.UndefinedAnim;
    }

    public static int Lookup(string name)
    {
        int lookup = 0;
        PropertyInfo info = typeof(AnimationID).GetProperty(name);

        if(info != null)
        {
            lookup = (int)info.GetValue(null, null);
        }

        return lookup;
    }


    public static string ReverseLookup(int id)
    {
        string defaultStr = "<UNKNOWN>";

        if (!m_reverseHashLookup.TryGetValue(id, out defaultStr))
            defaultStr = "<UNKNOWN>";

        return defaultStr;
    }

    public static NetAnimID NetAnimIDLookup(int id)
    {
        NetAnimID defaultEnum = NetAnimID.UndefinedAnim;

        m_reverseNetAnimHashLookup.TryGetValue(id, out defaultEnum);

        return defaultEnum;
    }

    public static int ReverseNetIDLookup(NetAnimID netId)
    {
        int hashValue = 0;

        m_netAnimHashLookup.TryGetValue(netId, out hashValue);

        return hashValue;
    }

    public static float GetMaxSendRate(int id)
    {
        if (id == ArmAngle)
            return 0.25f;

        return 0.0f;
    }

    [AnimationIDAttribute]
    public static int UndefindAnaim { get; private set; }

    [AnimationIDAttribute]
    public static int AbilityInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int AimingGun { get; private set; }

    [AnimationIDAttribute]
    public static int AimingGunFloat { get; private set; }

    [AnimationIDAttribute]
    public static int AimingItem { get; private set; }

    [AnimationIDAttribute]
    public static int CoverInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int DoorInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int GeneralInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int GunAimType { get; private set; }

    [AnimationIDAttribute]
    public static int HeldWeaponType { get; private set; }

    [AnimationIDAttribute]
    public static int HumanInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int HumanReaction { get; private set; }

    [AnimationIDAttribute]
    public static int IdlePlaying { get; private set; }

    [AnimationIDAttribute]
    public static int IdleType { get; private set; }

    [AnimationIDAttribute]
    public static int LadderInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int LeftArmFull { get; private set; }

    [AnimationIDAttribute]
    public static int PreviousLeftArmValue { get; private set; }

    [AnimationIDAttribute]
    public static int MeleeAttack { get; private set; }

    [AnimationIDAttribute]
    public static int MeleeInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int MeleeReaction { get; private set; }

    [AnimationIDAttribute]
    public static int PickingUpItem { get; private set; }

    [AnimationIDAttribute]
    public static int PickUpHeight { get; private set; }

    [AnimationIDAttribute]
    public static int Reload { get; private set; }

    [AnimationIDAttribute]
    public static int Reporting { get; private set; }

    [AnimationIDAttribute]
    public static int RightArmFull { get; private set; }

    [AnimationIDAttribute]
    public static int RightStickEngaged { get; private set; }

    [AnimationIDAttribute]
    public static int Scared { get; private set; }

    [AnimationIDAttribute]
    public static int ShotFired { get; private set; }

    [AnimationIDAttribute]
    public static int ShotReaction { get; private set; }

    [AnimationIDAttribute]
    public static int ShotReactionType { get; private set; }

    [AnimationIDAttribute]
    public static int SneakType { get; private set; }

    [AnimationIDAttribute]
    public static int Speed { get; private set; }

    [AnimationIDAttribute]
    public static int Stunned { get; private set; }

    [AnimationIDAttribute]
    public static int TacticalGesture { get; private set; }

    [AnimationIDAttribute]
    public static int TakeDownInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int TakeDownReaction { get; private set; }

    [AnimationIDAttribute]
    public static int ThreatenInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int ThreatenReaction { get; private set; }

    [AnimationIDAttribute]
    public static int TurningIndicator { get; private set; }

    [AnimationIDAttribute]
    public static int VelX { get; private set; }

    [AnimationIDAttribute]
    public static int VelZ { get; private set; }

    [AnimationIDAttribute]
    public static int VentInteraction { get; private set; }

    [AnimationIDAttribute]
    public static int VentInteractionActive { get; private set; }

    [AnimationIDAttribute]
    public static int Throw { get; private set; }

    [AnimationIDAttribute]
    public static int ThrowType { get; private set; }

    [AnimationIDAttribute]
    public static int ExplosionReaction { get; private set; }

    [AnimationIDAttribute]
    public static int ArmAngle { get; private set; }

    [AnimationIDAttribute]
    public static int PreviousSitting { get; private set; }

    [AnimationIDAttribute]
    public static int SeatDeathType { get; private set; }

    [AnimationIDAttribute]
    public static int SittingIdleType { get; private set; }

    [AnimationIDAttribute]
    public static int ReloadVariantType { get; private set; }

    [AnimationIDAttribute]
    public static int AimingGunRetracted { get; private set; }

    [AnimationIDAttribute]
    public static int MeleeAttackType { get; private set; }

    [AnimationIDAttribute]
    public static int LevelTransition { get; private set; }

    [AnimationIDAttribute]
    public static int LevelTransitionType { get; private set; }

    [AnimationIDAttribute]
    public static int IKGrab { get; private set; }

    [AnimationIDAttribute]
    public static int IKGrabAnimationType { get; private set; }

    [AnimationIDAttribute]
    public static int LockOutStrafe { get; private set; }

    [AnimationIDAttribute]
    public static int LocomotionType { get; private set; }

    [AnimationIDAttribute]
    public static int HoldingRifleMask { get; private set; }

    [AnimationIDAttribute]
    public static int PreviousSneakValue { get; private set; }

    [AnimationIDAttribute]
    public static int InteractStrafe { get; private set; }

    [AnimationIDAttribute]
    public static int TurnAngle { get; private set; }

    [AnimationIDAttribute]
    public static int LowerPistolArms { get; private set; }

    [AnimationIDAttribute]
    public static int ShotBehindReact { get; private set; }

    private static Dictionary<int, string> m_reverseHashLookup;
    private static Dictionary<int, NetAnimID> m_reverseNetAnimHashLookup;
    private static Dictionary<NetAnimID, int> m_netAnimHashLookup;
}
