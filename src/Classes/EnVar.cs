/*
 * Holds process-wide static state that the app reads and sets: the logged-in user and ticket,
 * paths and version, the trial flag and expiry, the active financial period, and one shared toast
 * notifier.
 */
using lorvonex.Models;
using System;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace lorvonex.Classes {
	public static class EnVar {
		public static User loginuser;
		public static string LoginTicket;

		public static string AppVersion = "-";
		public static string AppDataPath = "";
		public static string AppTempPath = "";
		public static string AppPath = "";
		public static string DbFilePath = "";
		public static string CompanyName = "";

		/// <summary>Trial License(IsTrial=true) or Activated Paid License(IsTrial=false)</summary>
		public static bool IsTrial = true;
		/// <summary>Fictitious License ValidTill</summary>
		public static DateTime ValidTill = new DateTime(2020, 04, 30);

		/// <summary>Fin. Year or Financial Period </summary>
		public static int ActivePeriodId = 0;
		public static string ActivePeriodName = "";

		/// <summary>
		/// One notifier is shared by all callers, and its configuration reads Application.Current,
		/// so it relies on a running WPF application.
		/// </summary>
		public static Notifier toastNotifier = new Notifier(cfg => {
			cfg.PositionProvider = new WindowPositionProvider(
				parentWindow: Application.Current.MainWindow,
				corner: Corner.BottomRight,
				offsetX: 10,
				offsetY: 35);

			// Each toast closes after three seconds, with at most five visible at once.
			cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
				notificationLifetime: TimeSpan.FromSeconds(3),
				maximumNotificationCount: MaximumNotificationCount.FromCount(5)
				);

			cfg.Dispatcher = Application.Current.Dispatcher;
		});

	}
}
