/*
 * Explicitly numbered execution modes; EXECUTION_MODE_COUNT is 4, the number of modes before it.
 */
namespace weldetro
{
	public enum ExecutionMode
	{
		EXECUTION_MODE_FREE = 0,
		EXECUTION_MODE_PARALLEL = 1,
		EXECUTION_MODE_FIXED = 2,
		EXECUTION_MODE_EXTERNAL = 3,
		EXECUTION_MODE_COUNT = 4
	}
}
