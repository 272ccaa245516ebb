using System;
using System.IO;
using System.Threading;

namespace VLabResource.Example
{
    /// <summary>
    /// Lists the equipments of the sample catalogue, downloads one of them and tells where its files
    /// landed and whether they came from the server or the cache. The resource and share cache
    /// folders are under the folder given as the argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string work = Path.GetFullPath(args.Length > 0 ? args[0] : "vlab-example");
            string config = Path.Combine(AppContext.BaseDirectory, "data", "config");
            var core = VLabResourceFactory.CreateCore(new ResCoreConfig(config, Path.Combine(work, "cache"), Path.Combine(work, "resources"), "1.0.0", "1.0.0"));
            var done = new ManualResetEventSlim();
            bool failed = false;
            Action<VLabInterface.ErrorInfo> onError = error =>
            {
                Console.WriteLine("error {0}: {1}", error.errorCode, error.errorMessage);
                failed = true;
                done.Set();
            };

            core.RequestAllEquipments(0, PeerPriority.Lowest, 30, null, null, equipments =>
            {
                foreach (var equipment in equipments)
                {
                    Console.WriteLine("{0} {1}", equipment.Code, equipment.OnlineVersion);
                }
                done.Set();
            }, onError);
            done.Wait();
            done.Reset();
            if (failed)
            {
                return 1;
            }

            core.DownloadEquipmentsByCodes(0, PeerPriority.Lowest, 30, new[] { "Beaker" }, null, infos =>
            {
                foreach (var info in infos)
                {
                    Console.WriteLine("{0} landed in {1}, {2}", info.code, info.unpackDir, info.source == DownResSource.DownFromServer ? "from server" : "from cache");
                }
                done.Set();
            }, onError);
            done.Wait();
            return failed ? 1 : 0;
        }
    }
}
