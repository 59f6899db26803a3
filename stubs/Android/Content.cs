// Stand-in for Android's Android.Content types (Mono.Android cannot be had off-device), with the
// system's part that the app relies on: receivers registered with RegisterReceiver or declared in
// the app's manifest (a [BroadcastReceiver] type whose [IntentFilter] names the action) get the
// broadcasts that are sent while the app runs, and StartActivity launches the app and runs the
// activity's OnCreate, each on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Hardware.Usb;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public const string UsbService = "usb";

        // The tablet's system side, shared by every context of the app.
        private static UsbManager _usbManager;
        private static List<Tuple<BroadcastReceiver, IntentFilter>> _receivers;
        private static Assembly _runningApp;

        static Context()
        {
            PowerOn();
        }

        /// <summary>
        /// Host side: the tablet powered on afresh: no app running, nothing plugged in or allowed.
        /// </summary>
        public static void PowerOn()
        {
            _usbManager = new UsbManager();
            _receivers = new List<Tuple<BroadcastReceiver, IntentFilter>>();
            _runningApp = null;
        }

        public object GetSystemService(string name)
        {
            return name == UsbService ? _usbManager : null;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
                _receivers.Add(Tuple.Create(receiver, filter));
            return null;
        }

        /// <summary>
        /// Delivers the intent to the registered receivers whose filter matches it, then to a new
        /// instance of each manifest receiver of the running app whose intent filter matches it.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            if (_runningApp == null)
                return;
            List<BroadcastReceiver> targets;
            lock (_receivers)
                targets = _receivers.Where(r => r.Item2.Matches(intent)).Select(r => r.Item1).ToList();
            targets.AddRange(_runningApp.GetTypes()
                .Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => new IntentFilter(f.Actions, f.DataScheme).Matches(intent)))
                .Select(t => (BroadcastReceiver)Activator.CreateInstance(t)));
            foreach (var receiver in targets)
                Looper.MainLooper.Run(() => receiver.OnReceive(Application.Context, intent));
        }

        /// <summary>
        /// Launches the app whose package (assembly) holds the activity, and creates the activity.
        /// </summary>
        public void StartActivity(Type type)
        {
            _runningApp = type.Assembly;
            Looper.MainLooper.Run(() => ((Activity)Activator.CreateInstance(type)).Create(null));
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class Intent
    {
        public const string ActionMediaMounted = "android.intent.action.MEDIA_MOUNTED";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }

        internal Intent PutExtra(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public object GetParcelableExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value : null;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return _extras.TryGetValue(name, out var value) ? (bool)value : defaultValue;
        }
    }

    public class IntentFilter
    {
        private readonly string[] _actions;
        private readonly string _dataScheme;

        public IntentFilter(string action) : this(new[] { action }, null)
        {
        }

        internal IntentFilter(string[] actions, string dataScheme)
        {
            _actions = actions;
            _dataScheme = dataScheme;
        }

        // As on Android, a filter without a data scheme takes only intents without data.
        internal bool Matches(Intent intent)
        {
            return _actions.Contains(intent.Action) && _dataScheme == intent.Data?.Scheme;
        }
    }
}
