// Stand-in for Unity's UnityEngine.GameObject: components (the first is always a RectTransform), active state
// (self and in hierarchy), tag, layer, lookups; turning active sends Awake/OnEnable, inactive OnDisable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool activeField = true, ddol, asset;
		/// <summary>
		/// Any int is stored, where Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is taken, where Unity throws for a tag not defined in its tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			EngineHost.objects.Add(this);
			Attach(new RectTransform());
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform => (Transform)comps[0];
		public GameObject gameObject => this;
		public bool activeSelf => activeField;
		public bool activeInHierarchy => activeField && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
		internal bool IsAsset => transform.root.gameObject.asset;

		public void SetActive(bool value)
		{
			if (value == activeField)
				return;
			activeField = value;
			RefreshTree();
		}

		public T GetComponent<T>()
		{
			foreach (Component c in comps)
				if (c is T t)
					return t;
			return default;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in comps)
				if (c is T t)
					list.Add(t);
			foreach (Transform child in transform.children)
				child.gameObject.Collect(list, includeInactive);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>
		/// DisallowMultipleComponent is not checked, so a second copy is added where Unity refuses
		/// it.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (comps.Find(r.m_Type0.IsInstanceOfType) == null)
					AddComponent(r.m_Type0);
			var c = (Component)New(componentType);
			FillSerialized(c);
			Attach(c);
			(c as MonoBehaviour)?.Refresh();
			return c;
		}

		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (c is MonoBehaviour m)
				EngineHost.behaviours.Add(m);
		}

		/// <summary>
		/// The name is compared whole, where Unity also reads a name with '/' as a path down the
		/// hierarchy.
		/// </summary>
		public static GameObject Find(string name) =>
			EngineHost.objects.Find(g => !g.destroyed && g.name == name && !g.IsAsset && g.activeInHierarchy);

		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			EngineHost.objects.FindAll(g => !g.destroyed && g.tag == tag && !g.IsAsset && g.activeInHierarchy).ToArray();

		internal void Refresh()
		{
			if (EngineHost.hold > 0 || destroyed || IsAsset)
				return;
			foreach (Component c in comps.ToArray())
				(c as MonoBehaviour)?.Refresh();
		}

		internal void RefreshTree()
		{
			Refresh();
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.RefreshTree();
		}

		internal void Kill()
		{
			if (dying)
				return;
			dying = true;
			foreach (Component c in comps.ToArray())
				c.Kill();
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Kill();
			destroyed = true;
		}
	}
}
