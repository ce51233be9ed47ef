/*
 * Lists periods in a grid and lets the user add, edit, reopen, reset or delete them, with each
 * action opening its own AppDbContext. LoadData turns Periods into GridItem rows, newest start
 * date first. The hyperlink handlers read the clicked row's GridItem from the Hyperlink's
 * DataContext. AddEditPeriod runs winPeriodDialog, checks that the name is unique and the dates
 * don't overlap, saves, and deactivates every other period when the saved one is active. It then
 * refreshes the active period and the MainWindow label. Reset and Delete remove dependent rows
 * table by table, saving after each step.
 */
using lorvonex.Classes;
using lorvonex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace lorvonex
{
    public partial class winPeriod : Window
    {
        public winPeriod()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// DragMove needs the left button to be down, so the check lets the borderless window be
        /// dragged only with a left click.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        #region ###---Common Functions---###
        /// <summary>
        /// Rebuilds the whole grid from the database, so it is called again after every change that
        /// alters Periods.
        /// </summary>
        private void LoadData()
        {
            using (AppDbContext ctx = new AppDbContext())
            {
                // The Yes/No, Closed/Open and link texts are filled in by the query. status holds
                // the action the row offers: "Close" for an open period and "Open" for a closed
                // one.
                var data = ctx.Periods
                    .Select(p => new GridItem
                    {
                        id = p.Id,
                        startdate = p.DateStart,
                        enddate = p.DateEnd,
                        IsActive = p.IsActive,
                        IsActiveDisplay = p.IsActive == true ? "Yes" : "No",
                        IsClosed = p.IsClosed,
                        IsClosedDisplay = p.IsClosed == true ? "Closed" : "Open",
                        name = p.Name,
                        daterange = "",
                        edit = "Edit",
                        status = p.IsClosed == false ? "Close" : "Open",
                        reset = "Reset",
                        delete = "Delete"
                    })
                    .OrderByDescending(a => a.startdate)
                    .ToList();

                // daterange is filled in after ToList, once the rows are plain objects in memory,
                // because LINQ to Entities can't translate a formatted DateTime.ToString. Each
                // date comes out as a two-digit day, a two-digit month and a four-digit year, with
                // " - " between start and end.
                data.ForEach(a => a.daterange = a.startdate.ToString("dd-MM-yyyy") + " - " + a.enddate.ToString("dd-MM-yyyy"));

                dataGrid.ItemsSource = data;
            }
        }
        #endregion

        #region ###---Add---###
        /// <summary>
        /// Passing null tells AddEditPeriod to work in add mode.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddEditPeriod(null);
        }
        #endregion

        #region ###---Edit---###
        private void EditColumn_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element is the cell's Hyperlink, whose DataContext is the row's
            // GridItem.
            var selectedItem = ((Hyperlink)e.OriginalSource).DataContext as GridItem;

            AddEditPeriod(selectedItem);
        }

        /// <summary>
        /// Shared by add (null item) and edit: it fills the dialog, reads the values back,
        /// validates them, saves them in a new context, and refreshes the grid and the
        /// active-period display.
        /// </summary>
        private void AddEditPeriod(GridItem gridItem)
        {
            winPeriodDialog win = new winPeriodDialog { Owner = this };
            if (gridItem == null)
            {
                win.TitleText = "Add Period";
                win.PeriodId = 0;
                win.PeriodName = "";
                // The default range is the current UTC month. Start is day 1; adding a month and
                // subtracting a day gives the month's last day, e.g. day 31 in a 31-day month.
                DateTime now = DateTime.UtcNow;
                win.startdate = new DateTime(now.Year, now.Month, 1);
                win.enddate = (win.startdate).AddMonths(1).AddDays(-1);
            }
            else
            {
                win.TitleText = "Edit Period";
                win.PeriodId = gridItem.id;
                win.PeriodName = gridItem.name;
                win.startdate = gridItem.startdate;
                win.enddate = gridItem.enddate;
                // isclosed and active are set only when editing; in add mode they keep whatever
                // defaults the dialog has.
                win.isclosed = gridItem.IsClosed;
                win.active = gridItem.IsActive;
            }

            // Only an explicit true result goes on; a cancelled or closed dialog changes nothing.
            var dialogResult = win.ShowDialog();
            if (dialogResult == true)
            {
                // Values are read back through the dialog's getters, since the user may have
                // changed what was passed in.
                int PeriodId = win.GetPeriodId();
                string PeriodName = win.GetPeriodName();
                DateTime startdate = win.GetStartDate();
                DateTime enddate = win.GetEndDate();
                bool isclosed = win.GetIsClosed();
                bool active = win.GetIsActive();

                // Equal start and end dates pass, which allows a one-day period. The check runs
                // before any database access.
                if (startdate > enddate)
                {
                    MessageBox.Show("Start date should not be greater than end date.");
                }
                else
                {
                    using (AppDbContext ctx = new AppDbContext())
                    {
                        if (PeriodId == 0)
                        {
                            // Lower-casing both sides makes the name check case-insensitive, so
                            // names differing only in case count as duplicates.
                            if (ctx.Periods.Where(a => a.Name.ToLower() == PeriodName.ToLower()).Count() > 0)
                            {
                                MessageBox.Show("A period with this name already exist. Please select another name.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // Two ranges overlap when the existing start is on or before the new
                            // end and the existing end is on or after the new start. Both ends are
                            // inclusive, so a new period starting on another's last day is
                            // rejected, while one starting the next day is accepted.
                            if (ctx.Periods.Where(a => (a.DateStart <= enddate) && (a.DateEnd >= startdate)).Count() > 0)
                            {
                                MessageBox.Show("A period already exist within selected date range.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // A closed period is always stored inactive, whatever the dialog's
                            // active flag says.
                            var per = new Period
                            {
                                Name = PeriodName,
                                DateStart = startdate,
                                DateEnd = enddate,
                                IsClosed = isclosed,
                                IsActive = isclosed == true ? false : active,
                            };

                            ctx.Periods.Add(per);
                            ctx.SaveChanges();
                            // SaveChanges fills in the generated Id. The deactivation step below
                            // needs it to skip the new row.
                            PeriodId = per.Id;
                        }
                        else
                        {
                            // The row may have been deleted since the grid was loaded, so the key
                            // lookup can return null.
                            Period per = ctx.Periods.Find(PeriodId);
                            if (per == null)
                            {
                                MessageBox.Show("Period not found. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                                return;
                            }

                            // Excluding the period's own Id lets it keep its current name and
                            // dates without clashing with itself.
                            if (ctx.Periods.Where(a => a.Id != per.Id && a.Name.ToLower() == PeriodName.ToLower()).Count() > 0)
                            {
                                MessageBox.Show("A period with this name already exist. Please select another name.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            if (ctx.Periods.Where(a => a.Id != per.Id && (a.DateStart <= enddate) && (a.DateEnd >= startdate)).Count() > 0)
                            {
                                MessageBox.Show("A period already exist within selected date range.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            per.Name = PeriodName;
                            per.DateStart = startdate;
                            per.DateEnd = enddate;
                            per.IsClosed = isclosed;
                            per.IsActive = isclosed == true ? false : active;
                            // Marking the entity Modified makes EF write all its columns on
                            // SaveChanges.
                            ctx.Entry(per).State = System.Data.Entity.EntityState.Modified;
                            ctx.SaveChanges();
                        }

                        // Runs only when the period was saved as open and active. Every other
                        // active period is then switched off in one SaveChanges, leaving this one
                        // as the only active period. Saving an inactive period leaves the others
                        // unchanged.
                        if (isclosed == false && active == true)
                        {
                            foreach (var item in ctx.Periods.Where(a => a.Id != PeriodId && a.IsActive == true).ToList())
                            {
                                item.IsActive = false;
                                ctx.Entry(item).State = System.Data.Entity.EntityState.Modified;
                            }

                            ctx.SaveChanges();
                        }

                        LoadData();

                        // The MainWindow label below is built from EnVar.ActivePeriodName after
                        // this call, so the call has to stay before the loop. Every open
                        // MainWindow gets the new text.
                        DbFunctions.SetActivePeriod(false);
                        foreach (Window window in Application.Current.Windows)
                        {
                            if (window.GetType() == typeof(MainWindow))
                            {
                                (window as MainWindow).lblActivePeriod.Content = "Active Period: " + EnVar.ActivePeriodName;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region ###---Open---###
        /// <summary>
        /// Reopening only clears IsClosed. IsActive is left as stored, so a period closed earlier
        /// stays inactive until it is edited.
        /// </summary>
        private void OpenColumn_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            var result = MessageBox.Show("Are you sure you want to open this period?", "Confirm Action", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            try
            {
                using (AppDbContext ctx = new AppDbContext())
                {
                    var per = ctx.Periods.Find(selectedItem.id);
                    if (per == null)
                    {
                        MessageBox.Show("Period not found. Please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    per.IsClosed = false;
                    ctx.Entry(per).State = System.Data.Entity.EntityState.Modified;
                    ctx.SaveChanges();
                    LoadData();
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged, with the method name in the message; the user sees
                // no error and the grid is not reloaded.
                Logger.LogIt("error", "winCfgPeriods | OpenColumn_Click | " + ex.Message);
            }
        }
        #endregion

        #region ###---Reset---###
        /// <summary>
        /// Removes the computed and summary data for the period but keeps the Period row and its
        /// raw punches, captures and corrections. Each table is committed by its own SaveChanges,
        /// so an exception partway through leaves the earlier tables already cleared. The grid and
        /// active period are not refreshed here.
        /// </summary>
        private void ResetColumn_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            var result = MessageBox.Show("Are you sure you want to reset this period?", "Confirm Reset", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            using (AppDbContext ctx = new AppDbContext())
            {
                Period per = ctx.Periods.Find(selectedItem.id);
                if (per == null)
                {
                    MessageBox.Show("Period not found.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Using the day after the end as an exclusive bound keeps slots that end any time
                // on the last day. A slot must start on or after DateStart and end before that
                // bound, so a slot that crosses either edge of the period is kept.
                DateTime dayAfterEnd = per.DateEnd.AddDays(1);
                ctx.AttendancePunchSlots.RemoveRange(ctx.AttendancePunchSlots.Where(a => a.Start >= per.DateStart && a.End < dayAfterEnd).ToList());
                ctx.SaveChanges();

                // Date-based tables use the inclusive DateEnd; the tables below are matched by
                // PeriodId instead.
                ctx.AttendanceTimeSummaries.RemoveRange(ctx.AttendanceTimeSummaries.Where(a => a.Date >= per.DateStart && a.Date <= per.DateEnd).ToList());
                ctx.SaveChanges();

                ctx.AttendanceSummaries.RemoveRange(ctx.AttendanceSummaries.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.MonthSalaries.RemoveRange(ctx.MonthSalaries.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.MonthSummaries.RemoveRange(ctx.MonthSummaries.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.EsiComputations.RemoveRange(ctx.EsiComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                // PF computations and PF arrears are removed together and committed by one
                // SaveChanges.
                ctx.PfComputations.RemoveRange(ctx.PfComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.PfComputationArrears.RemoveRange(ctx.PfComputationArrears.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.IncomeTaxComputations.RemoveRange(ctx.IncomeTaxComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.ProfTaxComputations.RemoveRange(ctx.ProfTaxComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                MessageBox.Show("Period resetted successfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        #region ###---Delete---###
        /// <summary>
        /// Removes everything Reset removes, plus the period's raw punches, attendance captures,
        /// corrections, salary captures and deduction captures, and finally the Period itself.
        /// Unlike AddEditPeriod, it does not update the MainWindow label.
        /// </summary>
        private void DeleteColumn_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = ((Hyperlink)e.OriginalSource).DataContext as GridItem;
            var result = MessageBox.Show("Are you sure you want to delete this period?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No)
                return;

            using (AppDbContext ctx = new AppDbContext())
            {
                Period per = ctx.Periods.Find(selectedItem.id);
                if (per == null)
                {
                    MessageBox.Show("Period not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                ctx.MonthSalaries.RemoveRange(ctx.MonthSalaries.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.MonthSummaries.RemoveRange(ctx.MonthSummaries.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                // Same half-open bound as in Reset: anything before the start of the day after
                // DateEnd counts as inside the period.
                DateTime dayAfterEnd = per.DateEnd.AddDays(1);
                ctx.AttendancePunchSlots.RemoveRange(ctx.AttendancePunchSlots.Where(a => a.Start >= per.DateStart && a.End < dayAfterEnd).ToList());
                ctx.SaveChanges();

                ctx.AttendanceTimeSummaries.RemoveRange(ctx.AttendanceTimeSummaries.Where(a => a.Date >= per.DateStart && a.Date <= per.DateEnd).ToList());
                ctx.SaveChanges();

                ctx.AttendanceSummaries.RemoveRange(ctx.AttendanceSummaries.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.EsiComputations.RemoveRange(ctx.EsiComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.PfComputations.RemoveRange(ctx.PfComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.PfComputationArrears.RemoveRange(ctx.PfComputationArrears.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.IncomeTaxComputations.RemoveRange(ctx.IncomeTaxComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.ProfTaxComputations.RemoveRange(ctx.ProfTaxComputations.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                // Punches are matched by TimeStamp in the same half-open range from DateStart up
                // to, but not including, dayAfterEnd.
                ctx.AttendancePunches.RemoveRange(ctx.AttendancePunches.Where(a => a.TimeStamp >= per.DateStart && a.TimeStamp < dayAfterEnd).ToList());
                ctx.SaveChanges();

                ctx.AttendanceCaptures.RemoveRange(ctx.AttendanceCaptures.Where(a => a.Date >= per.DateStart && a.Date <= per.DateEnd).ToList());
                ctx.SaveChanges();

                ctx.AttendanceCorrections.RemoveRange(ctx.AttendanceCorrections.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.SalaryCaptures.RemoveRange(ctx.SalaryCaptures.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                ctx.DeductionCaptures.RemoveRange(ctx.DeductionCaptures.Where(a => a.PeriodId == per.Id).ToList());
                ctx.SaveChanges();

                // The Period row is removed last, after every table that refers to it by PeriodId
                // or by its date range.
                ctx.Periods.Remove(per);
                ctx.SaveChanges();

                LoadData();
                DbFunctions.SetActivePeriod(false);
                MessageBox.Show("Period deleted successfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        #region ###---Exit---###
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // First() throws if no MainWindow is open. Focus is handed back to the main window
            // before this one closes.
            Application.Current.Windows.OfType<MainWindow>().First().Focus();
            Close();
        }
        #endregion

        /// <summary>
        /// One grid row. The boolean flags keep the raw state that AddEditPeriod passes back to the
        /// dialog, and the string members hold the shown text: the Yes/No and Open/Closed labels,
        /// the fixed link captions, and the date range filled in after the query.
        /// </summary>
        public class GridItem
        {
            public int id { get; set; }
            public string name { get; set; }
            public DateTime startdate { get; set; }
            public DateTime enddate { get; set; }
            public bool IsActive { get; set; }
            public string IsActiveDisplay { get; set; }
            public bool IsClosed { get; set; }
            public string IsClosedDisplay { get; set; }
            public string edit { get; set; }
            public string status { get; set; }
            public string reset { get; set; }
            public string delete { get; set; }
            public string daterange { get; set; }
        }
    }
}
