using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lorvonex
{
    /// <summary>
    /// Interaction logic for winEmployeeWorkProfileDialog.xaml
    /// </summary>
    public partial class winEmployeeWorkProfileDialog : Window
    {
        public winEmployeeWorkProfileDialog()
        {
            InitializeComponent();
        }

        public int EmployeeId { get; set; }
        public bool DeletionDone { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Loaddata();
            DeletionDone = false;
        }

        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            WProfile record = ((Hyperlink)e.OriginalSource).DataContext as WProfile;
            if (record == null) return;

            MessageBoxResult res = MessageBox.Show("Are you sure you want to delete this record?",
                                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (res == MessageBoxResult.No) return;

            using (var db = new AppDbContext())
            {
                db.WorkProfiles.Remove(db.WorkProfiles.Find(record.id));
                db.SaveChanges();
            }
            DeletionDone = true;
            Loaddata();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public class WProfile
        {
            public int id { get; set; }
            public DateTime _date { get; set; }
            public String date { get; set; }
            public String location { get; set; }
            public String costcenter { get; set; }
            public String department { get; set; }
            public String designation { get; set; }
            public String shift { get; set; }
            public String delete { get; set; }
        }
    }
}
