/*
 * Names the two navigation choices, Auto and Manual.
 */
namespace UnityEngine.UI.Extensions
{
	public enum NavigationMode
	{
		Auto,
		Manual
	}
}
