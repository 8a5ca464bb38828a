// Stand-in for the platform's dialogs behind Xamarin.Forms and its add-ons (not served here): questions the
// host shows and answers. This is host plumbing of the stand-in, not Xamarin.Forms API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.StandIn
{
    public class HostDialog
    {
        private readonly TaskCompletionSource<string> _result =
            new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal HostDialog(string kind, string title, string message, IEnumerable<string> choices, string initialText)
        {
            Kind = kind; Title = title; Message = message; InitialText = initialText;
            Choices = (choices ?? Enumerable.Empty<string>()).Where(c => c != null).ToList();
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Choices { get; }
        public string InitialText { get; }
        public Task<string> Result => _result.Task;

        public void Answer(string choiceOrText)
        {
            if (HostDialogs.Remove(this)) _result.TrySetResult(choiceOrText);
        }
    }

    public static class HostDialogs
    {
        private static readonly List<HostDialog> OpenList = new List<HostDialog>();

        public static IReadOnlyList<HostDialog> Open { get { lock (OpenList) return OpenList.ToList(); } }

        public static event Action Changed;

        public static Task<string> Ask(string kind, string title, string message, IEnumerable<string> choices, string initialText = null)
        {
            var dialog = new HostDialog(kind, title, message, choices, initialText);
            lock (OpenList) OpenList.Add(dialog);
            Changed?.Invoke();
            return dialog.Result;
        }

        internal static bool Remove(HostDialog dialog)
        {
            bool removed;
            lock (OpenList) removed = OpenList.Remove(dialog);
            if (removed) Changed?.Invoke();
            return removed;
        }
    }

    public static class HostLog
    {
        public static event Action<string> Written;

        public static void Write(string line)
        {
            Console.Error.WriteLine("[log] " + line);
            Written?.Invoke(line);
        }
    }
}
