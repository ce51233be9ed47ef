/*
 * Asks for a secret in a password box under a caller-set prompt. On OK it stores the non-blank
 * entry in UserInput and closes with DialogResult true; Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winDialogPassword.xaml
    /// </summary>
    public partial class winDialogPassword
    {
        public winDialogPassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prompt fills the label and is also inserted into the empty-input warning.
        /// </summary>
        public string Prompt;

        public string UserInput
        {
            get;
            set;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblPrompt.Content = Prompt;
            txtInput.Focus();
            txtInput.SelectAll();
        }
        
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Input made only of whitespace counts as empty, so UserInput stays unset and the
            // dialog stays open.
            if (String.IsNullOrWhiteSpace(txtInput.Password))
            {
                MessageBox.Show("Please enter " + Prompt + ".", "Input Required", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                txtInput.Focus();
                return;
            }
            UserInput = txtInput.Password;
            DialogResult = true;
        }
        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter goes through the same validation as the OK button. That handler ignores its
            // arguments, so nulls can be passed.
            if (e.Key == Key.Return)
                btnOk_Click(null, null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
