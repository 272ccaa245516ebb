/*
 * Lifecycle states, Idle through Finished, reported by ITask.State.
 */
namespace VLabResource
{
	public enum TaskState
	{
		Idle,
		Working,
		Block,
		Pause,
		Error,
		Stop,
		Finished
	}
}
