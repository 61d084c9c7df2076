// Stand-in for Mantin.Controls.Wpf.Notification.ToastPopUp (Mantin's WPF toast control, not served):
// only the members PCmoverPopup calls. A small window at the bottom right of the work area with a title,
// a message, three links and a close button.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Mantin.Controls.Wpf.Notification
{
    public enum NotificationType
    {
        Information
    }

    public class ToastPopUp : Window
    {
        public event EventHandler HyperlinkClicked;
        public event EventHandler HyperlinkClicked2;
        public event EventHandler HyperlinkClicked3;
        public event EventHandler ClosedByUser;

        // Handed to the handlers of the links as their sender.
        public object HyperlinkObjectForRaisedEvent { get; set; }

        public ToastPopUp(string title, string text, string hyperlinkText, string hyperlinkText2, string hyperlinkText3, NotificationType type)
        {
            Title = title;
            WindowStyle = WindowStyle.None;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxWidth = 360;

            var close = new Button { Content = "X", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(6, 0, 6, 0) };
            close.Click += (s, e) => { Close(); ClosedByUser?.Invoke(this, EventArgs.Empty); };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(close);
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 6) });
            panel.Children.Add(Link(hyperlinkText, () => HyperlinkClicked));
            panel.Children.Add(Link(hyperlinkText2, () => HyperlinkClicked2));
            panel.Children.Add(Link(hyperlinkText3, () => HyperlinkClicked3));
            Content = panel;

            Loaded += (s, e) =>
            {
                Left = SystemParameters.WorkArea.Right - ActualWidth - 20;
                Top = SystemParameters.WorkArea.Bottom - ActualHeight - 20;
            };
        }

        private TextBlock Link(string text, Func<EventHandler> handler)
        {
            var link = new Hyperlink(new Run(text));
            link.Click += (s, e) => handler()?.Invoke(HyperlinkObjectForRaisedEvent ?? this, EventArgs.Empty);
            return new TextBlock(link) { Margin = new Thickness(0, 2, 0, 2) };
        }
    }
}
