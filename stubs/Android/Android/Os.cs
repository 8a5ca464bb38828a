// Stand-in for Android.OS, Android.Provider, Android.Accounts and Android.Runtime (Mono.Android, not served here).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool IsEmpty => _values.Count == 0;

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => _values[key] = value;
    }

    public enum BuildVersionCodes { R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Global
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            // No setting is changed on the stand-in device: each has its default.
            public static float GetFloat(ContentResolver cr, string name, float def) => def;
        }
    }
}

namespace Android.Accounts
{
    public static class AccountManager
    {
        /// <summary>The action of the account chooser's intent, by which the host knows it.</summary>
        public const string ActionChooseAccount = "ChooseAccount";

        /// <summary>The extra of the chooser's intent that holds the text to show.</summary>
        public const string KeyDescription = "description";

        /// <summary>The extra of the answer's intent that holds the chosen account name.</summary>
        public const string KeyAccountName = "authAccount";

        public static Intent NewChooseAccountIntent(object selectedAccount, IList<object> allowableAccounts, string[] allowableAccountTypes,
            string descriptionOverrideText, string addAccountAuthTokenType, string[] addAccountRequiredFeatures, Bundle addAccountOptions)
            => new Intent { Action = ActionChooseAccount }.PutExtra(KeyDescription, descriptionOverrideText);
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The ids are the constants written in the Resource class; there is no resource package to take others from.
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class AndroidEnvironment
    {
        // Raised on Android for exceptions thrown into Java code; no Java code runs here, so it is never raised.
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
}
