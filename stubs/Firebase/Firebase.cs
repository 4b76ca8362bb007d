// Stand-in for Google Play services and Firebase (Firebase.Iid, Firebase.Messaging, Android.Gms.*): the
// instance id token is made once per install and kept in the app's files folder; push messages are
// delivered by the device program (its `push` command).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Android.App;

namespace Android.Gms.Tasks
{
    /// <summary>
    /// A Play services task: a .NET task underneath.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal readonly System.Threading.Tasks.Task<Java.Lang.Object> Inner;

        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> inner)
        {
            Inner = inner;
        }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static async System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) =>
            (TResult)(object)await task.Inner.ConfigureAwait(false);
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult
    {
        string Token { get; }
    }

    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        private static readonly object gate = new object();

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        private static string TokenFile => Path.Combine(Application.Context.FilesDir.Path, ".firebase_token");

        /// <summary>
        /// Completes on a background thread with this install's token, making one if there is none.
        /// </summary>
        public Android.Gms.Tasks.Task GetInstanceId() => new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run<Java.Lang.Object>(() =>
        {
            lock (gate)
            {
                // The token is built locally from random characters instead of being issued by
                // Firebase's servers, as it is in the real library.
                if (!File.Exists(TokenFile))
                    File.WriteAllText(TokenFile, Random(11) + ":APA91b" + Random(134));
                return new InstanceIdResult(File.ReadAllText(TokenFile));
            }
        }));

        /// <summary>
        /// This only deletes the stored token file, so the next GetInstanceId makes a new token.
        /// The real Firebase call also revokes the id with Firebase's servers, which nothing here
        /// does.
        /// </summary>
        public void DeleteInstanceId()
        {
            lock (gate)
                File.Delete(TokenFile);
        }

        private static string Random(int length) =>
            Convert.ToBase64String(RandomNumberGenerator.GetBytes(length)).Replace('+', '-').Replace('/', '_').Substring(0, length);

        private sealed class InstanceIdResult : Java.Lang.Object, IInstanceIdResult
        {
            public InstanceIdResult(string token)
            {
                Token = token;
            }

            public string Token { get; }
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification notification;

        internal RemoteMessage(string title, string body, IDictionary<string, string> data)
        {
            notification = new Notification(title, body);
            Data = data;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public sealed class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}
