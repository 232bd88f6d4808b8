// Stand-in for the Unity engine: the animation step (Animator states and legacy Animation clips advance with time).
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static partial void AnimationStep(float dt)
        {
            Animator.s_all.RemoveAll(a => a.m_destroyed);
            foreach (Animator a in Animator.s_all.ToArray())
                if (!a.m_destroyed && !a.m_isAsset && a.isActiveAndEnabled) a.Update(a.m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : dt);
            Animation.s_all.RemoveAll(a => a.m_destroyed);
            foreach (Animation a in Animation.s_all.ToArray())
                if (!a.m_destroyed && !a.m_isAsset && a.isActiveAndEnabled) a.Step(dt);
        }
    }
}
