// Stand-in for Android's Android.App, Android.OS and Android.Net types (Mono.Android cannot be had
// off-device): the app's context, activities with their OnCreate, broadcast pending intents, the
// manifest attributes that the system reads, and the main thread with its message queue.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        private bool _created;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            _created = true;
        }

        internal void Create(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            // An OnCreate override that skips base.OnCreate throws InvalidOperationException in
            // this stub, whereas Android throws SuperNotCalledException in that case.
            if (!_created)
                throw new InvalidOperationException(GetType().Name + " did not call through to base.OnCreate()");
        }
    }

    public class PendingIntent
    {
        private readonly Context _context;

        private PendingIntent(Context context, Intent intent)
        {
            _context = context;
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, int flags)
        {
            // In this stub, requestCode and flags are ignored and every call gives a new object,
            // whereas Android uses them to match or update an existing pending intent and to set
            // its flags.
            return new PendingIntent(context, intent);
        }

        internal void Send()
        {
            _context.SendBroadcast(Intent);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Resource { get; set; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// The app's main thread: what is posted to it runs there one at a time, in order.
    /// </summary>
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Looper()
        {
            _thread = new Thread(() =>
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper()
        {
            return Thread.CurrentThread == MainLooper._thread ? MainLooper : null;
        }

        internal void Post(Action action)
        {
            _queue.Add(action);
        }

        /// <summary>
        /// Host side: runs the action on this thread after what is already posted, and waits for it.
        /// </summary>
        public void Run(Action action)
        {
            if (MyLooper() == this)
            {
                action();
                return;
            }
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        failure = ExceptionDispatchInfo.Capture(ex);
                    }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            // System.Uri throws on a string it cannot parse as an absolute URI, whereas Android's
            // Uri.Parse does not validate the string.
            return new Uri(new System.Uri(uriString));
        }

        public string Scheme => _uri.Scheme;
        public string Path => System.Uri.UnescapeDataString(_uri.AbsolutePath);
    }
}
