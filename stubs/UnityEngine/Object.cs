// Stand-in for the Unity engine's scene objects: Object, GameObject, Component, Transform and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything in a scene; a destroyed object compares equal to null, as in Unity
	/// </summary>
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Clones the object's GameObject with its children and components; the clone wakes at once
		/// when it is active
		/// </summary>
		public static Object Instantiate(Object original)
		{
			return Instantiate(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiate(original, t =>
			{
				t.position = position;
				t.rotation = rotation;
			});
		}

		/// <summary>
		/// Clones the object; place sets the clone's transform before it wakes
		/// </summary>
		private static Object Instantiate(Object original, Action<Transform> place)
		{
			GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject copy = source.CloneInto(null, map);
			foreach (object clone in map.Values)
			{
				Component component = clone as Component;
				if (component != null)
				{
					component.RemapFields(map);
				}
			}
			if (place != null)
			{
				place(copy.transform);
			}
			copy.WakeUp();
			return (Object)map[original];
		}

		/// <summary>
		/// Destroys the object at the end of the frame
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				Engine.destroyQueue.Add(obj);
			}
		}

		/// <summary>
		/// Keeps the object's root when a level is loaded
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject gameObject = obj is GameObject ? (GameObject)obj : ((Component)obj).gameObject;
			gameObject.transform.root.gameObject.keptOnLoad = true;
		}

		/// <summary>
		/// The components of the type on the active objects of the scene, as an array of that type
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (GameObject gameObject in GameObject.sceneObjects)
			{
				if (gameObject.activeInHierarchy)
				{
					found.AddRange(gameObject.components.Where(c => type.IsInstanceOfType(c)));
				}
			}
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.ToArray().CopyTo(result, 0);
			return result;
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool keptOnLoad;
		internal bool isPrefab;
		private bool active = true;

		public string tag = "Untagged";
		public int layer;
		public readonly Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			sceneObjects.Add(this);
		}

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject gameObject { get { return this; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null ? !isPrefab : transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Makes this object a prefab: it leaves the scene and is only cloned by Instantiate
		/// </summary>
		public void MarkAsPrefab()
		{
			isPrefab = true;
		}

		public void SetActive(bool value)
		{
			active = value;
			WakeUp();
		}

		/// <summary>
		/// Runs Awake on the components of this object and its children that are active and have not woken
		/// </summary>
		internal void WakeUp()
		{
			if (!activeInHierarchy)
			{
				return;
			}
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
			{
				behaviour.Wake();
			}
			foreach (Transform child in transform.children.ToList())
			{
				child.gameObject.WakeUp();
			}
		}

		public T GetComponent<T>() where T : class
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		/// <summary>
		/// The first such component on this object or below it, among the active ones
		/// </summary>
		public T GetComponentInChildren<T>() where T : class
		{
			T found = activeInHierarchy ? GetComponent<T>() : null;
			foreach (Transform child in transform.children)
			{
				found = found ?? child.gameObject.GetComponentInChildren<T>();
			}
			return found;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			Attach(component);
			if (component is MonoBehaviour && activeInHierarchy)
			{
				(component as MonoBehaviour).Wake();
			}
			return component;
		}

		internal void Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
		}

		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject gameObject in sceneObjects)
			{
				if (gameObject.name == path[0] && gameObject.activeInHierarchy)
				{
					Transform found = path.Length == 1 ? gameObject.transform : gameObject.transform.Find(string.Join("/", path, 1, path.Length - 1));
					if (found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return sceneObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		/// <summary>
		/// Calls the named method on every component of this object that has it; a string argument is
		/// converted to the method's parameter type
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component component in components.ToList())
			{
				MethodInfo method = Engine.FindMethod(component.GetType(), methodName, value == null ? 0 : 1);
				if (method == null)
				{
					continue;
				}
				object[] args = new object[0];
				if (value != null)
				{
					Type parameter = method.GetParameters()[0].ParameterType;
					args = new object[] { value is string && parameter.IsEnum ? Enum.Parse(parameter, (string)value)
						: value is string && parameter != typeof(string) ? Convert.ChangeType(value, parameter) : value };
				}
				Engine.Invoke(component, method, args);
			}
		}

		internal GameObject CloneInto(Transform parent, Dictionary<object, object> map)
		{
			GameObject copy = new GameObject(name);
			copy.active = active;
			copy.tag = tag;
			copy.layer = layer;
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			copy.transform.SetParent(parent, false);
			foreach (Component component in components.Skip(1))
			{
				Component clone = component.Clone();
				copy.Attach(clone);
				map[component] = clone;
			}
			foreach (Transform child in transform.children)
			{
				child.gameObject.CloneInto(copy.transform, map);
			}
			return copy;
		}

		internal void DestroyNow()
		{
			foreach (Transform child in transform.children.ToList())
			{
				child.gameObject.DestroyNow();
			}
			foreach (Component component in components.ToList())
			{
				component.DestroyNow();
			}
			destroyed = true;
			transform.SetParent(null, false);
			sceneObjects.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// A copy of this component for a cloned object
		/// </summary>
		internal virtual Component Clone()
		{
			Component clone = (Component)MemberwiseClone();
			clone.destroyed = false;
			return clone;
		}

		/// <summary>
		/// Points fields that refer into the cloned hierarchy at the clones
		/// </summary>
		internal void RemapFields(Dictionary<object, object> map)
		{
			for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					object value = field.GetValue(this);
					object clone;
					if (value != null && !field.FieldType.IsValueType && map.TryGetValue(value, out clone))
					{
						field.SetValue(this, clone);
					}
				}
			}
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class Coroutine
	{
	}

	/// <summary>
	/// Script base class: the engine calls Awake, Start, FixedUpdate, Update and OnDestroy by name
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		internal void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				Engine.behaviours.Add(this);
				Engine.Call(this, "Awake");
			}
		}

		/// <summary>
		/// Runs the coroutine to its end at once
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext())
			{
				IEnumerator inner = routine.Current as IEnumerator;
				if (inner != null)
				{
					StartCoroutine(inner);
				}
			}
			return new Coroutine();
		}

		internal override Component Clone()
		{
			MonoBehaviour clone = (MonoBehaviour)base.Clone();
			clone.awoken = false;
			clone.started = false;
			return clone;
		}

		internal override void DestroyNow()
		{
			if (awoken)
			{
				Engine.Call(this, "OnDestroy");
			}
			Engine.behaviours.Remove(this);
			base.DestroyNow();
		}
	}

	/// <summary>
	/// Position, rotation and scale of a GameObject, and its place among parent and children
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 oldPosition = position;
			Quaternion oldRotation = rotation;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = oldPosition;
				rotation = oldRotation;
			}
			gameObject.WakeUp();
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			Vector3 scale = lossyScale;
			return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
		}

		/// <summary>
		/// The child at the "A/B" path, active or not
		/// </summary>
		public Transform Find(string path)
		{
			Transform found = this;
			foreach (string part in path.Split('/'))
			{
				found = found.children.FirstOrDefault(c => c.name == part);
				if (found == null)
				{
					return null;
				}
			}
			return found;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}
}
