using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// The inspector wiring that a scene file would hold: every serialized reference of the game's components that
// is still empty gets a fresh child object carrying the field's type (a prefab field gets a prefab asset), and a
// field of a singleton's type points at the one in the scene. Arrays get the lengths that the scenes give, and an
// object made for a field gets the extra components and children that the scenes give, both keyed "Type.field".
public static class Wiring
{
	const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
	public static readonly Dictionary<string, int> Lengths = new Dictionary<string, int>();
	public static readonly Dictionary<string, Action<GameObject>> Extras = new Dictionary<string, Action<GameObject>>();
	// GameObject or Transform fields whose reference is the owner's own object (as a tween's target).
	public static readonly HashSet<string> Own = new HashSet<string>();
	// Types whose objects the scenes hold inactive at the start.
	public static readonly List<Type> Inactive = new List<Type>();

	public static void Fill(GameObject root)
	{
		var queue = new Queue<Component>(root.GetComponentsInChildren<Component>(true));
		while (queue.Count > 0)
		{
			Component c = queue.Dequeue();
			if (!IsEngine(c.GetType()))
				FillObject(c, c.GetType(), c.gameObject, queue, 0);
		}
	}

	static bool IsEngine(Type t) => (t.Namespace ?? "").StartsWith("UnityEngine") || (t.Namespace ?? "").StartsWith("System");

	static void FillObject(object o, Type type, GameObject owner, Queue<Component> queue, int depth)
	{
		for (Type t = type; t != null && !IsEngine(t); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector))
					|| !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
					continue;
				object value = f.GetValue(o);
				Type ft = f.FieldType;
				if (Referable(ft))
				{
					if (value == null || value is Object obj && !obj)
						f.SetValue(o, Make(ft, t.Name + "." + f.Name, f.Name, owner, queue));
				}
				else if (ft.IsArray && Referable(ft.GetElementType()) && Lengths.TryGetValue(t.Name + "." + f.Name, out int length))
				{
					Array a = Array.CreateInstance(ft.GetElementType(), length);
					Array old = value as Array;
					for (int i = 0; i < length; i++)
						a.SetValue(old != null && i < old.Length && (Object)old.GetValue(i) ? old.GetValue(i) : Make(ft.GetElementType(), t.Name + "." + f.Name, f.Name + i, owner, queue), i);
					f.SetValue(o, a);
				}
				else if (ft.IsArray && Nested(ft.GetElementType()) && depth < 4)
				{
					Array a = value as Array;
					if (Lengths.TryGetValue(t.Name + "." + f.Name, out int count) && (a == null || a.Length != count))
					{
						Array grown = Array.CreateInstance(ft.GetElementType(), count);
						for (int i = 0; i < count; i++)
							grown.SetValue(a != null && i < a.Length ? a.GetValue(i) : Activator.CreateInstance(ft.GetElementType()), i);
						a = grown;
					}
					if (a != null)
						for (int i = 0; i < a.Length; i++)
						{
							object item = a.GetValue(i) ?? Activator.CreateInstance(ft.GetElementType());
							FillObject(item, item.GetType(), owner, queue, depth + 1);
							a.SetValue(item, i);
						}
					f.SetValue(o, a);
				}
				else if (Nested(ft) && depth < 4)
				{
					object item = value ?? Activator.CreateInstance(ft);
					FillObject(item, ft, owner, queue, depth + 1);
					f.SetValue(o, item);
				}
			}
	}

	static bool Referable(Type t) =>
		(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && !t.IsAbstract
		&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);

	// The game's own serializable classes and structs, whose fields the inspector shows inline.
	static bool Nested(Type t) =>
		!IsEngine(t) && !t.IsPrimitive && !t.IsEnum && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
		&& (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null);

	static Object Make(Type t, string key, string name, GameObject owner, Queue<Component> queue)
	{
		if (IsSingleton(t))
		{
			Object existing = Find(t);
			if (existing)
				return existing;
		}
		if (Own.Contains(key))
			return t == typeof(GameObject) ? owner : owner.transform;
		bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
		GameObject g = prefab ? EngineHost.CreateAsset(name) : new GameObject(name);
		if (!prefab)
			g.transform.SetParent(owner.transform, false);
		Component c = t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform) ? g.transform : g.AddComponent(t);
		if (Inactive.Exists(i => i.IsInstanceOfType(c)))
			g.SetActive(false);
		if (Extras.TryGetValue(key, out Action<GameObject> extra))
			extra(g);
		foreach (Component added in g.GetComponentsInChildren<Component>(true))
			queue.Enqueue(added);
		return t == typeof(GameObject) ? g : c;
	}

	static bool IsSingleton(Type t)
	{
		for (Type b = t.BaseType; b != null; b = b.BaseType)
			if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(Singleton<>))
				return true;
		return false;
	}

	static Object Find(Type t)
	{
		foreach (Object o in Object.FindObjectsOfType<Component>())
			if (t.IsInstanceOfType(o))
				return o;
		return null;
	}
}
