/*
 * Runs a Phone on a thread of its own and talks to it through two channels. Lines the test sends
 * go into a blocking queue, which the nested CommandReader hands to the phone one at a time. Every
 * line the phone writes lands in the screen list through the WriteLine override. WaitFor scans
 * that list from a shared cursor under the list's lock and sleeps on Monitor pulses until a match
 * or a 30-second deadline. OnMain sends a sync command and waits for its reply before posting work
 * to the phone. Dispose ends the command queue and then joins the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Financial.Tests
{
    /// <summary>
    /// Runs App on the phone stand-in on a thread of its own: the test types its commands and reads the
    /// screen's lines, in order.
    /// </summary>
    sealed class PhoneSession : TextWriter, IDisposable
    {
        /// <summary>
        /// Filled by Send on the test thread and drained by CommandReader on the phone thread.
        /// </summary>
        readonly BlockingCollection<string> commands = new BlockingCollection<string>();
        /// <summary>
        /// Also serves as the lock and monitor object that links WriteLine to WaitFor.
        /// </summary>
        readonly List<string> screen = new List<string>();
        readonly Phone.Phone phone;
        readonly Thread thread;
        /// <summary>
        /// Index of the first screen line WaitFor has not yet scanned; it is only changed under the
        /// screen lock.
        /// </summary>
        int read;

        public PhoneSession()
        {
            phone = new Phone.Phone(new CommandReader(commands), this);
            thread = new Thread(() => phone.Run());
            thread.Start();
            // The constructor blocks until the login page line appears, or throws TimeoutException
            // after 30 seconds.
            WaitFor("page: LoginScreen");
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void WriteLine(string line)
        {
            // WriteLine runs on the phone thread, so every touch of screen is locked, and PulseAll
            // wakes a WaitFor that is sleeping.
            lock (screen)
            {
                screen.Add(line);
                Monitor.PulseAll(screen);
            }
        }

        public void Send(params string[] lines)
        {
            foreach (var line in lines)
                commands.Add(line);
        }

        /// <summary>The next screen line that starts with start, after those already read.</summary>
        public string WaitFor(string start)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            lock (screen)
            {
                while (true)
                {
                    // Lines that do not match are passed over for good, because read moves past
                    // them.
                    for (; read < screen.Count; read++)
                        if (screen[read].StartsWith(start))
                            return screen[read++];
                    // The deadline is checked first, since Monitor.Wait throws on a negative
                    // timeout. Wait returns false when the time runs out, and the message then
                    // dumps the whole screen.
                    if (DateTime.UtcNow > deadline || !Monitor.Wait(screen, deadline - DateTime.UtcNow))
                        throw new TimeoutException($"no \"{start}\" in:\n{string.Join("\n", screen)}");
                }
            }
        }

        /// <summary>Sends the commands, then the next line that starts with start.</summary>
        public string Expect(string start, params string[] lines)
        {
            Send(lines);
            return WaitFor(start);
        }

        /// <summary>Reads or changes the app on its main thread, after the commands sent so far.</summary>
        public T OnMain<T>(Func<Page, T> work)
        {
            // Round-trips an extra command through the queue and waits for its reply, which comes
            // after the earlier commands were taken from the queue.
            Expect("no view: sync", "show sync");
            var result = new TaskCompletionSource<T>();
            phone.Post(() => result.SetResult(work(phone.CurrentPage)));
            // Blocks the test thread until the posted work has set the result.
            return result.Task.Result;
        }

        /// <summary>
        /// Reads a non-public instance field of the current page by name. A wrong name makes
        /// GetField return null, which fails at GetValue.
        /// </summary>
        public T Field<T>(string name) => OnMain(page => (T)page.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page));

        /// <summary>
        /// Returns PushAsync's task without awaiting it.
        /// </summary>
        public void Push(Func<Page> create) => OnMain(page => page.Navigation.PushAsync(create()));

        protected override void Dispose(bool disposing)
        {
            // Once the queue is drained, ReadLine returns null. Join gives the phone thread up to
            // 30 seconds and ignores whether it ended.
            commands.CompleteAdding();
            thread.Join(TimeSpan.FromSeconds(30));
            base.Dispose(disposing);
        }

        class CommandReader : TextReader
        {
            readonly BlockingCollection<string> commands;

            public CommandReader(BlockingCollection<string> commands)
            {
                this.commands = commands;
            }

            /// <summary>
            /// Timeout.Infinite blocks until a command arrives or CompleteAdding is called.
            /// </summary>
            public override string ReadLine() => commands.TryTake(out var line, Timeout.Infinite) ? line : null;
        }
    }
}
