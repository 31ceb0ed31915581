// Stand-in for Android.OS of Mono.Android: Bundle, AsyncTask, Handler and Build, run on the phone's UI loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void PutString(string key, string value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
    }

    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected abstract TResult RunInBackground(params TParams[] @params);

        protected virtual void OnPostExecute(TResult result) { }

        private Task<TResult> _task;

        /// <summary>Runs RunInBackground off the UI thread, then posts OnPostExecute to it.</summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            var phone = Phone.Current;
            phone.BeginWork();
            _task = Task.Run(() =>
            {
                try
                {
                    var result = RunInBackground(@params);
                    phone.Post(() => { try { OnPostExecute(result); } finally { phone.EndWork(); } });
                    return result;
                }
                catch (System.Exception e)
                {
                    // Unlike Android, where an exception in the background ends the process, the
                    // exception is recorded as a crash and the loop goes on; the task's result is
                    // then the default.
                    phone.Crash(e);
                    phone.EndWork();
                    return default(TResult);
                }
            });
            return this;
        }

        /// <summary>Waits for RunInBackground and returns its result; OnPostExecute is posted by then.</summary>
        public TResult GetResult() => _task.Result;
    }

    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            Phone.Current.PostDelayed(action, TimeSpan.FromMilliseconds(delayMillis));
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => Phone.Current.SdkInt;
        }
    }
}
