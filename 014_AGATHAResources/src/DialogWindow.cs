using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAccess.Services;

namespace AGATHA_Resources
{
    /// <summary>
    /// A modal window around dialog content, with the buttons asked for. OK and Yes close it with
    /// a true result once content that implements IValidateDialog accepts its input (otherwise its
    /// error is shown and the window stays open); Cancel and No close it with false. Enter and Esc
    /// do the same when handleEnterKey / handleEscKey are set. A NaN width or height sizes the
    /// window to its content in that direction.
    /// </summary>
    public class DialogWindow : Window
    {
        private readonly IDialogService _dialogService;
        private readonly FrameworkElement _dialog;
        private readonly bool _handleEnterKey;
        private readonly bool _handleEscKey;

        public DialogWindow(IDialogService dialogService, string title, FrameworkElement dialog, DialogButtons buttons,
            double width, double height, bool resizable, bool handleEnterKey, bool handleEscKey)
        {
            _dialogService = dialogService;
            _dialog = dialog;
            _handleEnterKey = handleEnterKey;
            _handleEscKey = handleEscKey;

            Title = title;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = resizable ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize;
            if (double.IsNaN(width) && double.IsNaN(height)) SizeToContent = SizeToContent.WidthAndHeight;
            else if (double.IsNaN(width)) SizeToContent = SizeToContent.Width;
            else if (double.IsNaN(height)) SizeToContent = SizeToContent.Height;
            if (!double.IsNaN(width)) Width = width;
            if (!double.IsNaN(height)) Height = height;

            var root = new DockPanel { LastChildFill = true };
            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(10)
            };
            switch (buttons)
            {
                case DialogButtons.OK:
                    buttonPanel.Children.Add(CreateButton("OK", true));
                    break;
                case DialogButtons.OKCancel:
                    buttonPanel.Children.Add(CreateButton("OK", true));
                    buttonPanel.Children.Add(CreateButton("Cancel", false));
                    break;
                case DialogButtons.YesNo:
                    buttonPanel.Children.Add(CreateButton("Yes", true));
                    buttonPanel.Children.Add(CreateButton("No", false));
                    break;
                case DialogButtons.YesNoCancel:
                    buttonPanel.Children.Add(CreateButton("Yes", true));
                    buttonPanel.Children.Add(CreateButton("No", false));
                    buttonPanel.Children.Add(CreateButton("Cancel", false));
                    break;
            }
            if (buttonPanel.Children.Count > 0)
            {
                DockPanel.SetDock(buttonPanel, Dock.Bottom);
                root.Children.Add(buttonPanel);
            }
            if (dialog != null) root.Children.Add(dialog);
            Content = root;

            PreviewKeyDown += OnPreviewKeyDown;
        }

        private Button CreateButton(string text, bool accept)
        {
            var button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(5, 0, 0, 0) };
            button.Click += (sender, e) =>
            {
                if (accept) Accept();
                else DialogResult = false;
            };
            return button;
        }

        private void Accept()
        {
            if (_dialog is IValidateDialog validate && !validate.Validate(out string error))
            {
                _dialogService?.ShowMessage(error, Title);
                return;
            }
            DialogResult = true;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && _handleEnterKey && !(e.OriginalSource is TextBox textBox && textBox.AcceptsReturn))
            {
                e.Handled = true;
                // A text box pushes its text to its binding when it loses focus; Enter accepts
                // while it still has it.
                (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                Accept();
            }
            else if (e.Key == Key.Escape && _handleEscKey)
            {
                e.Handled = true;
                DialogResult = false;
            }
        }
    }
}
