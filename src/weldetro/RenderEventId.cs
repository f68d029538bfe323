/*
 * Names render stages in order; RENDER_EVENT_COUNT is 4, the number of stages before it.
 */
namespace weldetro
{
	public enum RenderEventId
	{
		RENDER_EVENT_PRECULL,
		RENDER_EVENT_PRE_RENDER,
		RENDER_EVENT_PLUGIN_RENDER,
		RENDER_EVENT_POST_RENDER,
		RENDER_EVENT_COUNT
	}
}
