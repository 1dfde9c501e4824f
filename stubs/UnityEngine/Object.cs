// Stand-in for Unity's UnityEngine.Object: names, Unity null semantics (a destroyed object equals null),
// Instantiate (a deep clone whose inner references point at the clone), Destroy at the end of the frame, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		string objName;
		internal bool destroyed, dying;

		public string name
		{
			get => this is Component c ? c.gameObject.name : objName;
			set { if (this is Component c) c.gameObject.name = value; else objName = value; }
		}

		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool Alive(Object o) => (object)o != null && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) => (object)a == null ? !Alive(b) : (object)b == null ? !Alive(a) : (object)a == b;
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static Object Instantiate(Object original) => Clone(original, null, false, false, default, default);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, false, default, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		public static void Destroy(Object obj, float t = 0f)
		{
			if (Alive(obj))
				EngineHost.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			// A Transform is skipped without a message, where Unity logs an error; assets are
			// destroyed freely, where Unity refuses unless asked to allow it.
			if (!Alive(obj) || obj.dying || obj is Transform)
				return;
			if (obj is GameObject g)
			{
				g.transform.parentT?.children.Remove(g.transform);
				g.Kill();
			}
			else if (obj is Component c)
			{
				// The component is removed even when another one on the object requires it through
				// RequireComponent; Unity refuses that.
				c.Kill();
				c.gameObject.comps.Remove(c);
			}
			else
				obj.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component)?.gameObject;
			if (g != null && g.transform.parentT == null)
				g.ddol = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)Found(typeof(T)).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Found(typeof(T)).Cast<T>().ToArray();

		static IEnumerable<Object> Found(Type type)
		{
			foreach (GameObject g in EngineHost.objects)
				if (!g.destroyed && !g.IsAsset && g.activeInHierarchy)
				{
					if (type.IsInstanceOfType(g))
						yield return g;
					foreach (Component c in g.comps)
						if (type.IsInstanceOfType(c))
							yield return c;
				}
		}

		internal static object New(Type t) =>
			t.GetConstructor(All, null, Type.EmptyTypes, null)?.Invoke(null) ?? RuntimeHelpers.GetUninitializedObject(t);

		// Clones the GameObject of a GameObject or Component with its children; Awake/OnEnable run once all is copied.
		static Object Clone(Object original, Transform parent, bool worldStays, bool place, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// A shallow copy: arrays, lists and other reference fields stay shared with the
				// original, where Unity copies the serialized fields.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root;
			EngineHost.hold++;
			try
			{
				root = CloneTree(source, map);
				foreach (KeyValuePair<Object, Object> pair in map.ToArray())
					if (pair.Key is Component c && !(c is Transform))
						CopyFields(c, pair.Value, c.GetType(), map, 0);
				root.name = source.name + "(Clone)";
				if (parent != null)
					root.transform.SetParent(parent, worldStays);
				if (place)
				{
					root.transform.position = position;
					root.transform.rotation = rotation;
				}
			}
			finally { EngineHost.hold--; }
			root.RefreshTree();
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
		{
			var g = new GameObject(s.name) { layer = s.layer, tag = s.tag, activeField = s.activeField };
			map[s] = g;
			map[s.transform] = g.transform;
			g.transform.CopyFrom(s.transform);
			foreach (Component c in s.comps.Skip(1))
			{
				var n = (Component)New(c.GetType());
				if (n is Behaviour b)
					b.enabledField = ((Behaviour)c).enabledField;
				g.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in s.transform.children)
			{
				Transform t = CloneTree(child.gameObject, map).transform;
				t.parentT = g.transform;
				g.transform.children.Add(t);
			}
			return g;
		}

		// Copies what Unity serializes: public or [SerializeField] fields of the game's types; every field of the
		// engine stand-ins (their state is their inspector values). Objects inside the clone are remapped.
		static void CopyFields(object from, object to, Type t, Dictionary<Object, Object> map, int depth)
		{
			for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || IsEngine(t) || f.IsDefined(typeof(SerializeField))) && Copyable(f.FieldType))
						f.SetValue(to, Copy(f.GetValue(from), map, depth));
		}

		// As Unity's serializer does, a game type's serialized fields are never null: classes, arrays and lists are made.
		internal static void FillSerialized(object o, int depth = 0)
		{
			for (Type t = o.GetType(); t != null && !IsEngine(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
					if (f.GetValue(o) == null && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
						&& Copyable(f.FieldType) && f.FieldType != typeof(string) && !typeof(Object).IsAssignableFrom(f.FieldType) && depth < 5)
					{
						object v = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : New(f.FieldType);
						if (!f.FieldType.IsArray && !(v is IList))
							FillSerialized(v, depth + 1);
						f.SetValue(o, v);
					}
		}

		static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

		static bool Copyable(Type t)
		{
			// Jagged arrays and lists of lists pass here, so they are copied, while Unity's
			// serializer skips nested containers.
			if (t.IsArray)
				return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Copyable(t.GetGenericArguments()[0]);
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && (t.IsDefined(typeof(SerializableAttribute), false) || IsEngine(t)) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string)
				return v;
			if (v is Object o)
				return map.TryGetValue(o, out Object n) ? n : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t.IsValueType && (IsEngine(t) || (t.Namespace ?? "").StartsWith("System")))
				return v;
			if (t.IsValueType)
			{
				CopyFields(v, v, t, map, depth + 1);
				return v;
			}
			if (depth > 10)
				return null;
			if (v is Array a)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (v is IList list)
			{
				var r = (IList)New(t);
				foreach (object x in list)
					r.Add(Copy(x, map, depth + 1));
				return r;
			}
			object c = New(t);
			CopyFields(v, c, t, map, depth + 1);
			return c;
		}
	}
}
