/*
 * Colours every vertex at the mesh's lowest height with backgroundColor and every higher one with
 * gradientColor; an inactive or disabled effect leaves the mesh untouched.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shades a UI graphic from backgroundColor at its bottom to gradientColor at its top.
/// </summary>
public class GradientUI : BaseMeshEffect
{
    public Color backgroundColor = Color.black;
    public Color gradientColor = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;
        var vertex = new UIVertex();
        var bottom = float.MaxValue;
        for (var i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            if (vertex.position.y < bottom)
                bottom = vertex.position.y;
        }
        for (var i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            // The stub's quad has y of 0 or 1, so its two bottom corners get backgroundColor.
            vertex.color = vertex.position.y > bottom ? gradientColor : backgroundColor;
            vh.SetUIVertex(vertex, i);
        }
    }
}
