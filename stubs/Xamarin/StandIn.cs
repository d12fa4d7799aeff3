// Stand-in for the phone itself: the one UI thread (a single-threaded SynchronizationContext pump) and the questions
// (alerts, prompts, pickers) that wait for the user. Not part of Xamarin.Forms: the console host and the tests drive the app through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.StandIn
{
    public sealed class UiThread : SynchronizationContext
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly object gate = new object();
        static Thread thread;
        static int queued, running;

        // Exceptions that escaped the app's code (async void handlers included).
        public static readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

        // Settled: nothing queued, and nothing running except what waits on the user.
        static bool Settled => Volatile.Read(ref queued) == 0 && Volatile.Read(ref running) <= Question.Pending.Count;

        internal static void Enqueue(Action action)
        {
            lock (gate)
            {
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                    thread.Start();
                }
            }
            Interlocked.Increment(ref queued);
            queue.Add(action);
        }

        static void Loop()
        {
            SetSynchronizationContext(new UiThread());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Errors.Enqueue(e); }
                Interlocked.Decrement(ref queued);
            }
        }

        // Runs the action on the UI thread, then waits until the app settles.
        public static void Run(Action action)
        {
            Enqueue(action);
            WaitUntilSettled();
        }

        public static T Run<T>(Func<T> function)
        {
            var result = default(T);
            Run(() => { result = function(); });
            return result;
        }

        static void WaitUntilSettled(int timeoutMilliseconds = 30000)
        {
            var clock = Stopwatch.StartNew();
            for (var quiet = 0; quiet < 3; quiet = Settled ? quiet + 1 : 0)
            {
                if (clock.ElapsedMilliseconds > timeoutMilliseconds)
                    throw new TimeoutException("The app did not settle.");
                Thread.Sleep(10);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
        public override void OperationStarted() => Interlocked.Increment(ref running);
        public override void OperationCompleted() => Interlocked.Decrement(ref running);
        public override SynchronizationContext CreateCopy() => this;
    }

    // An alert, prompt or picker waiting for the user's answer.
    public sealed class Question
    {
        public static readonly List<Question> Pending = new List<Question>();
        readonly Action<string> answer;

        Question(string kind, string title, string message, string[] buttons, Action<string> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            this.answer = answer;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }

        // A button's text for an alert, a line for a prompt, a file path for a picker; empty cancels a prompt or a picker.
        // Called on the UI thread (UiThread.Run).
        public void Answer(string text)
        {
            Pending.Remove(this);
            answer(text);
        }

        internal static Task<T> Ask<T>(string kind, string title, string message, string[] buttons, Func<string, T> result)
        {
            var done = new TaskCompletionSource<T>();
            Pending.Add(new Question(kind, title, message, buttons, text => done.SetResult(result(text))));
            return done.Task;
        }
    }
}
