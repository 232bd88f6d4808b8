/*
 * Base class for components that temporarily replace the shaders of a fixed set of materials. Init
 * records the materials and the shaders they have at that moment. Swap asks the ShouldSwap
 * delegate and, if it agrees, applies the subclass's GetShader to each material and calls
 * SetupMaterial on each one it changed. Restore writes the recorded shaders back. Init must run
 * before Swap or Restore.
 */
using UnityEngine;

public abstract class RuntimeShaderSwapper : MonoBehaviour
{
    public delegate bool ShouldSwap(CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer);
    public delegate void SetupMaterial(Material m, int materialIndex);

    int m_numMaterials;
    Material[] m_materials;
    protected abstract Shader GetShader(int materialIndex);

    Shader[] m_originalShaders;

    ShouldSwap m_shouldSwap;
    SetupMaterial m_setupMaterial;

    protected void Init(Material[] materials, ShouldSwap shouldSwap, SetupMaterial setupMaterial)
    {
        m_materials = materials;
        m_numMaterials = m_materials.Length;
        m_shouldSwap = shouldSwap;

        m_setupMaterial = setupMaterial;

        m_originalShaders = new Shader[m_numMaterials];
        for (int i = 0; i < m_numMaterials; ++i)
        {
            // These are captured once, so Restore returns each material to its shader as it was at
            // Init.
            m_originalShaders[i] = m_materials[i].shader;
        }
    }

    public bool Swap(CameraBase camera, GameObject cameraTarget, int cachedCameraTargetLayer)
    {
        if (m_shouldSwap(camera, cameraTarget, cachedCameraTargetLayer))
        {
            for (int i = 0; i < m_numMaterials; ++i)
            {
                Shader s = GetShader(i);
                // A null shader means this material is skipped, and SetupMaterial is not called
                // for it.
                if (s != null)
                {
                    m_materials[i].shader = s;
                    m_setupMaterial(m_materials[i], i);
                }
            }
            // This returns true whenever the delegate agrees, even if no material's shader
            // changed.
            return true;
        }
        return false;
    }

    public void Restore()
    {
        for (int i = 0; i < m_numMaterials; ++i)
        {
            m_materials[i].shader = m_originalShaders[i];
        }
    }
}
