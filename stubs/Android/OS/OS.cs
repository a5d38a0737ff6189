// Stand-in for Mono.Android's Android.OS (bundles, handlers, AsyncTask, build info) and Android.Runtime.
using System;
using System.Threading;
using StandIn;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at P (28) in this stub, whereas Android reports the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
    }

    public class Handler : Java.Lang.Object
    {
        public bool Post(Action action)
        {
            Device.Current.Looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Device.Current.Looper.Post(action, delayMillis);
            return true;
        }
    }

    // AsyncTask as on Android: tasks run one at a time, in order, on a background thread
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        private static readonly object s_serial = new object();
        private bool m_cancelled;
        private bool m_done;

        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            Looper looper = Device.Current.Looper;
            OnPreExecute();
            Action end = looper.BeginWork(600000);
            var worker = new Thread(() =>
            {
                TResult result = default;
                Exception failure = null;
                lock (s_serial)
                {
                    try
                    {
                        result = RunInBackground(@params);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                }
                looper.Post(() =>
                {
                    if (failure != null)
                    {
                        throw new InvalidOperationException("An error occurred while executing doInBackground()", failure);
                    }
                    m_done = true;
                    if (!m_cancelled)
                    {
                        OnPostExecute(result);
                    }
                });
                end();
            });
            worker.IsBackground = true;
            worker.Start();
            return this;
        }

        // a cancelled task's OnPostExecute is not called; it can no longer be cancelled once that has run
        public bool Cancel(bool mayInterruptIfRunning)
        {
            // mayInterruptIfRunning is ignored, so the worker is never interrupted, and no
            // onCancelled callback follows as it does on Android.
            bool cancelled = !m_done && !m_cancelled;
            m_cancelled = true;
            return cancelled;
        }

        protected internal virtual void OnPreExecute()
        {
        }

        protected internal abstract TResult RunInBackground(params TParams[] @params);

        protected internal virtual void OnPostExecute(TResult result)
        {
        }

        protected internal virtual void OnProgressUpdate(params TProgress[] values)
        {
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
