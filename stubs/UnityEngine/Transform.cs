// Stand-in for Unity's UnityEngine.Transform and RectTransform: the parent/child hierarchy and local/world
// position, rotation and scale; the RectTransform lays its rect out from anchors, pivot and sizeDelta.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get => parentT; set => SetParent(value); }
		public Transform root => parentT == null ? this : parentT.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];

		public Vector3 position
		{
			get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
			set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentT == null ? localRotation : parentT.rotation * localRotation;
			set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
		}

		public Vector3 up => rotation * Vector3.up;
		Vector3 lossyScale => parentT == null ? localScale : Mul(parentT.lossyScale, localScale);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Mul(localScale, p);
			return parentT == null ? v : parentT.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parentT != null)
				p = parentT.InverseTransformPoint(p);
			return Mul(Quaternion.Inverse(localRotation) * (p - localPosition), Inv(localScale));
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
				if ((t = t.children.Find(c => c.gameObject.name == part)) == null)
					return null;
			return t;
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			// Nothing here checks whether p lies below this transform, so a loop can form; Unity
			// refuses a parent that would make a transform its own ancestor.
			if (ReferenceEquals(p, parentT))
				return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			GameObject oldRoot = root.gameObject;
			parentT?.children.Remove(this);
			parentT = p;
			if (p != null)
				p.children.Add(this);
			else
			{
				gameObject.ddol = oldRoot.ddol;
				gameObject.asset = oldRoot.asset;
			}
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScale = p == null ? scale : Mul(scale, Inv(p.lossyScale));
			}
			gameObject.RefreshTree();
		}

		internal void CopyFrom(Transform s)
		{
			localPosition = s.localPosition;
			localRotation = s.localRotation;
			localScale = s.localScale;
			if (this is RectTransform r && s is RectTransform o)
			{
				r.anchorMin = o.anchorMin;
				r.anchorMax = o.anchorMax;
				r.sizeDelta = o.sizeDelta;
				r.pivot = o.pivot;
			}
		}

		static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Vector3 Inv(Vector3 a) => new Vector3(a.x == 0f ? 0f : 1f / a.x, a.y == 0f ? 0f : 1f / a.y, a.z == 0f ? 0f : 1f / a.z);
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal }

		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), sizeDelta = new Vector2(100f, 100f), pivot = new Vector2(0.5f, 0.5f);

		Vector2 ParentSize => parentT is RectTransform p ? p.rect.size : Vector2.zero;

		public Rect rect
		{
			get
			{
				Vector2 p = ParentSize;
				float w = p.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}

		// Where anchoredPosition is measured from, in the parent's local space.
		Vector2 AnchorPoint
		{
			get
			{
				if (!(parentT is RectTransform p))
					return Vector2.zero;
				Rect r = p.rect;
				return new Vector2(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
					r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
			}
		}

		/// <summary>
		/// Here localPosition is stored and anchoredPosition is derived from it, the reverse of
		/// Unity. If the parent's rect, the anchors or the pivot change later, this object keeps
		/// its localPosition and its anchoredPosition changes. Unity keeps the anchoredPosition and
		/// moves the object.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorPoint;
			set
			{
				Vector2 a = AnchorPoint;
				localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z);
			set
			{
				anchoredPosition = value;
				localPosition.z = value.z;
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 p = ParentSize;
			if (axis == Axis.Horizontal)
				sizeDelta.x = size - p.x * (anchorMax.x - anchorMin.x);
			else
				sizeDelta.y = size - p.y * (anchorMax.y - anchorMin.y);
		}
	}
}
