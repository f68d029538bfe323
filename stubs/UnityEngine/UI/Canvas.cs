// Stand-in for Unity's UnityEngine.Canvas (engine not in this repository).
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }

		public Camera worldCamera { get; set; }

		public int sortingOrder { get; set; }

		// Layout here is computed when it is read (RectTransform.rect), so there is nothing pending to flush.
		public static void ForceUpdateCanvases()
		{
		}
	}
}
