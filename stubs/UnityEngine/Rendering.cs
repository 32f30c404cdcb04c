// Stand-in for Unity's rendering types: plain holders of their values (nothing is drawn), a perspective Camera, and textures that encode to PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;

        public Material() { }

        public Material(Material source)
        {
            color = source.color;
            name = source.name;
        }
    }

    public class Renderer : Component
    {
        Material _sharedMaterial = new Material();
        bool _instanced;

        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return _sharedMaterial; }
            set { _sharedMaterial = value; _instanced = false; }
        }

        public Material material
        {
            get
            {
                if (!_instanced && _sharedMaterial != null)
                {
                    // The copy keeps the source name unchanged, while Unity adds " (Instance)" to
                    // the name of a material it clones this way.
                    _sharedMaterial = new Material(_sharedMaterial);
                    _instanced = true;
                }
                return _sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        /// <summary>
        /// The result is a unit cube placed by the transform, and any mesh is ignored; Unity takes
        /// a renderer's bounds from its mesh.
        /// </summary>
        public Bounds bounds { get { return Physics.BoxOf(transform, Vector3.zero, Vector3.one).Bounds; } }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
    }

    public static class Gizmos
    {
        public static Color color;

        /// <summary>
        /// Nothing is drawn, where Unity draws the wire cube in the Scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        internal readonly Color32[] Pixels;

        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            Pixels = new Color32[width * height];
        }
    }

    public class Texture2D : Texture
    {
        readonly TextureFormat _format;
        readonly Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _format = format;
            _pixels = new Color32[width * height];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            // With no active RenderTexture, the method leaves the texture unchanged, whereas Unity
            // reads from the screen.
            if (from == null)
                return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height)
                        _pixels[dy * width + dx] = from.Pixels[sy * from.width + sx];
                }
        }

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            bool alpha = _format == TextureFormat.RGBA32;
            int channels = alpha ? 4 : 3;
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    if (alpha)
                        raw.WriteByte(c.a);
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteInt(header, width);
            WriteInt(header, height);
            header.Write(new byte[] { 8, (byte)(channels == 4 ? 6 : 2), 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(Stream s, int value)
        {
            s.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            WriteInt(s, data.Length);
            s.Write(chunk, 0, chunk.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in chunk)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(s, (int)~crc);
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get { return Host.FindLive(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        public void ResetAspect() { }

        /// <summary>
        /// Nothing is drawn, so a RenderTexture keeps whatever pixels it holds, all zero when new,
        /// and ReadPixels copies those.
        /// </summary>
        public void Render() { }

        float HalfHeight(float depth) { return depth * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(d.z), w = h * aspect;
            return new Vector3((d.x / w + 1f) * 0.5f, (d.y / h + 1f) * 0.5f, d.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z), w = h * aspect;
            var d = new Vector3((position.x / pixelWidth * 2f - 1f) * w, (position.y / pixelHeight * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * d;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
