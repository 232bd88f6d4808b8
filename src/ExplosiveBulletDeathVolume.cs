/*
 * A death volume fired over the network. _ExplodeAt sends an RPC to all peers. Each peer moves the
 * volume to the centre, enables its collider, starts a timed end of life and plays a pooled
 * explosive-bullet effect. ApplyAffect kills only while an explosion is active. Effects come from
 * one static pool of 10. Popped effects are tracked in m_explosiveBulletsInUse so that OnDestroy
 * can return them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ExplosiveBulletDeathVolume : DeathVolume
{
    bool m_exploderising= false;
    Vector3 m_explosionCentre = Vector3.zero; 
    
    NetView m_NetView = null;

    GameObject[] m_explosiveBulletsInUse = new GameObject[0];
    static Helpers.PrefabPool m_explosiveBulletPool = null;

    protected override void Awake()
    {
        // Auto-destroy is switched off before base.Awake runs; explosions end through
        // DeactivateAtEndOfLife and RPC_StopExploding instead.
        m_autoDestroyVolume = false;
        base.Awake();
        m_NetView = GetComponent<NetView>();
    }

    void OnDestroy()
    {
        ReturnExplosiveBullets();
    }

    internal void _ExplodeAt(Vector3 explosionCentre)
    { 
        // The centre travels as three floats.
        m_NetView.RPC("RPC_ExplodeAt", NetTargets.All, explosionCentre.x, explosionCentre.y, explosionCentre.z);
    }
        
    [PunRPC]
    public void RPC_ExplodeAt(float x, float y, float z) {

        if( m_Collider != null )
        {
            // A second explosion that arrives while one is active is logged and dropped.
            if (m_exploderising == false)
            {
                transform.position = m_explosionCentre = new Vector3(x, y, z);
                m_exploderising = true;
                m_Collider.enabled = true;

                // The coroutines run on CoroutineHoster objects, not on this component.
                CoroutineHoster coroutineHoster = CoroutineHoster.Create( "DeactivateAtEndOfLife", true, false );
                if( coroutineHoster != null  )
                    coroutineHoster.Run(DeactivateAtEndOfLife());

                GameObject explosiveBullet = GetExplosiveBullet();

                if (explosiveBullet != null)
                {                    
                    explosiveBullet.transform.position = m_explosionCentre;
                    CoroutineHoster coroutineHoster2 = CoroutineHoster.Create("ReturnExplosiveBullet", true, false);
                    if (coroutineHoster2 != null)
                        coroutineHoster2.Run(ReturnExplosiveBullet(explosiveBullet));
                }
            }
            else
            {
                Debug.LogErrorFormat( this, "ExplosiveBulletDeathVolume.ExplodeAt - Busy exploderising a prior explosion!!" );
            } 
        }

    }

    protected override bool ApplyAffect(Collider collider)
    {
        DebugHelpers.LogFormat(DebugHelpers.LogGroup.Gun, "ExplosiveBulletDeathVolume.ApplyAffect - collider = {0}, m_exploderising = {1}", collider.gameObject, m_exploderising );
        if( m_exploderising )
        {
            // Outside an explosion, trigger contacts do nothing.
            return base.ApplyAffect( collider );
        }

        return false;
    }

    protected IEnumerator DeactivateAtEndOfLife()
    {
        yield return new WaitForSeconds(m_autoDestroyDelay);
        // Each peer runs this coroutine, so each calls the end-of-life callback and then sends its
        // own stop RPC to all peers.
        if (m_onEndOfLifeCallback != null)
        {
            m_onEndOfLifeCallback();
        }
        _StopExploding();
    }    

    public void _StopExploding()
    { 
        m_NetView.RPC("RPC_StopExploding", NetTargets.All );
    }
        
    [PunRPC]
    public void RPC_StopExploding() {
        m_exploderising = false;
        if (m_Collider != null)
        {
            m_Collider.enabled = false;
        }
    }

    protected override void Update()
    {
        base.Update();
        
        if( m_exploderising == true )
        {
            // Pinned each frame so the volume stays at the centre even if its parent moves.
            transform.position = m_explosionCentre;
        }
        
        if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.Gun))
        {
            // With Gun logging active, position is forced to the centre even outside explosions.
            transform.position = m_explosionCentre;
            SphereCollider sphereCollider = m_Collider as SphereCollider;
            if (sphereCollider != null)
            {
                DebugHelpers.DebugDrawSphere(m_explosionCentre, sphereCollider.radius, m_exploderising ? Color.red : Color.yellow);
            }
        }
    }

    public static void CreateExplosiveBulletPool()
    {
        // The pool is built once per run on a GameObject that survives scene loads, holding 10
        // instances.
        if (m_explosiveBulletPool == null)
        {
            string explosiveBulletPath = "Prefabs/Items/ExplosiveBullet";

            GameObject explosiveBulletPrefab = Resources.Load<GameObject>(explosiveBulletPath);

            if (explosiveBulletPrefab)
            {
                GameObject explosiveBulletManagerGO = new GameObject("ExplosiveBulletPool");
                DontDestroyOnLoad(explosiveBulletManagerGO);

                m_explosiveBulletPool = new Helpers.PrefabPool(explosiveBulletManagerGO, explosiveBulletPrefab, 10);
            }
            else
            {
                Debug.LogError(string.Format("Failed to locate '{0}'", explosiveBulletPath));
            }
        }
    }

    protected virtual void PutExplosiveBullet( GameObject explosiveBulletGO )
    {
        if ( m_explosiveBulletPool != null && explosiveBulletGO != null )
        {
            // Stop the particle system, it can be restarted again when it's popped from the cache
            var particleSystem = explosiveBulletGO.GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault();
            if ( particleSystem != null ) 
            {
                particleSystem.Stop(true);
            }

            m_explosiveBulletPool.Push(explosiveBulletGO);
            // Removed from the in-use list only after it is back in the pool.
            Helpers.RemoveFromArrayQuick(ref m_explosiveBulletsInUse, explosiveBulletGO);
        }
    }

    protected virtual GameObject GetExplosiveBullet()
    {
        GameObject explosiveBulletGO = null;
        if( m_explosiveBulletPool != null )
        {
            // Pop may yield null; then nothing is tracked or played.
            explosiveBulletGO = m_explosiveBulletPool.Pop();
            if (explosiveBulletGO != null)
            {
                Helpers.AddToArray(ref m_explosiveBulletsInUse, explosiveBulletGO);

                var particleSystem = explosiveBulletGO.GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault();
                if( particleSystem != null )
                {
                    particleSystem.Play(true);
                }

            }
        }

        return explosiveBulletGO;
    }

    private System.Collections.IEnumerator ReturnExplosiveBullet( GameObject explosiveBullet )
    {
        if ( explosiveBullet != null )
        {
            var particleSystem = explosiveBullet.GetComponentsInChildren<ParticleSystem>(true).FirstOrDefault();        
            // Waits at least one frame, then until the particles finish; if there is no particle
            // system, it returns after one frame.
            do
            {
                yield return new WaitForEndOfFrame();
            } 
            while( particleSystem != null && particleSystem.IsAlive(true) );
            
            PutExplosiveBullet( explosiveBullet );
        }
    }

    private void ReturnExplosiveBullets()
    {
        if (m_explosiveBulletsInUse.Length > 0)
        {
            // Copied because PutExplosiveBullet removes entries from the array while the loop
            // runs.
            GameObject[] explosiveBulletsInUse = new GameObject[m_explosiveBulletsInUse.Length];
            System.Array.Copy(m_explosiveBulletsInUse, explosiveBulletsInUse, m_explosiveBulletsInUse.Length);

            foreach (GameObject explosiveBulletGO in explosiveBulletsInUse)
            {
                PutExplosiveBullet(explosiveBulletGO);
            }
        }
    }
};
