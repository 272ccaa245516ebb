// Stand-in for the maker's VLab.ZipManager library: a process-wide unzipper that hands on to
// DotNetZip. Written from the callers in src/; not the maker's code.
using System;
using System.IO;
using Ionic.Zip;

namespace VLab.ZipManager.Single
{
    /// <summary>
    /// One lazily created instance per process, built through T's non-public constructor.
    /// </summary>
    public abstract class Singleton<T> : VLab.WebRquest.Single.Singleton<T> where T : class
    {
    }

    /// <summary>
    /// Extracts by content, whatever the archive's extension, into a folder it creates, overwriting
    /// files already there.
    /// </summary>
    public class ZipManagerCore : Singleton<ZipManagerCore>
    {
        private ZipManagerCore()
        {
        }

        public bool UnZipFile(string zipFile, string unZipDir, out Exception error)
        {
            return UnZipFile(zipFile, unZipDir, null, out error);
        }

        /// <summary>
        /// Returns at once with a job id; the callbacks come from a worker thread.
        /// </summary>
        public string AsyncUnZipFile(string zipFile, string unZipDir, Action<float> progressCallback, Action<string> finishedCallback, Action<Exception> errorCallback)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                Exception error;
                if (UnZipFile(zipFile, unZipDir, progressCallback, out error))
                {
                    finishedCallback?.Invoke(unZipDir);
                }
                else
                {
                    errorCallback?.Invoke(error);
                }
            });
            return Guid.NewGuid().ToString();
        }

        private bool UnZipFile(string zipFile, string unZipDir, Action<float> progressCallback, out Exception error)
        {
            error = null;
            try
            {
                Directory.CreateDirectory(unZipDir);
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    int done = 0;
                    foreach (ZipEntry entry in zip)
                    {
                        entry.Extract(unZipDir, ExtractExistingFileAction.OverwriteSilently);
                        progressCallback?.Invoke((float)++done / zip.Count);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }
        }
    }
}
