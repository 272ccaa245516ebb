/*
 * An ITask that also carries a string Key, which is how IIntMndDownTaskManager refers to it.
 */
namespace VLabResource
{
	internal interface IIntMndDownTask : ITask
	{
		string Key { get; }
	}
}
