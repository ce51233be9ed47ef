/*
 * Prompts for one line of required text: the caller sets the title, prompt, starting text and
 * maximum length, and the OK button or the Enter key accepts non-blank input into UserInput. The
 * caller reads the result from UserInput or GetUserInput after a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDialogText.xaml
    /// </summary>

    public partial class winDialogText : Window
    {
        public string TitleText;
        public string Prompt;
        public string UserInput;
        /// <summary>
        /// Applied to the text box on load; a caller that leaves it unset is limited to 20
        /// characters.
        /// </summary>
        public int MaxLength=20;
        
        public winDialogText()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = TitleText;
            lblTitle.Content = TitleText;
            lblPrompt.Content = Prompt;
            txtInput.Text = UserInput;
            txtInput.MaxLength = MaxLength;
            
            txtInput.Focus();
            txtInput.SelectAll();
        }
        public string GetUserInput()
        {
            // Reads the text box itself, so unlike UserInput it returns whatever is typed even if
            // OK was never accepted.
            return txtInput.Text;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(txtInput.Text))
            {
                // The prompt is embedded in the message, so a prompt of "Branch Name" produces
                // "Please enter Branch Name.".
                MessageBox.Show("Please enter " + Prompt + ".", "Input Required",MessageBoxButton.OK, MessageBoxImage.Warning);
                txtInput.Focus();
                return;
            }

            UserInput = txtInput.Text;

            this.DialogResult = true;

        }

        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Passes nulls because the OK handler ignores both arguments; blank input is still
            // rejected there.
            if (e.Key == Key.Return) btnOk_Click(null, null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
