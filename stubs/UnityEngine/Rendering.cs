// Stand-in for Unity's rendering types (Canvas, CanvasGroup, CanvasRenderer, Renderer, Material, Mesh, textures, Sprite,
// Camera, Cloth): they keep the values set on them and draw nothing. Texture2D reads the size of PNG and JPEG data and
// writes PNG; Camera maps between screen and world with a plain perspective projection.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera;

		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;

		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
		public bool blocksRaycasts = true;
	}

	public class CanvasRenderer : Component
	{
		Material[] m_Materials = new Material[0];

		public int materialCount { get => m_Materials.Length; set => Array.Resize(ref m_Materials, value); }
		public void SetMesh(Mesh mesh) { }
		public void SetMaterial(Material material, int index) => m_Materials[index] = material;
	}

	public class Renderer : Component
	{
		Material m_Material;

		// A renderer set up without a material still answers one to write to, as Unity's gives an instance.
		public Material material { get => m_Material != null ? m_Material : (m_Material = new Material()); }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class Cloth : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public int renderQueue = 2000;

		internal Material() { }
		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			renderQueue = source.renderQueue;
		}

		public void SetColor(string name, Color value) { }
	}

	public class Mesh : Object { }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		byte[] png;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// Takes the size from PNG or JPEG data; a PNG is kept to be written back as it came.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
				png = data;
				return true;
			}
			if (data[0] != 0xFF || data[1] != 0xD8)
				return false;
			for (int i = 2; i + 9 < data.Length;)
			{
				if (data[i] != 0xFF || data[i + 1] == 0xFF) { i++; continue; }
				int marker = data[i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					height = BigEndian(data, i + 5, 2);
					width = BigEndian(data, i + 7, 2);
					png = null;
					return true;
				}
				i += marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8) ? 2 : 2 + BigEndian(data, i + 2, 2);
			}
			return false;
		}

		// The PNG it was loaded from, or a blank (transparent) PNG of its size.
		public byte[] EncodeToPNG()
		{
			if (png != null)
				return png;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				for (int y = 0; y < height; y++)
					z.Write(new byte[1 + width * 4]);
			byte[] ihdr = new byte[13];
			WriteBigEndian(ihdr, 0, width);
			WriteBigEndian(ihdr, 4, height);
			ihdr[8] = 8;
			ihdr[9] = 6;
			MemoryStream file = new MemoryStream();
			file.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			Chunk(file, "IHDR", ihdr);
			Chunk(file, "IDAT", raw.ToArray());
			Chunk(file, "IEND", new byte[0]);
			return file.ToArray();
		}

		static int BigEndian(byte[] b, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
				v = v << 8 | b[at + i];
			return v;
		}

		static void WriteBigEndian(byte[] b, int at, int v)
		{
			for (int i = 0; i < 4; i++)
				b[at + i] = (byte)(v >> (24 - 8 * i));
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, data.Length);
			for (int i = 0; i < 4; i++)
				head[4 + i] = (byte)type[i];
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			byte[] tail = new byte[4];
			WriteBigEndian(tail, 0, (int)~crc);
			s.Write(head);
			s.Write(data);
			s.Write(tail);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		// The first enabled active camera tagged "MainCamera", as in Unity.
		public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.tag == "MainCamera");

		int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		// Half the view height at distance z in front of the camera.
		float HalfHeight(float z) => z * MathF.Tan(fieldOfView * MathF.PI / 360f);

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = HalfHeight(p.z), w = h * pixelWidth / pixelHeight;
			return transform.TransformPoint(new Vector3((p.x / pixelWidth * 2f - 1f) * w, (p.y / pixelHeight * 2f - 1f) * h, p.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float h = HalfHeight(l.z), w = h * pixelWidth / pixelHeight;
			return new Vector3((l.x / w + 1f) * pixelWidth / 2f, (l.y / h + 1f) * pixelHeight / 2f, l.z);
		}
	}
}
