/*
 * Adds a URL, an integer timeout and a target file to ITask.
 */
namespace VLabResource
{
	internal interface IDownloadTask : ITask
	{
		string Url { get; }
		int TimeOut { get; }
		string SaveFile { get; }
	}
}
