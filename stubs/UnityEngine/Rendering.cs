// Stand-in for the Unity engine's meshes, renderers, materials, textures, cameras, GUI textures and
// physics ray casts. Nothing is drawn: the data is kept and read as Unity would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Mesh : Object
	{
		/// <summary>
		/// The arrays are plain fields here, so writing one element (mesh.vertices[i] = ...)
		/// changes the mesh. In Unity each getter returns a copy, so such a write is lost.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors = new Color[0];
			triangles = new int[0];
		}

		public Bounds bounds
		{
			get
			{
				Bounds bounds = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
				foreach (Vector3 vertex in vertices)
				{
					bounds.Encapsulate(vertex);
				}
				return bounds;
			}
		}
	}

	public class MeshFilter : Component
	{
		private Mesh ownMesh;

		public Mesh sharedMesh;

		/// <summary>
		/// This filter's own mesh, made on first use
		/// </summary>
		public Mesh mesh
		{
			get
			{
				if (ownMesh == null)
				{
					ownMesh = new Mesh();
					if (sharedMesh != null)
					{
						// The arrays are shared with sharedMesh here rather than copied as in
						// Unity.
						ownMesh.vertices = sharedMesh.vertices;
						ownMesh.uv = sharedMesh.uv;
						ownMesh.colors = sharedMesh.colors;
						ownMesh.triangles = sharedMesh.triangles;
					}
					sharedMesh = ownMesh;
				}
				return ownMesh;
			}
			set
			{
				ownMesh = value;
				sharedMesh = value;
			}
		}

		internal override Component Clone()
		{
			MeshFilter clone = (MeshFilter)base.Clone();
			clone.ownMesh = null;
			return clone;
		}
	}

	public class Collider : Component
	{
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public class Renderer : Component
	{
		private bool instanced;

		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public Material sharedMaterial;

		/// <summary>
		/// This renderer's own copy of its material, made on first use
		/// </summary>
		public Material material
		{
			get
			{
				if (!instanced)
				{
					sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
					instanced = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				instanced = true;
			}
		}

		/// <summary>
		/// The world-space box around the mesh of this object's MeshFilter
		/// </summary>
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Vector3[] vertices = filter == null || filter.sharedMesh == null ? new Vector3[0] : filter.sharedMesh.vertices;
				Bounds bounds = new Bounds(transform.position, Vector3.zero);
				for (int i = 0; i < vertices.Length; i++)
				{
					Vector3 point = transform.TransformPoint(vertices[i]);
					if (i == 0)
					{
						bounds = new Bounds(point, Vector3.zero);
					}
					bounds.Encapsulate(point);
				}
				return bounds;
			}
		}

		internal override Component Clone()
		{
			Renderer clone = (Renderer)base.Clone();
			clone.instanced = false;
			return clone;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class ParticleRenderer : Renderer
	{
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Texture mainTexture;

		public Material()
		{
			colors["_Color"] = Color.white;
		}

		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Color GetColor(string propertyName)
		{
			Color value;
			return colors.TryGetValue(propertyName, out value) ? value : Color.clear;
		}

		public void SetColor(string propertyName, Color value)
		{
			colors[propertyName] = value;
		}
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	/// <summary>
	/// A texture whose pixels are kept in memory, allocated on first use
	/// </summary>
	public class Texture2D : Texture
	{
		private Color[] pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		private Color[] Pixels
		{
			get
			{
				if (pixels == null || pixels.Length != width * height)
				{
					pixels = new Color[width * height];
				}
				return pixels;
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels.Clone();
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(Pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
			}
			return block;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, width, height, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				Array.Copy(colors, j * blockWidth, Pixels, (y + j) * width + x, blockWidth);
			}
		}

		/// <summary>
		/// Apply does nothing here, since nothing is drawn; in Unity it uploads the pixels to the
		/// graphics card.
		/// </summary>
		public void Apply()
		{
		}

		/// <summary>
		/// Lays the textures out in rows, resizes this texture to hold them and returns each one's
		/// rectangle in UV space (0 to 1)
		/// </summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
		{
			// makeNoLongerReadable is ignored, so the pixels stay readable. Textures that overflow
			// maximumAtlasSize only wrap to a new row, unlike Unity, which scales the textures
			// down to fit.
			int x = 0;
			int y = 0;
			int rowHeight = 0;
			int usedWidth = 0;
			RectInt[] places = new RectInt[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				if (x + textures[i].width > maximumAtlasSize)
				{
					x = 0;
					y += rowHeight + padding;
					rowHeight = 0;
				}
				places[i] = new RectInt { x = x, y = y, w = textures[i].width, h = textures[i].height };
				x += textures[i].width + padding;
				rowHeight = Math.Max(rowHeight, textures[i].height);
				usedWidth = Math.Max(usedWidth, x);
			}
			width = Math.Max(1, usedWidth);
			height = Math.Max(1, y + rowHeight);
			pixels = null;
			Rect[] rects = new Rect[textures.Length];
			for (int i = 0; i < textures.Length; i++)
			{
				RectInt p = places[i];
				SetPixels(p.x, p.y, p.w, p.h, textures[i].GetPixels());
				rects[i] = new Rect((float)p.x / width, (float)p.y / height, (float)p.w / width, (float)p.h / height);
			}
			return rects;
		}

		private struct RectInt
		{
			public int x;
			public int y;
			public int w;
			public int h;
		}
	}

	/// <summary>
	/// A perspective camera; main is the active one tagged "MainCamera"
	/// </summary>
	public class Camera : Behaviour
	{
		public float depth;
		public float fieldOfView = 60f;

		public static Camera main
		{
			get
			{
				GameObject found = GameObject.FindGameObjectsWithTag("MainCamera").FirstOrDefault();
				return found == null ? null : found.GetComponent<Camera>();
			}
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			float aspect = (float)Screen.width / Screen.height;
			float px = (2f * position.x / Screen.width - 1f) * tan * aspect;
			float py = (2f * position.y / Screen.height - 1f) * tan;
			// The ray starts at the camera's position here, whereas Unity's starts on the camera's
			// near plane.
			return new Ray(transform.position, transform.rotation * new Vector3(px, py, 1f));
		}
	}

	/// <summary>
	/// A screen-space texture: its rectangle is the viewport box at its position, scaled by its
	/// localScale
	/// </summary>
	public class GUITexture : Behaviour
	{
		public bool HitTest(Vector3 screenPosition)
		{
			Vector3 position = transform.position;
			Vector3 scale = transform.localScale;
			Rect rect = new Rect((position.x - scale.x / 2f) * Screen.width, (position.y - scale.y / 2f) * Screen.height,
				scale.x * Screen.width, scale.y * Screen.height);
			return rect.Contains(screenPosition);
		}
	}

	public static class LayerMask
	{
		/// <summary>
		/// The engine's built-in layers, then at 8 the game's own "Character" layer from its project settings
		/// </summary>
		private static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Character" };

		/// <summary>
		/// The layer's index, or -1 where no layer has that name
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(layers, layerName);
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			// The default mask here is -1, every layer, unlike Unity, whose default leaves out the
			// "Ignore Raycast" layer.
			return Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
		}

		/// <summary>
		/// The nearest hit of the ray on the triangles of the active MeshColliders in the layer mask
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { distance = maxDistance };
			bool hit = false;
			// Only MeshColliders are tested here, while Unity ray casts hit colliders of every
			// kind.
			foreach (MeshCollider collider in Object.FindObjectsOfType(typeof(MeshCollider)))
			{
				if (collider.sharedMesh == null || ((1 << collider.gameObject.layer) & layerMask) == 0)
				{
					continue;
				}
				Transform transform = collider.transform;
				Vector3[] vertices = collider.sharedMesh.vertices;
				int[] triangles = collider.sharedMesh.triangles;
				Bounds box = collider.sharedMesh.bounds;
				Vector3 localOrigin = transform.InverseTransformPoint(ray.origin);
				Vector3 localEnd = transform.InverseTransformPoint(ray.GetPoint(Math.Min(hitInfo.distance, 1e5f)));
				if (!SegmentTouchesBox(localOrigin, localEnd, box))
				{
					continue;
				}
				for (int i = 0; i + 2 < triangles.Length; i += 3)
				{
					float distance;
					if (Intersect(ray, transform.TransformPoint(vertices[triangles[i]]), transform.TransformPoint(vertices[triangles[i + 1]]),
						transform.TransformPoint(vertices[triangles[i + 2]]), out distance) && distance < hitInfo.distance)
					{
						hitInfo = new RaycastHit { distance = distance, point = ray.GetPoint(distance), collider = collider };
						hit = true;
					}
				}
			}
			return hit;
		}

		private static bool SegmentTouchesBox(Vector3 a, Vector3 b, Bounds box)
		{
			Vector3 low = Vector3.Min(a, b) - Vector3.one * 1e-3f;
			Vector3 high = Vector3.Max(a, b) + Vector3.one * 1e-3f;
			return low.x <= box.max.x && high.x >= box.min.x && low.y <= box.max.y && high.y >= box.min.y && low.z <= box.max.z && high.z >= box.min.z;
		}

		/// <summary>
		/// Ray against the front (clockwise) face of a triangle (Moller-Trumbore)
		/// </summary>
		private static bool Intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
		{
			distance = 0f;
			Vector3 edge1 = b - a;
			Vector3 edge2 = c - a;
			Vector3 p = Vector3.Cross(ray.direction, edge2);
			float determinant = Vector3.Dot(edge1, p);
			if (determinant < 1e-8f)
			{
				return false;
			}
			Vector3 t = ray.origin - a;
			float u = Vector3.Dot(t, p) / determinant;
			Vector3 q = Vector3.Cross(t, edge1);
			float v = Vector3.Dot(ray.direction, q) / determinant;
			distance = Vector3.Dot(edge2, q) / determinant;
			return u >= 0f && v >= 0f && u + v <= 1f && distance >= 0f;
		}
	}
}
