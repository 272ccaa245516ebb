using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using VLabInterface;
using VLabPlatform;
using Xunit;

namespace VLabResource.Tests
{
    /// <summary>
    /// A lab in a temporary folder: a config folder whose service config names catalogue.json,
    /// package zips beside it, and the resource and share cache folders of the cores made over it.
    /// </summary>
    internal sealed class Lab
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "vlab-tests", Guid.NewGuid().ToString("N"));

        public string ConfigDir => Path.Combine(Root, "config");

        public string ResourceDir => Path.Combine(Root, "res") + "/";

        public string CacheDir => Path.Combine(Root, "cache");

        static Lab()
        {
            // Courses are unzipped under the folder that TEMP names.
            Environment.SetEnvironmentVariable("TEMP", Path.Combine(Path.GetTempPath(), "vlab-tests"));
        }

        public Lab()
        {
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, "ModuleServices.json"), "{\"Catalogue\": \"catalogue.json\"}");
        }

        /// <summary>
        /// A core over the lab; another resource folder still shares the lab's cache.
        /// </summary>
        public IVLabResourceCore Core(ServicePlatform platform = ServicePlatform.ModuleRaldeDor, string language = "zh_CN", string resourceDir = null)
        {
            return VLabResourceFactory.CreateCore(new ResCoreConfig(ConfigDir, CacheDir, resourceDir ?? ResourceDir, "1.0.0", "2.0.0", language, platform));
        }

        /// <summary>
        /// Writes the catalogue: an object whose members are the kinds, each a list of items.
        /// </summary>
        public void Catalogue(object catalogue)
        {
            File.WriteAllText(Path.Combine(ConfigDir, "catalogue.json"), JsonConvert.SerializeObject(catalogue));
        }

        /// <summary>
        /// Writes config/pkgs/{name}.zip holding the given files (path, content) and returns its
        /// path relative to the catalogue.
        /// </summary>
        public string Zip(string name, params string[] pathsAndContents)
        {
            string zip = Path.Combine(ConfigDir, "pkgs", name + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                for (int i = 0; i < pathsAndContents.Length; i += 2)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(pathsAndContents[i]).Open()))
                    {
                        writer.Write(pathsAndContents[i + 1]);
                    }
                }
            }
            return "pkgs/" + name + ".zip";
        }

        /// <summary>
        /// A catalogue item of a module whose package holds {code}.txt.
        /// </summary>
        public object Module(string code, string version = "1.0.0", object[] dependencies = null)
        {
            return new { code, name = "Name of " + code, version, releaseNum = 1, package = Zip(code + "-" + version, code + ".txt", code + " " + version), dependencies };
        }

        /// <summary>
        /// Writes a course: a .lab zip, named after the lab, holding main.raldedor.
        /// </summary>
        public string Course(string mainRaldedor)
        {
            string course = Path.Combine(Root, Path.GetFileName(Root) + ".lab");
            using (var archive = ZipFile.Open(course, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("main.raldedor").Open()))
            {
                writer.Write(mainRaldedor);
            }
            return course;
        }

        public static object Dependency(string code, string resourceType, string version = "1.0.0")
        {
            return new { Code = code, ResourceType = resourceType, Version = version };
        }

        public string Unpacked(string code, string file)
        {
            return Path.Combine(ResourceDir + code + PlatformHelper.PublishStandalone, file);
        }

        /// <summary>
        /// Runs a job and gives its result.
        /// </summary>
        public static T Ask<T>(Action<Job<T>> call)
        {
            var job = new Job<T>();
            call(job);
            return job.Result;
        }

        /// <summary>
        /// Runs a job that must fail and gives its error.
        /// </summary>
        public static ErrorInfo Refuse<T>(Action<Job<T>> call)
        {
            var job = new Job<T>();
            call(job);
            return job.Error;
        }

        /// <summary>
        /// The codes of the records, sorted and joined with commas.
        /// </summary>
        public static string Codes(IEnumerable<ModuleRecord> records)
        {
            return records == null ? null : string.Join(",", records.Select(record => record.Code).OrderBy(code => code));
        }
    }

    /// <summary>
    /// Collects the callbacks of one job; Result and Error wait for it, then check that it called
    /// back exactly once.
    /// </summary>
    internal sealed class Job<T>
    {
        public readonly List<T> Results = new List<T>();
        public readonly List<ErrorInfo> Errors = new List<ErrorInfo>();
        public float Progress;
        private readonly ManualResetEventSlim called = new ManualResetEventSlim();

        public void OnProgress(float progress)
        {
            Progress = Math.Max(Progress, progress);
        }

        public void OnFinished(T result)
        {
            lock (Results)
            {
                Results.Add(result);
            }
            called.Set();
        }

        public void OnError(ErrorInfo error)
        {
            lock (Errors)
            {
                Errors.Add(error);
            }
            called.Set();
        }

        public bool Called(int milliseconds = 20000)
        {
            return called.Wait(milliseconds);
        }

        public T Result
        {
            get
            {
                Assert.True(Called(), "the job never called back");
                Thread.Sleep(300);
                Assert.True(Errors.Count == 0, Errors.Count == 0 ? null : Errors[0].errorCode + ": " + Errors[0].errorMessage);
                return Assert.Single(Results);
            }
        }

        public ErrorInfo Error
        {
            get
            {
                Assert.True(Called(), "the job never called back");
                Thread.Sleep(300);
                Assert.Empty(Results);
                return Assert.Single(Errors);
            }
        }
    }
}
