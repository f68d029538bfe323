/*
 * Internal paging contract to change or query the page, toggle lerp, and start a screen change.
 */
namespace UnityEngine.UI.Extensions
{
	internal interface IScrollSnap
	{
		void ChangePage(int page);

		void SetLerp(bool value);

		int CurrentPage();

		void StartScreenChange();
	}
}
