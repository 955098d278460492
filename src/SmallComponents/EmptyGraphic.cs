using UnityEngine.UI;

/// <summary>
/// Graphic that draws nothing: its mesh is cleared, while its rect can still act as a raycast
/// target.
/// </summary>
public class EmptyGraphic: Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
