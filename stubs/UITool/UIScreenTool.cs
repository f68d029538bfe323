// Stand-in for the UITool helper UIScreenTool (conversions between UI rectangles and screen/viewport rectangles).
using UnityEngine;

namespace UITool
{
	public static class UIScreenTool
	{
		// The rectangle a UI element covers on screen, as a normalized viewport rect (0..1, origin bottom left).
		public static Rect UIToScreenRect(Canvas canvas, RectTransform rectTransform)
		{
			var corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector3 corner in corners)
			{
				Vector2 p = WorldToScreen(canvas, corner);
				min = Vector2.Min(min, p);
				max = Vector2.Max(max, p);
			}
			return new Rect(min.x / Screen.width, min.y / Screen.height, (max.x - min.x) / Screen.width, (max.y - min.y) / Screen.height);
		}

		// Places and sizes a UI element to cover a screen rectangle, given in pixels or, when normalized, in
		// viewport units (0..1).
		public static void ScreenToUIRect(Canvas canvas, Rect screenRect, RectTransform target, bool normalized)
		{
			if (normalized)
			{
				screenRect = new Rect(screenRect.x * Screen.width, screenRect.y * Screen.height, screenRect.width * Screen.width, screenRect.height * Screen.height);
			}
			RectTransform parent = target.parent as RectTransform;
			if (parent == null)
			{
				parent = canvas.transform as RectTransform;
			}
			Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
			Vector2 min, max;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenRect.min, cam, out min);
			RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenRect.max, cam, out max);
			Vector2 size = max - min;
			Vector2 pivotPoint = min + Vector2.Scale(size, target.pivot);
			target.anchorMin = target.anchorMax = new Vector2(0.5f, 0.5f);
			target.sizeDelta = size;
			target.position = parent.TransformPoint(new Vector3(pivotPoint.x, pivotPoint.y, 0f));
		}

		private static Vector2 WorldToScreen(Canvas canvas, Vector3 world)
		{
			Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
			if (cam != null)
			{
				return cam.WorldToScreenPoint(world);
			}
			// An overlay canvas covers the screen around its own origin, one unit per pixel.
			Vector3 local = canvas.transform.InverseTransformPoint(world);
			return new Vector2(local.x + Screen.width * 0.5f, local.y + Screen.height * 0.5f);
		}
	}
}
