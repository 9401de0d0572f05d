using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace AGATHA_Resources
{
    /// <summary>
    /// A TextBox that hands its text to the binding source once typing has paused for half a
    /// second, on Enter, or when it loses focus, instead of on every key.
    /// </summary>
    public class DelayedBindingTextBox : TextBox
    {
        private static readonly TimeSpan Delay = TimeSpan.FromMilliseconds(500);

        private readonly DispatcherTimer _timer;

        public DelayedBindingTextBox()
        {
            _timer = new DispatcherTimer { Interval = Delay };
            _timer.Tick += (sender, e) => UpdateSource();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            _timer.Stop();
            _timer.Start();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter) UpdateSource();
        }

        private void UpdateSource()
        {
            _timer.Stop();
            GetBindingExpression(TextProperty)?.UpdateSource();
        }
    }
}
