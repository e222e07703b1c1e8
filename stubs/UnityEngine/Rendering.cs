// Stand-in for the Unity engine: renderers keep the colours set on them, the camera is an orthographic view
// of 800 x 600 pixels; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's rendering classes so callers can run without the engine; Shader.Find here
    /// always returns a new shader with the requested name, whereas Unity returns null for a shader
    /// it cannot find.
    /// </summary>
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { name = shader?.name; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default;
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

        public void GetPropertyBlock(MaterialPropertyBlock block)
        {
            block.colors.Clear();
            foreach (var pair in properties.colors) block.colors[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Merges the block's colours into those already stored, so earlier colours missing from
        /// the block are kept, whereas Unity replaces the renderer's whole block.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock block)
        {
            foreach (var pair in block.colors) properties.colors[pair.Key] = pair.Value;
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];
        public Material material;
        public Color startColor, endColor;
        public float startWidth, endWidth;
        public bool useWorldSpace;

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    // Nothing is animated in the stand-in.
    public class Animator : Behaviour
    {
        public void SetInteger(string name, int value) { }
    }

    public class Camera : Behaviour
    {
        private const float OrthographicSize = 5f, Width = 800f, Height = 600f;
        private const float UnitsPerPixel = 2f * OrthographicSize / Height;

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        public Ray ScreenPointToRay(Vector3 position) =>
            new Ray(transform.position + transform.right * ((position.x - Width / 2f) * UnitsPerPixel)
                    + transform.up * ((position.y - Height / 2f) * UnitsPerPixel), transform.forward);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return new Vector3(Vector3.Dot(offset, transform.right) / UnitsPerPixel + Width / 2f,
                Vector3.Dot(offset, transform.up) / UnitsPerPixel + Height / 2f, Vector3.Dot(offset, transform.forward));
        }
    }
}
