/*
 * Tests for a key-value settings store, a blocking operation executor and an interval-driven
 * scheduled task. The store tests write through one instance and reread through fresh ones, so
 * only values persisted to the file can pass. The executor test queues a deliberately slow
 * operation ahead of a fast one. The scheduler test polls a shared counter, then checks that it
 * stops changing after a stop.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // WAP common: the protected file data store and the scheduled task.
    public class WapCommonTests
    {
        [Fact]
        public void KeyValueDataStore_KeepsSettingsInAProtectedFileAcrossInstances()
        {
            // The web app ships its app_data folder; the store writes into it.
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", "products", "selbelix", "wap", "admin"));
            // A unique key per run keeps this test's entry apart from anything else in the shared
            // store file.
            var key = "test-" + Guid.NewGuid();
            new KeyValueDataStore().Add(new KeyValueSetting(key, "plain-value-42"));

            // A new instance has to load from the file, so this proves persistence rather than
            // in-memory state.
            var reread = new KeyValueDataStore();
            Assert.Equal("plain-value-42", reread.FindWithId(reread.Get(), key).Value);

            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reread.DataStoreFileName);
            // The raw file bytes, read as UTF-8, must not contain the stored value in plain text.
            Assert.DoesNotContain("plain-value-42", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

            reread.Delete(key);
            Assert.Null(new KeyValueDataStore().Get().FirstOrDefault(s => s.Key == key));
        }

        [Fact]
        public void KeyValueDataStore_UpdatesASettingGivenAsANewInstanceWithItsKey()
        {
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", "products", "selbelix", "wap", "admin"));
            var key = "test-" + Guid.NewGuid();
            var store = new KeyValueDataStore();
            store.Add(new KeyValueSetting(key, "first"));
            // The finally block removes the key even when an assertion fails, so the shared file
            // doesn't keep test entries.
            try
            {
                // RPSettingsService saves a changed setting this way: a new instance with the key.
                store.Update(new KeyValueSetting(key, "second"));
                store.AddOrUpdate(new KeyValueSetting(key, "third"));

                var reread = new KeyValueDataStore();
                // Single also proves that Add, Update and AddOrUpdate left one entry for the key
                // rather than duplicates.
                Assert.Equal("third", reread.Get().Single(s => s.Key == key).Value);
            }
            finally
            {
                store.Delete(key);
            }
        }

        private class SleepingOp : ExecutionTask
        {
            public int SleepMs;

            public override ExecutionTaskResult DoOperation(ExecutionInfo executionInfo, CancellationTokenSource cancellationTokenSource = null)
            {
                // The sleep ignores the cancellation token, so only the executor can end this
                // operation early.
                Thread.Sleep(SleepMs);
                return ExecutionTaskResult.GetSuccess("done");
            }

            protected override void OnDispose()
            {
            }
        }

        [Fact]
        public void BlockingExecutor_RunsTheNextOperationAfterOneTimesOut()
        {
            var executor = new BlockingExecutor(1, 5);
            // This operation sleeps 1000 ms against a 100 ms timeout, so it is expected to end as
            // cancelled.
            var slow = executor.Enqueue(new SleepingOp { SleepMs = 1000, OperationTimeout = TimeSpan.FromMilliseconds(100) });
            var next = executor.Enqueue(new SleepingOp { SleepMs = 0, OperationTimeout = TimeSpan.FromSeconds(5) });

            // The five-second wait succeeds only if the executor moves on after the timeout.
            Assert.True(next.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(next.Result.IsSuccess);
            Assert.True(slow.TaskSource.Task.IsCanceled);
            executor.CompleteAndWait(TimeSpan.FromMilliseconds(100));
        }

        private class CountingTask : ScheduledTaskBase
        {
            public int Runs;

            public CountingTask() : base("CountingTask", TimeSpan.FromMilliseconds(20))
            {
            }

            public override void Process()
            {
                // Interlocked is used because Process runs on a different thread from the test
                // that reads Runs.
                Interlocked.Increment(ref Runs);
            }
        }

        [Fact]
        public async Task ScheduledTask_RunsOnItsIntervalUntilStopped()
        {
            using (var task = new CountingTask())
            {
                task.Start();
                // The ten-second deadline makes a stalled scheduler fail the test instead of
                // hanging it.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                while (task.Runs < 3 && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(10);
                }
                Assert.True(task.Runs >= 3);

                await task.StopAsync(TimeSpan.FromSeconds(5));
                var runsAtStop = task.Runs;
                // 200 ms covers about ten 20 ms intervals, so any run after the stop would change
                // the count.
                Thread.Sleep(200);
                Assert.Equal(runsAtStop, task.Runs);
                Assert.True(task.IsStopping);
            }
        }
    }
}
