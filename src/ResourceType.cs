/*
 * Kinds of resource, numbered 0 to 5 in declared order, from Component to Resource.
 */
namespace VLabResource
{
	public enum ResourceType
	{
		Component,
		Equipment,
		Drug,
		Exp_Installation,
		Chemical_Config,
		Resource,
    }
}
