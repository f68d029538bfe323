/*
 * Contract for objects with selected and pre-selected states and a Transform.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
	public interface IBoxSelectable
	{
		bool selected { get; set; }

		bool preSelected { get; set; }

		Transform transform { get; }
	}
}
