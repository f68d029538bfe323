/*
 * Names the two autocomplete search choices, ArraySort and Linq.
 */
namespace UnityEngine.UI.Extensions
{
	public enum AutoCompleteSearchType
	{
		ArraySort,
		Linq
	}
}
