// Plain stand-in for the Facebook SDK sign-in (Facebook.Unity), which is not rebuilt: every login answers cancelled.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public interface ILoginResult
    {
        bool Cancelled { get; }
        string Error { get; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInit = null)
        {
            IsInitialized = true;
            if (onInit != null) onInit();
        }

        /// <summary>
        /// Ignores the permissions and answers at once, where the SDK would show a login dialog.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            callback(new LoginResult());
        }

        private class LoginResult : ILoginResult
        {
            public bool Cancelled => true;
            public string Error => null;
        }
    }
}
