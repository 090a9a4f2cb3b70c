/*
 * Tests for AsyncTaskHandlerFactory, which hands out handlers by task type, context type and
 * contract name, and for AsyncTaskSafeSendManager, which retries SendTask on an inner
 * IAsyncTaskManager. CreateFactory registers one default and one named factory, and the factory
 * tests check which of them CreateHandler and SafeCreateHandler pick, and when they throw. The
 * send tests use FailingManager, which throws a set number of times before it records a send, so
 * each test can count attempts. One of them also bounds the wall time spent between attempts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Jalmevo.Shared.AsyncTasks;
using Jalmevo.Shared.Contracts;
using Xunit;

namespace Jalmevo.Shared.Tests
{
    /// <summary>Фабрики обработчиков; отправка задач с повторами</summary>
    public class AsyncTaskTests
    {
        private class Context
        {
        }

        /// <summary>
        /// Handler that only keeps the name it was built with, so a test can tell which registered
        /// factory produced it; Handle does nothing and PostHandle returns no follow-up tasks.
        /// </summary>
        private class NamedHandler : IAsyncTaskHandlerRelaxed<string, Context>
        {
            public NamedHandler(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public void Handle(Context context, string task)
            {
            }

            public bool PropagateTransactionOnPostHandle => false;

            public IList<AsyncTaskDescription> PostHandle(Context context) => new List<AsyncTaskDescription>();
        }

        /// <summary>
        /// Handler that turns a comma-separated string into one follow-up task per number, each
        /// under the contract name Number.
        /// </summary>
        private class SplittingHandler : IAsyncTaskHandler<string, int, Context>
        {
            public IEnumerable<AsyncTaskDescription<int>> Handle(Context context, string task)
            {
                // Select is lazy, so int.Parse runs only when the returned sequence is enumerated,
                // not when Handle returns.
                return task.Split(',').Select(part => new AsyncTaskDescription<int>("Number", int.Parse(part)));
            }
        }

        /// <summary>
        /// Registers a factory with no contract name, which is the default, and one for Report,
        /// both for string tasks with Context; each call builds a fresh factory, so tests share no
        /// registrations.
        /// </summary>
        private static AsyncTaskHandlerFactory CreateFactory()
        {
            var factory = new AsyncTaskHandlerFactory();
            factory.AddHandlerFactory(() => new NamedHandler("default"));
            factory.AddHandlerFactory("Report", () => new NamedHandler("report"));
            return factory;
        }

        [Fact]
        public void HandlersAreCreatedByContractName()
        {
            var factory = CreateFactory();

            // The name Report maps to the named factory, and the parameterless overload yields the
            // default one.
            Assert.Equal("report", ((NamedHandler)factory.CreateHandler<string, Context>("Report")).Name);
            Assert.Equal("default", ((NamedHandler)factory.CreateHandler<string, Context>()).Name);
        }

        [Fact]
        public void SafeCreationFallsBackToTheDefaultHandler()
        {
            IAsyncTaskHandlerFactory factory = CreateFactory();

            // An unknown name falls back to the default only in SafeCreateHandler; CreateHandler
            // with the same name throws.
            Assert.Equal("default", ((NamedHandler)factory.SafeCreateHandler<string, Context>("Unknown")).Name);
            Assert.Equal("report", ((NamedHandler)factory.SafeCreateHandler<string, Context>("Report")).Name);
            Assert.Throws<InvalidOperationException>(() => factory.CreateHandler<string, Context>("Unknown"));
        }

        [Fact]
        public void UnknownPairAndNullNameThrow()
        {
            var factory = CreateFactory();

            // Report was registered for string tasks, so asking for int tasks finds no matching
            // pair and both methods throw; the safe fallback covers a missing name, not a missing
            // type pair.
            Assert.Throws<InvalidOperationException>(() => factory.CreateHandler<int, Context>("Report"));
            Assert.Throws<InvalidOperationException>(() => factory.SafeCreateHandler<int, Context>("Report"));
            // A null contract name is an argument error in both methods, not a request for the
            // default handler.
            Assert.Throws<ArgumentNullException>(() => factory.CreateHandler<string, Context>(null));
            Assert.Throws<ArgumentNullException>(() => factory.SafeCreateHandler<string, Context>(null));
        }

        [Fact]
        public void WrappedHandlerRunsOnPostHandleAndReturnsFollowUpTasks()
        {
            // WrapToFactory turns a handler that returns follow-up tasks into a factory; the
            // relaxed handler it gives for the name Any runs Handle and hands the collected tasks
            // out from PostHandle.
            var handler = new SplittingHandler().WrapToFactory().SafeCreateHandler<string, Context>("Any");
            var context = new Context();

            handler.Handle(context, "1,2");
            var tasks = handler.PostHandle(context);

            // Input "1,2" yields two descriptions whose Task values are boxed 1 and 2, each with
            // contract name Number and task type int.
            Assert.Equal(new object[] { 1, 2 }, tasks.Select(t => t.Task));
            Assert.All(tasks, t => Assert.Equal("Number", t.ContractName));
            Assert.All(tasks, t => Assert.Equal(typeof(int), t.TaskType));
        }

        /// <summary>
        /// Fake manager: SendTask throws while the running call count is at most Failures, then
        /// records contractName:task. With Failures = 2, calls 1 and 2 throw and call 3 sends.
        /// </summary>
        private class FailingManager : IAsyncTaskManager
        {
            public int Failures;
            public int Calls;
            public readonly List<string> Sent = new List<string>();
            public readonly List<string> Settings = new List<string>();

            public string ApplicationName { get; set; }

            public void AddContractSettings<T>(string name, IAsyncTaskContractSettings settings, IContractSerializer serializer)
            {
                Settings.Add(name);
            }

            public void SendTask<T>(string contractName, T task)
            {
                // The pre-increment counts this call before the comparison, so Failures is the
                // number of failing calls.
                if (++Calls <= Failures)
                {
                    throw new InvalidOperationException("queue is down");
                }
                Sent.Add(contractName + ":" + task);
            }
        }

        private class Settings : IAsyncTaskSafeSendManagerSettings
        {
            public int SendTaskAttemptsCount { get; set; }
            public int AttemptIntervalDenominator { get; set; }
            public int AttemptIntervalMaxDuration { get; set; }
        }

        [Fact]
        public void SendTaskRetriesUntilTheInnerManagerSucceeds()
        {
            var inner = new FailingManager { Failures = 2 };
            // Three attempts against two failures: the third call succeeds and exactly one send is
            // recorded.
            var manager = new AsyncTaskSafeSendManager(inner, new Settings { SendTaskAttemptsCount = 3, AttemptIntervalDenominator = 1, AttemptIntervalMaxDuration = 5 });

            manager.SendTask("Report", 7);

            Assert.Equal(3, inner.Calls);
            Assert.Equal(new[] { "Report:7" }, inner.Sent);
        }

        [Fact]
        public void SendTaskRethrowsAfterTheLastAttemptAndSleepsNoLongerThanTheBound()
        {
            // Failures = int.MaxValue makes every call throw, because Calls cannot reach it within
            // three attempts.
            var inner = new FailingManager { Failures = int.MaxValue };
            // These interval settings must keep the pauses between the three attempts under the
            // one-second limit checked below; the last failure must be rethrown to the caller.
            var manager = new AsyncTaskSafeSendManager(inner, new Settings { SendTaskAttemptsCount = 3, AttemptIntervalDenominator = 10000, AttemptIntervalMaxDuration = 5 });
            var watch = Stopwatch.StartNew();

            Assert.Throws<InvalidOperationException>(() => manager.SendTask("Report", 7));

            Assert.Equal(3, inner.Calls);
            Assert.True(watch.ElapsedMilliseconds < 1000);
        }

        [Fact]
        public void SettingsAndApplicationNamePassThrough()
        {
            var inner = new FailingManager();
            // One attempt and no failures: this test only checks that ApplicationName and
            // AddContractSettings are forwarded to the inner manager.
            var manager = new AsyncTaskSafeSendManager(inner, new Settings { SendTaskAttemptsCount = 1 });

            manager.ApplicationName = "Welterix";
            manager.AddContractSettings<int>("Report", new AsyncTaskContractSettings("host", "app"), new NullContractSerializer());

            Assert.Equal("Welterix", inner.ApplicationName);
            Assert.Equal(new[] { "Report" }, inner.Settings);
        }

        [Fact]
        public void TaskDescriptionNamesTheRoute()
        {
            var ex = new AsyncTaskException("failed", new AsyncTaskContractSettings("host", "app", "me"));

            // TaskDescription joins the settings' To, ToApp and From values in that order, and it
            // is null when no settings are given.
            Assert.Equal("To=host;ToApp=app;From=me", ex.TaskDescription);
            Assert.Null(new AsyncTaskException("failed", null).TaskDescription);
        }
    }
}
