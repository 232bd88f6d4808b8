/*
 * Mesh effect that recolours a UI graphic's vertices with a two-colour gradient along its height
 * or width. ModifyMesh first scans the vertex stream for the extreme coordinates on the chosen
 * axis. It then maps each vertex's position to 0–1 within that span and blends EndColor toward
 * StartColor, shifted by Offset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
    public enum Type
    {
        Vertical,
        Horizontal
    }

    [SerializeField]
    public Type GradientType = Type.Vertical;

    [SerializeField]
    [Range(-1.5f, 1.5f)]
    public float Offset = 0f;
    [SerializeField]
    private Color32 StartColor = Color.white;
    [SerializeField]
    private Color32 EndColor = Color.black;

    /// <summary>
    /// Runs whenever the graphic rebuilds its mesh. It is skipped while the component is inactive
    /// or the mesh is empty, which also keeps vertices[0] below valid.
    /// </summary>
    public override void ModifyMesh(VertexHelper helper)
    {

        if (!IsActive() || helper.currentVertCount == 0)
            return;

        List<UIVertex> vertices = new List<UIVertex>();
        helper.GetUIVertexStream(vertices);

        int count = vertices.Count;

        switch (GradientType)
        {
            case Type.Vertical:

                float bottomY = vertices[0].position.y;
                float topY = vertices[0].position.y;

                float y = 0.0f;

                for (int i = count - 1; i >= 1; --i)
                {
                    y = vertices[i].position.y;

                    if (y > topY)
                        topY = y;
                    else if (y < bottomY)
                        bottomY = y;
                }

                float 

                uiElementHeight = 1f / (topY - bottomY);

                UIVertex vertexV = new UIVertex();
                for (int i = 0; i < helper.currentVertCount; ++i)
                {
                    helper.PopulateUIVertex(ref vertexV, i);
                    // Color32.Lerp clamps its factor to 0–1. With bottomY -50 and topY 50 the
                    // scale is 0.01, so a vertex at y 0 gets 0.5, halfway between the colours. An
                    // Offset of 0.25 lowers that to 0.25, nearer EndColor, and anything past the
                    // ends saturates to a single colour.
                    vertexV.color = Color32.Lerp(EndColor, StartColor, ((vertexV.position.y - bottomY) * uiElementHeight) - Offset);
                    helper.SetUIVertex(vertexV, i);
                }

                break;
            case Type.Horizontal:

                float leftX = vertices[0].position.x;
                float rightX = vertices[0].position.x;

                float x = 0.0f;

                for (int i = count - 1; i >= 1; --i)
                {
                    x = vertices[i].position.x;

                    if (x > rightX)
                        rightX = x;
                    else if (x < leftX)
                        leftX = x;
                }

                float uiElementWidth = 1f / (rightX - leftX );

                UIVertex vertexH = new UIVertex();
                for (int i = 0; i < helper.currentVertCount; ++i)
                {
                    helper.PopulateUIVertex(ref vertexH, i);
                    // Same mapping along x: the leftmost vertex gets EndColor and the rightmost
                    // gets StartColor.
                    vertexH.color = Color32.Lerp(EndColor, StartColor, ((vertexH.position.x - leftX) * uiElementWidth) - Offset);
                    helper.SetUIVertex(vertexH, i);
                }

                break;
            default:                  
                break;
        }
    }
}
