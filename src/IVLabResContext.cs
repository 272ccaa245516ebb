/*
 * Gathers the shared services used inside the resource module: config, equipment and engine
 * registries, platform core, both task managers, web requests and the file cache.
 */
using VLab.WebRquest;
using VLabPlatform;

namespace VLabResource
{
	internal interface IVLabResContext
	{
		ResCoreConfig Config { get; }
		CompEquipRegistry EquipRegistry { get; }
		EngineMetaRegistry EngineRegistry { get; }
		IVLabPlatformCore PlatCore { get; }
		ITaskManager TaskMr { get; }
		IIntMndDownTaskManager MndTaskMr { get; }
		IWebRquestMrCore WebRquestMr { get; }
		IFileCache Cache { get; }
	}
}
