/*
 * Collects a holiday date and name under a caller-set title. The caller presets date and name, and
 * after DialogResult true reads the edited values back through Getdate and GetName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Animation;
using lorvonex.Models;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Data.Entity;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using IOFile = System.IO.File;

namespace lorvonex
{
/// <summary>
/// Interaction logic for winHolidayDialog.xaml
/// </summary>
public partial class winHolidayDialog : Window
{
public winHolidayDialog()
{
InitializeComponent();
}
public string TitleText;
/// <summary>
/// Defaults to the moment the dialog is created when the caller supplies no date.
/// </summary>
public DateTime date=System.DateTime.Now;
public string name;
private void Window_Loaded(object sender, RoutedEventArgs e)
{
Title = TitleText;
lblTitle.Content = TitleText;
txtdate.SelectedDate = date;
txtName.Text = name;
txtName.Focus();
txtName.SelectAll();
}
public string Getdate()
{
// Returns the picker's text rather than a DateTime, so callers get a string to parse.
return txtdate.Text;
}
public string GetName()
{
return txtName.Text;
}
private void btnsave_Click(object sender, RoutedEventArgs e)
{
if (string.IsNullOrEmpty(txtdate.Text))
{
MessageBox.Show("Please Enter date");
txtdate.Focus();
}
else if (String.IsNullOrWhiteSpace(txtName.Text))
{
MessageBox.Show("Please Enter holiday name");
txtName.Focus();
}
else { 
// OK never writes back to date or name; only the getters expose the edited values.
DialogResult = true;
}
}
private void btnexit_Click(object sender, RoutedEventArgs e)
{
DialogResult = false;
}
}
}
