/*
 * Holds a page index and count for a paged panel, and resets the index to zero whenever the
 * component is enabled.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace PRIBETRO
{
	public class FBSubWizardPage : SerializedMonoBehaviour
	{
		[SerializeField]
		protected int m_NumPages;
		[SerializeField]
		protected int m_PageIndex = -1;

		public int pageIndex
		{
			get { return m_PageIndex; }
			set { m_PageIndex = value; }
		}

		public int numPages
		{
			get { return m_NumPages; }
			set { m_NumPages = value; }
		}

		public bool IsFirstPage()
		{
			return (pageIndex == 0);
		}

		public bool IsLastPage()
		{
			// With numPages 3, index 2 or higher counts as last.
			return (pageIndex >= numPages - 1);
		}

		public virtual void OnEnable()
		{
			pageIndex = 0;
		}

		public virtual void OnPageEnable()
		{
		}

		public virtual void OnPageDisable()
		{
		}
	}
}
