// Stand-in for Xamarin.Forms (not served here): gesture recognizers and commands. Nothing is touched here; the host
// raises a gesture as a user would through the Send... methods.
using System;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create<TapGestureRecognizer, ICommand>(nameof(Command));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>A tap on the view or span holding this recognizer.</summary>
        public void SendTapped(Element sender)
        {
            if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        }
    }

    public sealed class SwipeGestureRecognizer : GestureRecognizer
    {
        public SwipeDirection Direction { get; set; }
        public uint Threshold { get; set; } = 100;

        public event EventHandler<SwipedEventArgs> Swiped;

        /// <summary>A swipe over <paramref name="sender"/>; only a swipe in this recognizer's Direction counts.</summary>
        public void SendSwiped(View sender, SwipeDirection direction)
        {
            if (direction == Direction) Swiped?.Invoke(sender, new SwipedEventArgs(null, direction));
        }
    }

    public class SwipedEventArgs : EventArgs
    {
        public SwipedEventArgs(object parameter, SwipeDirection direction) { Parameter = parameter; Direction = direction; }
        public object Parameter { get; }
        public SwipeDirection Direction { get; }
    }

    public sealed class Command : ICommand
    {
        private readonly Action _execute;

        public Command(Action execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
