/*
 * Overrides the base DoUpdate, DoLateUpdate and DoFixedUpdate flags so that each returns false,
 * and adds nothing else.
 */
using UnityEngine;

public class DebugLog : GenericDeterministicUpdateObject
{
    public override bool DoUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoLateUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoFixedUpdate
    {
        get
        {
            return false;
        }
    }
}
