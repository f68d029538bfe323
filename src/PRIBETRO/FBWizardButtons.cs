/*
 * Empty Odin-serialized component with no members of its own.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace PRIBETRO
{
	public class FBWizardButtons : SerializedMonoBehaviour
	{
	}
}
