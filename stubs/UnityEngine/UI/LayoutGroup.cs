// Stand-in for Unity's UnityEngine.UI layout groups (LayoutGroup, GridLayoutGroup; engine not in this repository).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] int m_ConstraintCount = 2;

		protected GridLayoutGroup()
		{
		}

		public int constraintCount
		{
			get { return m_ConstraintCount; }
			set { m_ConstraintCount = Mathf.Max(1, value); }
		}
	}
}
