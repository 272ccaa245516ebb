/*
 * Checks the core's task scheduling: caller-made Probe tasks and component downloads are added,
 * paused, resumed, reprioritised and removed, and the remove-task callback is watched. Each test
 * gets a new lab and core. The constructor registers OnRemoved, so every id the core reports as
 * removed lands in the removed queue. Dispose unregisters it, resumes every paused task and sets
 * MaxRunCount back to 3, so the next test does not inherit a paused level or a run limit of 1.
 * SlowServer sends half of a package and holds the rest until its Gate opens, which gives the
 * tests a window while a transfer is in progress. WaitUntil polls, because the callbacks arrive on
 * other threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VLabInterface;
using Xunit;

namespace VLabResource.Tests
{
    /// <summary>
    /// The task manager is one per process, so these tests run alone, after the others.
    /// </summary>
    [CollectionDefinition("Scheduling", DisableParallelization = true)]
    public class SchedulingCollection
    {
    }

    [Collection("Scheduling")]
    public class SchedulingTests : IDisposable
    {
        private const PeerPriority Low = PeerPriority.Lowest;

        private readonly Lab lab = new Lab();
        private readonly IVLabResourceCore core;
        /// <summary>
        /// A concurrent queue is used because the remove-task callback runs on the core's threads
        /// while the test thread reads the queue.
        /// </summary>
        private readonly ConcurrentQueue<string> removed = new ConcurrentQueue<string>();

        public SchedulingTests()
        {
            core = lab.Core();
            core.RegisterRemoveTaskCallback(OnRemoved);
        }

        /// <summary>
        /// The cleanup order matters: the callback is dropped first, so tasks resumed here do not
        /// report into a finished test's queue.
        /// </summary>
        public void Dispose()
        {
            core.UnregisterRemoveTaskCallback(OnRemoved);
            core.ResumeTasks();
            core.MaxRunCount = 3;
        }

        private void OnRemoved(ICollection<string> ids)
        {
            foreach (var id in ids)
            {
                removed.Enqueue(id);
            }
        }

        /// <summary>
        /// Polls up to 200 times, 50 ms apart (about 10 s), then checks once more, so a condition
        /// that turns true during the last sleep still passes.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), "the condition never held");
        }

        [Fact]
        public void TasksAreRunPausedResumedAndRemovedThroughTheCore()
        {
            // With only one run slot, the second task added must wait behind the first.
            core.MaxRunCount = 1;
            Assert.Equal(1, core.MaxRunCount);
            var first = new Probe();
            var second = new Probe();
            Assert.True(core.AddTask(first, 7, Low));
            Assert.True(core.AddTask(second, 7, Low));
            WaitUntil(() => first.State == TaskState.Working);
            Assert.Equal(TaskState.Idle, second.State);

            // Pausing the first task frees the only slot, so the second one starts.
            Assert.True(core.PauseTask(first.GUID));
            WaitUntil(() => second.State == TaskState.Working);
            Assert.Equal(TaskState.Pause, first.State);
            // The first task is resumed while the second still holds the slot, so it waits until
            // the second finishes.
            Assert.True(core.ResumeTask(first.GUID));
            object result = null;
            Action<object> onFinished = data => result = data;
            // The added callback reaches Probe.AddCallback with T as object, so the cast there
            // keeps it.
            Assert.True(core.AddCallbackToTask(first.GUID, null, onFinished, null));
            second.Finish("second");
            WaitUntil(() => first.State == TaskState.Working);
            first.Finish("first");
            // The callback added through the core must see the first task's result.
            Assert.Equal("first", result);
            WaitUntil(() => removed.Contains(first.GUID) && removed.Contains(second.GUID));

            var waiting = new Probe();
            // Level 8 is paused before the task is added, so the task cannot start there.
            Assert.True(core.PauseTasks(8));
            Assert.True(core.AddTask(waiting, 8, Low));
            // Moving the task to level 9 at Highest must be passed on to the task itself, which
            // records it in Calls.
            Assert.True(core.SetTaskPriority(waiting.GUID, 9, PeerPriority.Highest));
            Assert.Equal("Priority 9 Highest", waiting.Calls.Last());
            // Pauses are set and lifted for all levels, for level 9 where the task now sits, and
            // for level 8 where it began. Once all are lifted, the task must run.
            Assert.True(core.PauseTasks());
            Assert.True(core.ResumeTasks(9));
            Assert.True(core.ResumeTasks());
            Assert.True(core.ResumeTasks(8));
            WaitUntil(() => waiting.State == TaskState.Working);
            // Removing a level stops its task, and the id must already be reported as removed when
            // the call returns.
            Assert.True(core.RemoveTasks(9));
            Assert.Equal(TaskState.Stop, waiting.State);
            Assert.Contains(waiting.GUID, removed);

            var failing = new Probe();
            var third = new Probe();
            Assert.True(core.AddTask(failing, 7, Low));
            WaitUntil(() => failing.State == TaskState.Working);
            // The third task is added while the failing one holds the only slot, so it waits.
            Assert.True(core.AddTask(third, 7, Low));
            failing.Fail(new ErrorInfo(ErrorCode.ProtocolError, "refused"));
            // A ProtocolError is reported as not resumable. The failed task is then stopped and
            // removed, and the waiting task takes the slot.
            Assert.False(core.CheckErrorTaskCanResume(failing.GUID));
            WaitUntil(() => removed.Contains(failing.GUID) && third.State == TaskState.Working);
            Assert.Equal(TaskState.Stop, failing.State);
            // Removal is matched by delegate, so the same onFinished instance that was added must
            // be passed.
            Assert.True(core.RemoveCallbackFromTask(third.GUID, null, onFinished, null));
            Assert.True(core.RemoveTask(third.GUID));
            // Removing all tasks still returns true after the third task is already gone.
            Assert.True(core.RemoveTasks());
            WaitUntil(() => removed.Contains(third.GUID));
        }

        [Fact]
        public void DownloadPausedMidwayFinishesOnceWhenResumed()
        {
            using (var server = new SlowServer(lab.ConfigDir))
            {
                // C1's package path is relative to the catalogue, while C2's is an absolute URL on
                // the slow server, so C2 is the only request the server counts.
                lab.Catalogue(new { components = new[] { lab.Module("C1"), server.Module(lab, "C2") } });
                var job = new Job<List<ComponentInfo>>();

                string id = core.DownloadComponentsByCodes(1, Low, 30, new[] { "C1", "C2" }, job.OnProgress, job.OnFinished, job.OnError);
                Assert.True(server.Reached.Wait(10000));
                // C1 is unpacked while C2 is held at half its bytes, so the pause lands in the
                // middle of the download.
                WaitUntil(() => File.Exists(lab.Unpacked("C1", "C1.txt")));
                Thread.Sleep(300);
                Assert.True(core.PauseTask(id));
                server.Gate.Set();
                // The gate is open, but the task is paused, so no callback may come within a
                // second.
                Assert.False(job.Called(1000));
                Assert.True(core.ResumeTask(id));

                // Job.Result also checks that exactly one finished callback arrived, with both
                // codes in it.
                Assert.Equal("C1,C2", string.Join(",", job.Result.Select(info => info.code).OrderBy(code => code)));
                // Two server requests show that C2 was fetched again after resuming, and no more
                // than that.
                Assert.Equal(2, server.Requests);
            }
        }

        [Fact]
        public void DownloadAddedWhileItsLevelIsPausedFinishesOnceWhenResumed()
        {
            lab.Catalogue(new { components = new[] { lab.Module("C1") } });
            var job = new Job<List<ComponentInfo>>();

            Assert.True(core.PauseTasks(7));
            // The download is added while level 7 is paused. It must start once the level resumes
            // and finish exactly once.
            core.DownloadComponentsByCodes(7, Low, 30, new[] { "C1" }, null, job.OnFinished, job.OnError);
            Assert.True(core.ResumeTasks(7));

            Assert.Equal("C1", job.Result.Single().code);
            Assert.True(File.Exists(lab.Unpacked("C1", "C1.txt")));
        }

        [Fact]
        public void SharedDownloadRunsOnForTheOtherCallerWhenOneIsPaused()
        {
            using (var server = new SlowServer(lab.ConfigDir))
            {
                lab.Catalogue(new { components = new[] { server.Module(lab, "C2") } });
                var paused = new Job<List<ComponentInfo>>();
                var running = new Job<List<ComponentInfo>>();

                // Two callers on levels 3 and 4 ask for the same component.
                core.DownloadComponentsByCodes(3, Low, 30, new[] { "C2" }, null, paused.OnFinished, paused.OnError);
                core.DownloadComponentsByCodes(4, Low, 30, new[] { "C2" }, null, running.OnFinished, running.OnError);
                Assert.True(server.Reached.Wait(10000));
                Thread.Sleep(500);
                // Pausing only level 3 must not stop the transfer that level 4 also waits on.
                Assert.True(core.PauseTasks(3));
                server.Gate.Set();

                Assert.Equal("C2", running.Result.Single().code);
                Assert.True(core.ResumeTasks(3));
                Assert.Equal("C2", paused.Result.Single().code);
                // One server request served both callers. The paused caller finishes from that
                // same download instead of fetching C2 again.
                Assert.Equal(1, server.Requests);
            }
        }

        [Fact]
        public void LowerLevelRunsFirstAndTheBlockedJobFinishesOnceAfterIt()
        {
            using (var server = new SlowServer(lab.ConfigDir))
            {
                lab.Catalogue(new { components = new[] { lab.Module("C1"), server.Module(lab, "C2"), lab.Module("C3") } });
                // A single run slot makes the level-1 job wait unless it can move ahead of the
                // level-2 job.
                core.MaxRunCount = 1;
                var later = new Job<List<ComponentInfo>>();
                var sooner = new Job<List<ComponentInfo>>();
                var order = new ConcurrentQueue<string>();

                core.DownloadComponentsByCodes(2, Low, 30, new[] { "C1", "C2" }, null, infos => { order.Enqueue("later"); later.OnFinished(infos); }, later.OnError);
                Assert.True(server.Reached.Wait(10000));
                WaitUntil(() => File.Exists(lab.Unpacked("C1", "C1.txt")));
                Thread.Sleep(300);
                core.DownloadComponentsByCodes(1, Low, 30, new[] { "C3" }, null, infos => { order.Enqueue("sooner"); sooner.OnFinished(infos); }, sooner.OnError);
                // The level-1 job finishes while C2 is still held by the server, so it ran ahead
                // of the level-2 job that held the slot.
                Assert.Equal("C3", sooner.Result.Single().code);
                server.Gate.Set();

                Assert.Equal("C1,C2", string.Join(",", later.Result.Select(info => info.code).OrderBy(code => code)));
                // The finished callbacks came in this order, and the level-2 job answered only
                // once.
                Assert.Equal(new[] { "sooner", "later" }, order);
                // Two requests for C2 show that the held transfer was fetched again after the
                // level-1 job finished.
                Assert.Equal(2, server.Requests);
            }
        }

        [Fact]
        public void RemovedTaskCallsBackNoMore()
        {
            using (var server = new SlowServer(lab.ConfigDir))
            {
                lab.Catalogue(new { components = new[] { server.Module(lab, "C2") } });
                var job = new Job<List<ComponentInfo>>();

                string id = core.DownloadComponentsByCodes(1, Low, 30, new[] { "C2" }, job.OnProgress, job.OnFinished, job.OnError);
                Assert.True(server.Reached.Wait(10000));
                // The task is removed while its transfer is in progress. The progress is read
                // right after, so any later update would show.
                Assert.True(core.RemoveTask(id));
                float progress = job.Progress;
                server.Gate.Set();

                // After removal, neither a finished nor an error callback may arrive, and the
                // progress must stay where it was.
                Assert.False(job.Called(1500));
                Assert.Equal(progress, job.Progress);
                Assert.Contains(id, removed);
            }
        }

        [Fact]
        public void FinishedRequestPausedAndResumedAnswersOnce()
        {
            lab.Catalogue(new { configs = new[] { new { code = "T1" } } });
            int answers = 0;
            string id = null;

            // The finished callback pauses its own task through the id captured from this call.
            // That tests a pause arriving after the answer has already been given.
            id = core.RequestAllConfigs(1, Low, 30, configs => { Interlocked.Increment(ref answers); core.PauseTask(id); }, null);
            WaitUntil(() => answers > 0);
            core.ResumeTask(id);

            // The task must still be removed after the pause and resume. The wait afterwards gives
            // a second answer time to appear.
            WaitUntil(() => removed.Contains(id));
            Thread.Sleep(500);
            Assert.Equal(1, answers);
        }

        [Fact]
        public void HighestJoinsTheFrontOfItsLevel()
        {
            core.MaxRunCount = 1;
            var lowest = new Probe();
            var highest = new Probe();
            // Both tasks are added while level 6 is paused, so neither starts before the order
            // within the level is settled.
            Assert.True(core.PauseTasks(6));

            Assert.True(core.AddTask(lowest, 6, PeerPriority.Lowest));
            Assert.True(core.AddTask(highest, 6, PeerPriority.Highest));
            Assert.True(core.ResumeTasks(6));

            WaitUntil(() => highest.State == TaskState.Working);
            Thread.Sleep(300);
            // The Highest task runs first even though it was added second. The Lowest task is left
            // in Block.
            Assert.Equal(TaskState.Block, lowest.State);
            highest.Finish(null);
            WaitUntil(() => lowest.State == TaskState.Working);
            lowest.Finish(null);
        }

        /// <summary>
        /// A caller's own task, which records the calls it gets and finishes or fails when told.
        /// </summary>
        private sealed class Probe : ITask
        {
            /// <summary>
            /// Start, Block, Pause, Resume, Stop and priority changes are recorded in the order the
            /// core calls them.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public string GUID { get; } = Guid.NewGuid().ToString();

            public TaskState State { get; private set; }

            public ErrorInfo Error { get; private set; }

            /// <summary>
            /// Progress is always zero, since these tests never check it.
            /// </summary>
            public float Progress => 0;

            public event Action<float> OnProgressCallback;

            public event Action<object> OnFinishedCallback;

            public event Action<ErrorInfo> OnErrorCallback;

            /// <summary>
            /// Each lifecycle call records its name, moves to the matching state and always reports
            /// success.
            /// </summary>
            public bool Start() => Set(TaskState.Working, "Start");

            public bool Block() => Set(TaskState.Block, "Block");

            public bool Pause() => Set(TaskState.Pause, "Pause");

            public bool Resume() => Set(TaskState.Working, "Resume");

            public bool Stop() => Set(TaskState.Stop, "Stop");

            public void OnPriorityChanged(int priorityLevel, PeerPriority priority) => Calls.Add("Priority " + priorityLevel + " " + priority);

            /// <summary>
            /// When T is not object, the `as` cast yields null and `+=` with null changes nothing,
            /// so only finished callbacks typed Action&lt;object&gt; are kept.
            /// </summary>
            public void AddCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            {
                OnProgressCallback += progressCallback;
                OnFinishedCallback += finishedCallback as Action<object>;
                OnErrorCallback += errorCallback;
            }

            /// <summary>
            /// Removal needs the same delegate instance that was added, because event `-=` matches
            /// delegates by equality.
            /// </summary>
            public void RemoveCallback<T>(Action<float> progressCallback = null, Action<T> finishedCallback = null, Action<ErrorInfo> errorCallback = null)
            {
                OnProgressCallback -= progressCallback;
                OnFinishedCallback -= finishedCallback as Action<object>;
                OnErrorCallback -= errorCallback;
            }

            /// <summary>
            /// Finish and Fail skip Set, so they are not recorded in Calls. They fire the callbacks
            /// on the calling test thread.
            /// </summary>
            public void Finish(object result)
            {
                State = TaskState.Finished;
                OnFinishedCallback?.Invoke(result);
            }

            /// <summary>
            /// Error is set before the state changes, so a reader that sees the Error state also
            /// finds the error.
            /// </summary>
            public void Fail(ErrorInfo error)
            {
                Error = error;
                State = TaskState.Error;
                OnErrorCallback?.Invoke(error);
            }

            private bool Set(TaskState state, string call)
            {
                lock (Calls)
                {
                    Calls.Add(call);
                }
                State = state;
                return true;
            }
        }

        /// <summary>
        /// Serves the lab's config folder over http on a loopback port. The first answer sends half
        /// of its bytes, then waits until the gate opens.
        /// </summary>
        private sealed class SlowServer : IDisposable
        {
            /// <summary>
            /// Set once any answer has flushed half of its bytes, which tells the test a transfer
            /// is underway.
            /// </summary>
            public readonly ManualResetEventSlim Reached = new ManualResetEventSlim();
            /// <summary>
            /// Shared by every answer and never reset, so once it opens, all later answers send
            /// their whole file at once.
            /// </summary>
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim();
            public readonly string Prefix;
            private readonly HttpListener listener = new HttpListener();
            private readonly string root;
            private int requests;

            public SlowServer(string root)
            {
                this.root = root;
                // A free loopback port is found by binding to port 0, reading the port and
                // releasing it. The HttpListener then takes that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Prefix = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Prefix);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Requests => requests;

            /// <summary>
            /// A catalogue item of a module served from here, whose package holds {code}.txt.
            /// </summary>
            public object Module(Lab lab, string code)
            {
                // The package URL is the server prefix plus the zip's relative path, so Answer
                // maps it back to the file under the config folder.
                return new { code, version = "1.0.0", releaseNum = 1, package = Prefix + lab.Zip(code + "-1.0.0", code + ".txt", code + new string('.', 100000)) };
            }

            /// <summary>
            /// Opening the gate lets any held answer finish or fail. Closing the listener makes
            /// GetContext throw, which ends Serve.
            /// </summary>
            public void Dispose()
            {
                Gate.Set();
                listener.Close();
            }

            /// <summary>
            /// Each request is answered on its own thread, so a held answer does not block later
            /// requests.
            /// </summary>
            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    new Thread(() => Answer(context)) { IsBackground = true }.Start();
                }
            }

            private void Answer(HttpListenerContext context)
            {
                // Every request is counted, including ones whose client later goes away. The tests
                // compare this count against the expected fetches.
                Interlocked.Increment(ref requests);
                try
                {
                    // For example, /pkgs/C2-1.0.0.zip is read from pkgs/C2-1.0.0.zip under the
                    // config folder.
                    byte[] bytes = File.ReadAllBytes(Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/')));
                    // The full length is declared up front, so the client knows the body is
                    // incomplete after the first half.
                    context.Response.ContentLength64 = bytes.Length;
                    // For a 1001-byte file, 500 bytes go out now and the other 501 after the gate
                    // opens.
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length / 2);
                    // The flush pushes the first half to the client before Reached is set, so the
                    // receiving side can make progress during the hold.
                    context.Response.OutputStream.Flush();
                    Reached.Set();
                    Gate.Wait();
                    context.Response.OutputStream.Write(bytes, bytes.Length / 2, bytes.Length - bytes.Length / 2);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away: a paused or removed download.
                }
            }
        }
    }
}
