// Stand-in for Acr.UserDialogs (not served here): toasts go to the log; a loading spinner is an open host
// dialog of kind "loading" (no choices) until it is disposed or a new spinner takes its place.
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public interface IProgressDialog : IDisposable
    {
        bool IsShowing { get; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }
        public string Message { get; set; }
        public Color? MessageTextColor { get; set; }
        public Color? BackgroundColor { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        IDisposable Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static void Init(object activity)
        {
        }

        /// <summary>
        /// This stub ignores onCancel, cancelText and maskType, so no cancel button is offered,
        /// unlike Acr.UserDialogs, which shows one when onCancel is given.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new LoadingDialog(title);
            if (show)
                dialog.Show();
            return dialog;
        }

        /// <summary>
        /// The toast is only written to the log, with its colours ignored, where Acr.UserDialogs
        /// shows it on screen.
        /// </summary>
        public IDisposable Toast(ToastConfig config)
        {
            HostLog.Write($"Toast: {config.Message} ({config.Duration.TotalSeconds:0.#} s)");
            return new ToastHandle();
        }

        private class ToastHandle : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private class LoadingDialog : IProgressDialog
        {
            private readonly string _title;
            private HostDialog _open;

            public LoadingDialog(string title) { _title = title; }

            public bool IsShowing => _open != null && !_open.Result.IsCompleted;

            public void Show()
            {
                if (IsShowing)
                    return;
                HostLog.Write("Loading: " + _title);
                foreach (var shown in HostDialogs.Open.Where(d => d.Kind == "loading"))
                    shown.Answer(null); // one spinner at a time: the new one takes the place of the one shown
                var answer = HostDialogs.Ask("loading", _title, null, null);
                _open = HostDialogs.Open.FirstOrDefault(d => d.Result == answer);
            }

            public void Dispose()
            {
                if (!IsShowing)
                    return;
                HostLog.Write("Loading done: " + _title);
                _open.Answer(null);
            }
        }
    }
}
