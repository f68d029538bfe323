/*
 * Names object start, destroy and 3D or 2D trigger events, with None as the zero default.
 */
namespace weldetro
{
	public enum LoaderGameEvent
	{
		None,
		ObjectStart,
		ObjectDestroy,
		TriggerEnter,
		TriggerExit,
		TriggerEnter2D,
		TriggerExit2D
	}
}
