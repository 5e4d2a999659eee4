// Stand-in for Unity's UI (namespace UnityEngine.UI): Text and Image keep their text and colour,
// and a graphic keeps the colours of its mesh (a quad) that its mesh effects rebuild. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> vertices;
        public VertexHelper(List<UIVertex> vertices) { this.vertices = vertices; }
        public int currentVertCount { get { return vertices.Count; } }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { vertices[i] = vertex; }
    }

    public class Graphic : Behaviour
    {
        Color graphicColor = Color.white;

        /// <summary>
        /// The quad's corners: bottom left, top left, top right, bottom right.
        /// </summary>
        public List<UIVertex> vertices = new List<UIVertex>();

        public Color color { get { return graphicColor; } set { graphicColor = value; SetVerticesDirty(); } }

        public void SetVerticesDirty()
        {
            vertices = new List<UIVertex>();
            foreach (var corner in new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) })
                vertices.Add(new UIVertex { position = corner, color = color });
            foreach (var effect in gameObject.GetComponents<BaseMeshEffect>())
                effect.ModifyMesh(new VertexHelper(vertices));
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic { }

    /// <summary>
    /// Rebuilds its graphic's mesh when turned on or off.
    /// </summary>
    public abstract class BaseMeshEffect : MonoBehaviour
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
        public bool IsActive() { return enabled && gameObject.activeInHierarchy; }
        public abstract void ModifyMesh(VertexHelper vh);
        protected virtual void OnEnable() { graphic.SetVerticesDirty(); }
        protected virtual void OnDisable() { graphic.SetVerticesDirty(); }
    }
}
