/*
 * Fuselage panel adding nothing to ComponentConfigPanel's own behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace weldetro
{
	public class ComponentConfigFuselage : ComponentConfigPanel
	{
	}
}
