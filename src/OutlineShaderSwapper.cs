/*
 * Maps each material's shader, by name, to one of twelve outline shaders and supplies that choice
 * to the base swapper. The name table has two halves of six, without and then with overdraw, so
 * the overdraw flag simply adds 6 to a per-material base index. Init must run before swapping. It
 * can bake normals into vertex colours and toggles the NORMALS_IN_COLOUR keyword on every
 * material. It loads the shared shader table and render queues once per process and caches each
 * material's base index.
 */
using UnityEngine;

public class OutlineShaderSwapper : RuntimeShaderSwapper
{
    /// <summary>
    /// The order matters: base indices 0 to 5 address the first half, and the same index plus 6
    /// addresses its overdraw twin.
    /// </summary>
    static string[] m_shaderSwapNames =
    {
        "Outlined/OutlineNoOverdrawStandard",
        "Outlined/OutlineNoOverdrawStandardSpecular",
        "Outlined/OutlineNoOverdrawStandardNoProjector",
        "Outlined/OutlineNoOverdrawStandardSpecularNoProjector",
        "Outlined/OutlineNoOverdrawOnly",
        "Outlined/OutlineNoOverdrawOnlyNoProjector",
        "Outlined/OutlineOverdrawStandard",
        "Outlined/OutlineOverdrawStandardSpecular",
        "Outlined/OutlineOverdrawStandardNoProjector",
        "Outlined/OutlineOverdrawStandardSpecularNoProjector",
        "Outlined/OutlineOverdrawOnly",
        "Outlined/OutlineOverdrawOnlyNoProjector"
    };

    /// <summary>
    /// This offset is either 0 or 6.
    /// </summary>
    int m_shaderIndexOffset;

    int[] m_swapShaderIndices = null;

    /// <summary>
    /// These arrays are static, so the first Init fills them for every instance. A shader that is
    /// not found stays null and keeps a render queue of 0.
    /// </summary>
    static Shader[] m_alternativeShaders = null;
    static int[] m_originalRenderQueue = null;

    public bool overdraw
    {
        get { return m_shaderIndexOffset != 0; } 
        set { m_shaderIndexOffset = value ? 6 : 0; } 
    }

    public void Init(Mesh[] meshes, Material[] materials, ShouldSwap shouldSwap, SetupMaterial setupMaterial, bool smoothNormals, Object errorObject)
    {
        Init(materials, shouldSwap, setupMaterial);

        bool meshesActuallySmoothed = false;
        if (smoothNormals)
        {
            int meshCount = meshes.Length;
            if (meshCount > 0)
            {
                // The keyword is enabled only when at least one mesh was processed.
                meshesActuallySmoothed = true;
                for (int i = 0; i < meshCount; ++i)
                {
                    NormalSolver.RecalculateNormalsStoreInVertexColour(meshes[i], 180f);
                }
            }
            else
            {
                Debug.LogError("Been asked to smooth normals but been given no meshes [click me]", errorObject);
            }
        }

        if (m_alternativeShaders == null)
        {
            int shaderCount = m_shaderSwapNames.Length;
            m_alternativeShaders = new Shader[shaderCount];
            m_originalRenderQueue = new int[shaderCount];
            for (int i = 0; i < shaderCount; ++i)
            {
                m_alternativeShaders[i] = Shader.Find(m_shaderSwapNames[i]);
                if (m_alternativeShaders[i] != null)
                {
                    m_originalRenderQueue[i] = m_alternativeShaders[i].renderQueue;
                }
                else
                {
                    Debug.LogError("Can't find shader " + m_shaderSwapNames[i]);
                }
            }
        }

        int shaderItemCount = materials.Length;
        m_swapShaderIndices = new int[shaderItemCount];
        for (int i = 0; i < shaderItemCount; ++i)
        {
            // An unrecognized shader name gives -1, which makes GetShader return null so Swap
            // leaves that material untouched.
            m_swapShaderIndices[i] = GetShaderIndex(materials[i], errorObject);

            if (meshesActuallySmoothed)
            {
                materials[i].EnableKeyword("NORMALS_IN_COLOUR");
            }
            else
            {
                materials[i].DisableKeyword("NORMALS_IN_COLOUR");
            }
        }
    }

    int GetShaderIndex(Material originalMaterial, Object errorObject)
    {
        string name = originalMaterial.shader.name;

        if (name == "Standard")
        {
            // Only the four lit variants are checked against the render queue. The result is
            // logged but does not change the index returned.
            ValidateLessThanAlphaTestQueue(originalMaterial, errorObject);
            return 0;
        }
        else if (name == "Standard (Specular setup)")
        {
            ValidateLessThanAlphaTestQueue(originalMaterial, errorObject);
            return 1;
        }
        else if (name == "Lanranix/StandardNoProjector")
        {
            ValidateLessThanAlphaTestQueue(originalMaterial, errorObject);
            return 2;
        }
        else if (name == "Lanranix/StandardSpecularNoProjector")
        {
            ValidateLessThanAlphaTestQueue(originalMaterial, errorObject);
            return 3;
        }
        else if (name ==  "Nothing")
        {
            // The shader named "Nothing" maps straight to the outline-only variant without the
            // queue check.
            return 5;
        }

        return -1;
    }

    public bool IsOutlineOnly(int materialIndex)
    {
        int shaderIndex = m_swapShaderIndices[materialIndex];
        return shaderIndex == 4 || shaderIndex == 5;
    }

    public int GetInitialRenderQueue(int materialIndex)
    {
        // This reads the queue of the non-overdraw variant whatever the overdraw flag says. It
        // needs a material with a recognized shader, because -1 is out of range.
        return m_originalRenderQueue[m_swapShaderIndices[materialIndex]];
    }

    protected override Shader GetShader(int materialIndex)
    {
        // For example, Standard with overdraw on gives index 0 + 6 = 6, which is
        // OutlineOverdrawStandard.
        return m_swapShaderIndices[materialIndex] >= 0 ? m_alternativeShaders[m_swapShaderIndices[materialIndex] + m_shaderIndexOffset] : null;
    }

    public static bool ValidateLessThanAlphaTestQueue(Material m, Object errorObject)
    {
        // 2450 is Unity's AlphaTest queue. Materials at or above it are rejected, and a null
        // errorObject suppresses the log.
        if (m.renderQueue >= 2450)
        {
            if (errorObject != null)
                Debug.LogError("Material " + m.name + " is in render queue " + m.renderQueue + " which is too high for the outline shader to look correct. Material needs fixing [click me]", errorObject);
            return false;
        }
        return true;
    }
}
