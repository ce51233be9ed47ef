/*
 * Maintains professional tax slabs for each state and effective date, and the set of salary
 * components the tax applies to. Window_Loaded fills the state list. Picking a state fills the
 * date list, and picking a date calls LoadRates, which fills pTaxRates and binds it to the grid.
 * The active checkbox, the delete link and the add button each write to the database; delete and
 * add then call LoadRates again. The second tab loads the components list once, and saving
 * rewrites the ProfTaxComponents table from that list, with each handler opening its own
 * short-lived AppDbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications.Messages;

namespace lorvonex
{
	public partial class winDeductionPTax : Window
	{
		public winDeductionPTax()
		{
			InitializeComponent();
		}

		/// <summary>
		/// One grid row per slab; delete only holds the text "Delete" shown in the hyperlink
		/// column.
		/// </summary>
		public class TaxRateDTO
		{
			public int id { get; set; }
			public bool isactive { get; set; }
			public short month { get; set; }
			public int amtfrom { get; set; }
			public int amtto { get; set; }
			public int taxamt { get; set; }
			public string delete { get; set; } // Column Hyperlink
		}

		/// <summary>
		/// One grid row per salary component; applicable is true when a ProfTaxComponents row
		/// exists for it.
		/// </summary>
		public class ComponentDTO
		{
			public int id { get; set; }
			public string name { get; set; }
			public string alias { get; set; }
			public string comptype { get; set; }
			public bool applicable { get; set; }
		}

		/// <summary>
		/// Replaced by LoadRates and cleared whenever the state or date selection changes;
		/// chkActive_Click updates every id it holds.
		/// </summary>
		List<TaxRateDTO> pTaxRates = [];
		/// <summary>
		/// An empty list means the components have not been loaded yet; tab2_GotFocus skips the
		/// query once it has items.
		/// </summary>
		List<ComponentDTO> components = [];

		private void lblTitle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
				this.DragMove();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				using var db = new Models.AppDbContext();
				foreach (var s in db.IndianStates.OrderBy(a => a.Name).Select(a => a.Name))
					cmbState.Items.Add(s);
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | Window_Loaded | {ex.Message}");
				MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void cmbState_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The reset runs before the early return, so clearing the state leaves no stale dates
			// or rates on screen.
			chkActive.IsChecked = false;
			chkActive.IsEnabled = false;
			pTaxRates.Clear();
			gridRates.ItemsSource = null;
			gridRates.IsEnabled = false;
			cmbDate.IsEnabled = false;
			cmbDate.Items.Clear();

			if (cmbState.SelectedIndex < 0) return;

			try
			{
				using var db = new Models.AppDbContext();
				// Dates are listed as invariant yyyy/MM/dd text, and LoadRates converts that text
				// back to a DateTime to match StartDate exactly.
				var effectiveDates = db.ProfTaxRates.Where(a => a.StateName == cmbState.SelectedValue.ToString()).Select(r => r.StartDate).Distinct().ToList();
				foreach (var effectiveDate in effectiveDates)
					cmbDate.Items.Add(effectiveDate.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));

				if (effectiveDates.Count > 0) cmbDate.IsEnabled = true;
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | cmbState_SelectionChanged | {ex.Message}");
			}
		}

		private void cmbDate_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			chkActive.IsChecked = false;
			chkActive.IsEnabled = false;
			pTaxRates.Clear();
			gridRates.ItemsSource = null;
			gridRates.IsEnabled = false;
			if (cmbState.SelectedIndex < 0) return;
			if (cmbDate.SelectedIndex < 0) return;

			LoadRates();
		}

		private void LoadRates()
		{
			try
			{
				using var db = new Models.AppDbContext();
				// The selected date string is turned back into a DateTime, and slabs are matched
				// on an equal StartDate.
				var date = Convert.ToDateTime(cmbDate.SelectedValue);
				pTaxRates = [.. db.ProfTaxRates.Where(a => a.StateName == cmbState.SelectedValue.ToString() && a.StartDate == date).OrderBy(a => a.DeductionMonth).Select(r => new TaxRateDTO
				{
					id = r.Id,
					month = r.DeductionMonth,
					isactive = r.IsActive,
					amtfrom = r.LimitFrom,
					amtto = r.LimitTo,
					taxamt = r.Amount,
					delete = "Delete"
				})];
				gridRates.ItemsSource = pTaxRates;

				if (pTaxRates.Count > 0)
				{
					chkActive.IsEnabled = true;
					// The checkbox stands for the whole set and takes the first slab's flag, since
					// chkActive_Click writes one value to all of them.
					chkActive.IsChecked = pTaxRates.First().isactive;
					gridRates.IsEnabled = true;
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | cmbDate_SelectionChanged | {ex.Message}");
				MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void chkActive_Click(object sender, RoutedEventArgs e)
		{
			if (pTaxRates == null || pTaxRates.Count == 0) return;

			try
			{
				using var db = new Models.AppDbContext();
				foreach (var taxRate in pTaxRates)
				{
					// Each slab is reloaded by id and marked Modified, and a single SaveChanges
					// then writes the whole set.
					var slab = db.ProfTaxRates.Find(taxRate.id);
					slab.IsActive = chkActive.IsChecked.Value;
					db.Entry(slab).State = System.Data.Entity.EntityState.Modified;
				}
				db.SaveChanges();
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | chkActive_Click | {ex.Message}");
				MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void DeleteRateColumn_Click(object sender, RoutedEventArgs e)
		{
			// The hyperlink's DataContext is the TaxRateDTO of the clicked row.
			var item = ((System.Windows.Documents.Hyperlink)e.OriginalSource).DataContext as TaxRateDTO;
			if (item == null)
				return;

			var result = MessageBox.Show("Are you sure you want to delete this item?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
			// Only an explicit No cancels the delete.
			if (result == MessageBoxResult.No)
				return;

			try
			{
				using (var db = new Models.AppDbContext())
				{
					var slab = db.ProfTaxRates.Find(item.id);
					if (slab == null)
					{
						Classes.EnVar.toastNotifier.ShowError("Item not found. Please try again.");
						return;
					}
					db.ProfTaxRates.Remove(slab);
					db.SaveChanges();
				}
				Classes.EnVar.toastNotifier.ShowInformation("Tax slab successfully deleted");
				// Reloading refreshes the grid and the active checkbox from the database.
				LoadRates();
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | DeleteColumn_Click | {ex.Message}");
				MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnAddRateSlab_Click(object sender, RoutedEventArgs e)
		{
			if (cmbState.SelectedIndex < 0) return;
			if (cmbDate.SelectedIndex < 0) return;

			var win = new winDeductionPTaxDialog() {
				Owner = this,
				StateName = cmbState.Text,
				EffectiveDate = cmbDate.Text
			};
			// ShowDialog returns a nullable bool, so only an explicit false cancels here.
			if (win.ShowDialog() == false) return;

			try
			{
				using var db = new Models.AppDbContext();
				var date = Convert.ToDateTime(cmbDate.Text);

				// Ranges are inclusive and checked only within the same month and date: an
				// existing slab overlaps when LimitFrom <= AmountTo and LimitTo >= AmountFrom. For
				// example, 10000–15000 against a new 15000–20000 gives 10000 <= 20000 and 15000 >=
				// 15000, so it is rejected, while 15001–20000 is accepted.
				if (db.ProfTaxRates.Where(a => a.StateName == cmbState.Text && a.StartDate == date && a.LimitFrom <= win.AmountTo && a.LimitTo >= win.AmountFrom && a.DeductionMonth == win.Month).Count() > 0)
				{
					System.Windows.MessageBox.Show("A tax slab including this range already exist. \nAll slabs must be exclusive.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// The new slab copies the current checkbox state, so it matches the active flag of
				// the rest of the set.
				db.ProfTaxRates.Add(new Models.ProfTaxRate() {
					StateName = cmbState.Text,
					StartDate = date,
					LimitFrom = win.AmountFrom,
					LimitTo = win.AmountTo,
					Amount = win.TaxAmount,
					DeductionMonth = win.Month,
					IsActive = chkActive.IsChecked.Value
				});
				db.SaveChanges();
				Classes.EnVar.toastNotifier.ShowInformation("Tax slab successfully added");
				LoadRates();
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | btnAddRateSlab_Click | {ex.Message}");
				System.Windows.MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void tab2_GotFocus(object sender, RoutedEventArgs e)
		{
			if (components != null && components.Count > 0) return;

			try
			{
				using var db = new Models.AppDbContext();
				// SelectMany with DefaultIfEmpty acts as a left join, and ec is null when a
				// component has no ProfTaxComponents row. CompType codes F, R, T, C and S are
				// mapped to labels, and any other code shows as "Manual".
				components = [.. db.Components
				.SelectMany(sc => db.ProfTaxComponents.Where(a => a.ComponentId == sc.Id).DefaultIfEmpty(),
				(sc, ec) => new ComponentDTO {
					id = sc.Id,
					name = sc.Name,
					alias = sc.Alias,
					comptype = sc.CompType == "F" ? "Fixed" : sc.CompType == "R" ? "Rate Based" : sc.CompType == "T" ? "Time Linked" : sc.CompType == "C" ? "Calculated Rate" : sc.CompType == "S" ? "System Defined" : "Manual",
					applicable = ec == null ? false : true
				})];
				ComponentGrid.ItemsSource = components;
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | tab2_GotFocus | {ex.Message}");
				MessageBox.Show($"A problem occurred.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void BtnSaveComponents_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				using var db = new Models.AppDbContext();
				// Every existing row is removed and the components marked applicable are added
				// back. The removals and additions go to the database in one SaveChanges.
				db.ProfTaxComponents.RemoveRange(db.ProfTaxComponents.ToList());
				foreach (var c in components)
				{
					if (c.applicable)
						db.ProfTaxComponents.Add(new Models.ProfTaxComponent() {
							ComponentId = c.id
						});
				}
				db.SaveChanges();
				Classes.EnVar.toastNotifier.ShowInformation("Professional Tax Salary Components successfully updated");
			}
			catch (Exception ex)
			{
				Classes.Logger.LogIt("error", $"winDeductionPTax | BtnSaveComponents_Click | {ex.Message}");
				MessageBox.Show($"A problem occurred saving.\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// The main window gets focus before this window closes.
			Application.Current.Windows.OfType<MainWindow>().FirstOrDefault().Focus();
			this.Close();
		}
	}
}
