using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net.Http;

using lorvonex.Classes;
using lorvonex.Models;
using System.Windows.Threading;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winTrnRunPayroll.xaml
    /// </summary>
    public partial class winTrnRunPayroll : Window
    {
        private Period period;

        public winTrnRunPayroll()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (EnVar.ActivePeriodId <= 0)
            {
                lblPeriod.Content = "-";
                MessageBox.Show("No active period found. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                btnStart.IsEnabled = false;
                return;
            }
            else
            {
                lblPeriod.Content = EnVar.ActivePeriodName;
            } 
        }

        private void lblTitle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private async void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var db = new AppDbContext())
                {
                    period = db.Periods.Find(EnVar.ActivePeriodId);
                    if (period == null)
                    {
                        MessageBox.Show("Selected period is not available. Please set an active period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        btnStart.IsEnabled = false;
                        return;
                    }

                    if (period.IsActive == false || period.IsClosed == true)
                    {
                        MessageBox.Show("Selected period not active. Please set an activer period and try again.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        btnStart.IsEnabled = false;
                        return;
                    }

                    btnStart.IsEnabled = false;
                    prog1.Value = 0;
                    lblProgress.Content = "";
                    stackProgress.Visibility = Visibility.Visible;
                    txtActivity.Text = "Preparing to run...";

                    await Task.Run(() => RunPayroll());
                    btnStart.IsEnabled = true;
                    prog1.Value = 0;
                    lblProgress.Content = "";
                    stackProgress.Visibility = Visibility.Collapsed;

                }
            }
            catch (Exception ex)
            {
                Logger.LogIt("error", "winTrnRunPayroll | BtnStart_Click | " + ex.Message);
                MessageBox.Show("A problem occurred.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
    }
}
