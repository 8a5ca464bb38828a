// Stand-in for the platform's main (UI) thread that Xamarin.Forms runs on (not served here): one thread that runs
// the app's work in order, with Nito.AsyncEx's AsyncContext as its synchronization context. This is host plumbing
// of the stand-in, not Xamarin.Forms API.
using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Xamarin.Forms.StandIn
{
    public static class MainLoop
    {
        private static readonly AsyncContext Context = new AsyncContext();
        private static readonly Thread LoopThread = Start();

        /// <summary>The loop runs for the life of the program. An exception that escapes onto it (an async void
        /// method's) is written to the log and the loop goes on (AsyncContextThread would end the thread).</summary>
        private static Thread Start()
        {
            Context.SynchronizationContext.OperationStarted();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    try { Context.Execute(); return; }
                    catch (Exception e) { HostLog.Write("unhandled exception on the main thread: " + e); }
                }
            }) { IsBackground = true, Name = "main thread" };
            thread.Start();
            return thread;
        }

        public static bool IsMainThread => Thread.CurrentThread == LoopThread;

        public static void Post(Action action) => Context.Factory.Run(action);

        public static Task InvokeAsync(Action action)
        {
            if (!IsMainThread) return Context.Factory.Run(action);
            action();
            return Task.CompletedTask;
        }

        public static Task<T> InvokeAsync<T>(Func<T> func)
            => IsMainThread ? Task.FromResult(func()) : Context.Factory.Run(func);

        public static Task InvokeAsync(Func<Task> func) => IsMainThread ? func() : Context.Factory.Run(func);

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func) => IsMainThread ? func() : Context.Factory.Run(func);
    }
}
