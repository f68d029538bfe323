/*
 * Per-page hooks that FBWizardBase calls when it hides or shows this page's object.
 */
using Sirenix.OdinInspector;

using UnityEngine;


namespace PRIBETRO
{
	public class FBWizardPage : SerializedMonoBehaviour
	{
		public virtual void OnPageEnable()
		{
		}

		public virtual void OnPageDisable()
		{
		}
	}
}
