/*
 * Tells whether a resource came from the local cache or from the server.
 */
namespace VLabResource
{
	public enum DownResSource
	{
		ReturnFromCache,
		DownFromServer
	}
}
