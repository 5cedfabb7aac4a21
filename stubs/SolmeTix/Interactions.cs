// Stand-in for the SolmeTix core (not published): user interaction and UI service contracts,
// dialog analytics and logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SolmeTix
{
    // Writes to the console and keeps the lines for inspection.
    public static class Log
    {
        private static readonly List<string> _lines = new List<string>();

        public static IReadOnlyList<string> Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        public static void Message(string text) => Write("INFO", text);

        public static void Warn(string text) => Write("WARN", text);

        private static void Write(string level, string text)
        {
            var line = $"[SolmeTix {level}] {text}";
            lock (_lines) _lines.Add(line);
            Console.WriteLine(line);
        }
    }

    // In SolmeTix (not Extended.Core): AndroidViewFactory imports no SolmeTix namespace.
    // prefix: "fragment"/"page", "cell", "headerview"/"header", "footerview"/"footer" or a custom one.
    public interface IViewFactory
    {
        object CreateView(string style, string prefix);
    }
}

namespace SolmeTix.Extended.Core
{
    // Canceled first: a dialog dismissed without an answer gives default(NotificationResult).
    public enum NotificationResult
    {
        Canceled,
        Positive,
        Negative,
    }

    // Callers await the result; Close ends the notification early.
    public interface INotification<T>
    {
        Action CloseDelegate { get; set; }

        Task<T> WaitForResult();

        void Close();
    }

    public interface ISimpleInteractions
    {
        INotification<NotificationResult> AskUser(string message, string title = null, string cancelButtonTitle = null, string acceptButtonTitle = null);

        INotification<bool?> ShowError(string message, string title = null, string acceptButtonTitle = null);

        INotification<global::SolmeTix.Void> ShowFastNotification(string message, string title = null);

        INotification<bool?> ShowWarning(string message, string title = null, string acceptButtonTitle = null);
    }

    public static class Analytics
    {
        public sealed class DialogResultEntry
        {
            public NotificationResult Result { get; init; }
            public ExtendedPageVM PageVM { get; init; }
            public string Message { get; init; }
        }

        private static readonly List<DialogResultEntry> _dialogResults = new List<DialogResultEntry>();

        public static IReadOnlyList<DialogResultEntry> DialogResults
        {
            get { lock (_dialogResults) return _dialogResults.ToArray(); }
        }

        // pageVM and title may be null.
        public static void LogDialogResult(NotificationResult result, ExtendedPageVM pageVM, string message, string title)
        {
            lock (_dialogResults)
                _dialogResults.Add(new DialogResultEntry { Result = result, PageVM = pageVM, Message = message });
            Log.Message($"Dialog \"{title}\" / \"{message}\" on {pageVM?.GetType().Name ?? "no page"}: {result}");
        }
    }

    public interface IToastService
    {
        void ShowSimpleNotification(string message);
    }

    public interface IApplicationView
    {
        IDictionary LaunchOptions { get; }

        IKeyboardFrame InitializeKeyboard();
    }

    public interface IApplicationManager
    {
        IApplicationView Application { get; }
    }
}
