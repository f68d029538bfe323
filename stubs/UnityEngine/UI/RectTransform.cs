// Stand-in for Unity's UnityEngine.RectTransform and RectTransformUtility (engine not in this repository).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public RectTransform()
		{
		}

		public Vector2 anchorMin
		{
			get { return m_AnchorMin; }
			set { KeepAnchoredPositions(() => m_AnchorMin = value); }
		}

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { KeepAnchoredPositions(() => m_AnchorMax = value); }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { KeepAnchoredPositions(() => m_Pivot = value); }
		}

		public Vector2 sizeDelta
		{
			get { return m_SizeDelta; }
			set { KeepAnchoredPositions(() => m_SizeDelta = value); }
		}

		// The rectangle in local space: the anchors' share of the parent's size plus sizeDelta, around the
		// pivot. The root of a screen-space canvas covers the screen.
		public Rect rect
		{
			get
			{
				float w, h;
				if (IsScreenCanvasRoot())
				{
					w = Screen.width;
					h = Screen.height;
				}
				else
				{
					Rect p = ParentRect();
					w = p.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
					h = p.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
				}
				return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
			}
		}

		// The pivot's position relative to the reference point of the anchors.
		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 a = AnchorReference();
				Vector3 lp = localPosition;
				return new Vector2(lp.x - a.x, lp.y - a.y);
			}
			set
			{
				Vector2 a = AnchorReference();
				localPosition = new Vector3(value.x + a.x, value.y + a.y, localPosition.z);
			}
		}

		public Vector3 anchoredPosition3D
		{
			get
			{
				Vector2 ap = anchoredPosition;
				return new Vector3(ap.x, ap.y, localPosition.z);
			}
			set
			{
				Vector2 a = AnchorReference();
				localPosition = new Vector3(value.x + a.x, value.y + a.y, value.z);
			}
		}

		// The corners of rect in world space: bottom left, top left, top right, bottom right.
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		// Unity keeps the anchored positions (its stored state) of this rectangle and of the ones inside it
		// when the layout changes; here the local positions follow them.
		void KeepAnchoredPositions(Action change)
		{
			var kept = new List<KeyValuePair<RectTransform, Vector2>>();
			Collect(this, kept);
			change();
			foreach (var kv in kept)
				kv.Key.anchoredPosition = kv.Value;
		}

		static void Collect(RectTransform rt, List<KeyValuePair<RectTransform, Vector2>> kept)
		{
			kept.Add(new KeyValuePair<RectTransform, Vector2>(rt, rt.anchoredPosition));
			for (int i = 0; i < rt.childCount; i++)
			{
				RectTransform c = rt.GetChild(i) as RectTransform;
				if (c != null)
					Collect(c, kept);
			}
		}

		bool IsScreenCanvasRoot()
		{
			if (parent is RectTransform || gameObject == null)
				return false;
			Canvas canvas = gameObject.GetComponent<Canvas>();
			return canvas != null && canvas.renderMode != RenderMode.WorldSpace;
		}

		Rect ParentRect()
		{
			RectTransform p = parent as RectTransform;
			return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
		}

		Vector2 AnchorReference()
		{
			Rect p = ParentRect();
			float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
			float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
			return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
		}
	}

	public static class RectTransformUtility
	{
		// Casts the screen point into the plane of the rectangle and gives the hit in the rectangle's local
		// space. Without a camera the ray goes straight along z; a Screen Space - Overlay canvas (the one the
		// rectangle is in) covers the screen around its own origin, one unit per pixel.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin, direction;
			Canvas canvas = rect.GetComponentInParent<Canvas>();
			Transform root = canvas != null ? canvas.transform : rect.root;
			if (cam != null)
			{
				Ray ray = cam.ScreenPointToRay(screenPoint);
				origin = ray.origin;
				direction = ray.direction;
			}
			else if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				origin = root.TransformPoint(new Vector3(screenPoint.x - Screen.width * 0.5f, screenPoint.y - Screen.height * 0.5f, -100f));
				direction = root.TransformDirection(Vector3.forward);
			}
			else
			{
				origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
				direction = Vector3.forward;
			}
			Vector3 normal = rect.rotation * Vector3.back;
			float denom = Vector3.Dot(direction, normal);
			if (Mathf.Abs(denom) < 1e-6f)
				return false;
			float enter = Vector3.Dot(rect.position - origin, normal) / denom;
			Vector3 hit = origin + direction * enter;
			localPoint = rect.InverseTransformPoint(hit);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			return RectangleContainsScreenPoint(rect, screenPoint, null);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local))
				return false;
			return rect.rect.Contains(local);
		}
	}
}
