/*
 * Shows a prompt over a text box that starts with the given text, fully selected once loaded so
 * typing replaces it; OK sets a true DialogResult, and ResponseText then gives the entered line.
 */
using System.Windows;

namespace VpFrontend.App
{
    /// <summary>
    /// Asks for one line of text.
    /// </summary>
    public partial class InputDialog : Window
    {
        public InputDialog(string title, string prompt, string text)
        {
            InitializeComponent();
            Title = title;
            PromptTextBlock.Text = prompt;
            ResponseTextBox.Text = text;
            Loaded += (s, e) =>
            {
                ResponseTextBox.Focus();
                ResponseTextBox.SelectAll();
            };
        }

        public string ResponseText => ResponseTextBox.Text;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
