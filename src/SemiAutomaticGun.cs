/*
 * Declares a Gun subclass with no members of its own; RemoteHackGun builds on it.
 */
using UnityEngine;

public class SemiAutomaticGun : Gun
{

}
