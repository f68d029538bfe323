// Stand-in for the MaterialUI package's components that src uses (MaterialButton, TabView, MaterialSlider, DialogSimpleList).
using UnityEngine;
using UnityEngine.UI;

namespace MaterialUI
{
	public class MaterialButton : MonoBehaviour
	{
	}

	public class TabView : MonoBehaviour
	{
		// Index of the page the tab view shows.
		public int currentPage { get; set; }
	}

	public class MaterialSlider : MonoBehaviour
	{
		[SerializeField]
		private Slider m_Slider;

		// The Unity slider this material slider drives (the one on its own GameObject unless set in the scene).
		public Slider slider
		{
			get
			{
				if (m_Slider == null)
				{
					m_Slider = GetComponent<Slider>();
				}
				return m_Slider;
			}
		}
	}

	public class DialogSimpleList : MonoBehaviour
	{
	}
}
