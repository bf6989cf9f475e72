/*
 * Drives the installer's single window. A frame hosts one shared instance of each step page, and
 * the buttons under it move the user from sign-in through module selection, folder choice and
 * usage statistics to the install page. Button handlers check the license flag, the target drive
 * and free space before calling NavigateToPage. The frame's Navigated event then picks which
 * button set is visible for the new page. UI changes are queued through the Dispatcher, so these
 * public methods can be called from background tasks as well as the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace EvreRix
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set true by the quick-install button and false by GoToSettings before the license check,
		/// so it holds the last button pressed even when that press was rejected.
		/// </summary>
		public static bool QuickInstall { get; set; } = false;

		/// <summary>
		/// The pages are static and created once, so every navigation to a step shows the same
		/// object with whatever state it kept from earlier visits.
		/// </summary>
		public static Pages.SignIn SignInPage { get; set; } = new Pages.SignIn();

		public static Pages.UsageStatistics UsageStatisticsPage { get; set; } = new Pages.UsageStatistics();

		public static Pages.Preparing PreparingPage { get; set; } = new Pages.Preparing();

		public static Pages.InstallFolderSelector InstallFolderSelectorPage { get; set; } = new Pages.InstallFolderSelector();

		public static Pages.Install InstallPage { get; set; } = new Pages.Install();

		public static Pages.SelectModules SelectModulesPage { get; set; } = new Pages.SelectModules();

		public MainWindow()
		{
			InitializeComponent();

			// In creation mode or offline install, the button that restarts the process in dist
			// mode is hidden.
			if (App.CreationModeEnabled || App.OfflineInstall)
			{
				// Скрываем кнопку приведения файлов в одну папку
				btnDist.Visibility = Visibility.Collapsed;
			}

			ResizeLocalizedElements();
			// The navigation is queued on the Dispatcher, so it happens after the constructor has
			// finished.
			NavigateToPage(SignInPage);

			Title = SharedSources.DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.LabelCAMInstaller);
			versionLabel.Text = SharedSources.PublicConstants.VersionTimeStamp;
		}

		public void StartSilentInstall()
		{
		// Any exception, including one wrapped by Wait below, is logged and not rethrown to the
		// caller.
		try {
			SharedSources.Logger.Log("StartSilentInstall", SharedSources.Logger.LogMessageLevel.Info);
			bool flagOfCanInstall = false;
			bool flagOfCanInstallCandidat = false;
			bool flagOfCanInstallNight = false;

			// Проверяем что сборка разрешена для установки
			// Основная Release
			if (SharedSources.PublicConstants.Build == SharedSources.Builds.Types.Release)
			{
				flagOfCanInstall = true;
			}
			// Кандидат
			else if (SharedSources.PublicConstants.Build == SharedSources.Builds.Types.Release_Cadidat)
			{
				// A candidate build is allowed only when App reports the office check as true;
				// otherwise no flag is set and the else branch below shuts down.
				flagOfCanInstallCandidat = App.InsideDornezoTechOffice;
			}
			// Ночная сборка
			else if (SharedSources.PublicConstants.Build == SharedSources.Builds.Types.Night)
			{
				flagOfCanInstallNight = true;
				// The flag was set on the previous line, so this entry is logged every time a
				// night build is installed silently.
				if (flagOfCanInstallNight) SharedSources.Logger.Log("Authorization disabled", SharedSources.Logger.LogMessageLevel.Info);
			}

			// Сборка разрешена - приступаем в установке
			if (flagOfCanInstall || flagOfCanInstallCandidat || flagOfCanInstallNight)
			{
				SharedSources.Logger.Log("Check modules for install", SharedSources.Logger.LogMessageLevel.Info);
				// Загружаем возможные модули для установки
				PreparingPage.LoadRemoteModules().Wait();

				// When neither remote nor offline modules are found, or the folder check fails,
				// the method returns without queuing a shutdown.
				if (App.RemoteModules.Count > 0 || App.OfflineModules.Count > 0)
				{
					if (InstallFolderSelectorPage.CheckInstallFolder())
					{
						if (!InstallFolderSelectorPage.CheckFreeSpace())
						{
							SharedSources.Logger.Log("You not have enough free disk space", SharedSources.Logger.LogMessageLevel.Info);
							// Exit code 0 is reported for this stop as well.
							AppShutdown(0);
							return;
						}
						InstallPage.StartInstallTask();
					}
				}
			}
			else
			{
				AppShutdown(0);
			}
		}
		catch(Exception error)
			{
				// Errors here go to Logger.Error rather than App.ExceptErrorDebug, which the
				// button handlers use.
				SharedSources.Logger.Error(error);
			}
		}
		// Завершение работы приложения
		public void AppShutdown(int code = 0)
		{
			// Shutdown is queued rather than called, so this works from background threads and
			// returns before the application actually exits.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				App.Current.Shutdown(code);
			}));
		}

		//Исправление размера и разметки при локализации
		private void ResizeLocalizedElements()
		{
			// Silent mode never shows the window, so measuring the button is skipped.
			if (App.SilentMode) { return; }
			try
			{
				// The width is the measured content width plus both paddings. For example, 120
				// measured with 10 left and 10 right gives 140, and the border on the next line
				// becomes 142.
				btnQuickInstall.Width = Helpers.View.ElementSize.GetButtonRealWidth(btnQuickInstall) + btnQuickInstall.Padding.Left + btnQuickInstall.Padding.Right;
				quickBorder.Width = btnQuickInstall.Width + 2;
			}
			catch (Exception e)
			{
				App.ExceptErrorDebug(e);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (App.CreationModeEnabled)
			{
				// Both buttons get the start label in creation mode. The quick button is resized
				// again because its text changed after the constructor measured it.
				btnQuickInstall.Content = Localizer.Properties.Strings.BtnStart;
				btnInstall.Content = Localizer.Properties.Strings.BtnStart;
				ResizeLocalizedElements();
			}
			else
			{
				if (SharedSources.PublicConstants.Build == SharedSources.Builds.Types.Release_Cadidat && App.InsideDornezoTechOffice == false)
				{
					// The window is hidden before the modal message so only the error is seen,
					// then a shutdown with code -1 is queued.
					Hide();
					MessageBox.Show(
									// Вы не имеете разрешения на установку данной версии:
									Localizer.Properties.Strings.MsgYouNotHavePermissionToInstallThisVersion + ": " + SharedSources.Builds.GetStringValueByBuild(SharedSources.PublicConstants.Build),
									Localizer.Properties.Strings.LabelWarning,
									MessageBoxButton.OK,
									MessageBoxImage.Error);
					AppShutdown(-1);
				}
			}
		}
		private void MainFrame_Navigated(object sender, NavigationEventArgs e)
		{
			try
			{
				if (e.Content is Page page)
				{
					if (page == null)
					{
						return;
					}
					// Pages not matched here leave the button set unchanged.
					if (page.GetType() == typeof(Pages.InstallFolderSelector))
					{
						SetButtonInstallVisible();
					}
					else if (page.GetType() == typeof(Pages.SelectModules))
					{
						SetButtonNextVisible();
					}
					else if (page.GetType() == typeof(Pages.Install))
					{
						SetButtonCancelVisible();
					}
				}
			}
			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}

		// BUTTON ACTION
		private void BtnQuickInstall_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HideErrorInForm();
				SignInPage.acceptErrorMessage.Visibility = Visibility.Hidden;
				QuickInstall = true;
				// Принятие соглашения
				if (SignInPage.LicenseAgreementAccepted == false)
				{
					SignInPage.acceptErrorMessage.Text = Localizer.Properties.Strings.MsgNeedAcceptLicenseAgreement;
					SignInPage.acceptErrorMessage.Visibility = Visibility.Visible;
					SignInPage.acceptAgreement.Focus();
					return;
				}

				// Sign-in or the authorization check runs on a thread-pool task so the UI thread
				// stays free. HideAllButtons and NavigateToPage can be called from that task
				// because both go through the Dispatcher.
				Task.Factory.StartNew(new Action(() =>
				{
					if (App.CheckIfNeedHideAuthorizeBox())
					{
						App.MainAppWindow.HideAllButtons();
						if (App.CreationModeEnabled)
						{
							App.MainAppWindow.NavigateToPage(PreparingPage);
						}
						else
						{
							// Outside creation mode a quick install passes through the usage
							// statistics page, while GoToSettings goes to the preparing page in
							// both modes.
							App.MainAppWindow.NavigateToPage(UsageStatisticsPage);
						}
					}
					else
					{
						SignInPage.StartSignIn();
					}
				}));
			}

			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}

		/// <summary>
		/// Same flow as the quick-install handler but with QuickInstall false, and a skipped
		/// sign-in leads to the preparing page whichever mode is on.
		/// </summary>
		public void GoToSettings()
		{
			try
			{
				HideErrorInForm();
				SignInPage.acceptErrorMessage.Visibility = Visibility.Hidden;
				QuickInstall = false;
				// Принятие соглашения
				if (SignInPage.LicenseAgreementAccepted == false)
				{
					SignInPage.acceptErrorMessage.Text = Localizer.Properties.Strings.MsgNeedAcceptLicenseAgreement;
					SignInPage.acceptErrorMessage.Visibility = Visibility.Visible;
					SignInPage.acceptAgreement.Focus();
					return;
				}

				Task.Factory.StartNew(new Action(() =>
				{
					if (App.CheckIfNeedHideAuthorizeBox())
					{
						App.MainAppWindow.HideAllButtons();
						if (App.CreationModeEnabled)
						{
							App.MainAppWindow.NavigateToPage(PreparingPage);
						}
						else
						{
							App.MainAppWindow.NavigateToPage(PreparingPage);
						}
					}
					else
					{
						SignInPage.StartSignIn();
					}
				}));

			}

			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}

		private void BtnChangeSettings_Click(object sender, RoutedEventArgs e)
		{
			GoToSettings();
		}

		private void BtnNext_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HideErrorInForm();
				NavigateToPage(InstallFolderSelectorPage);
			}

			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}

		private void BtnInstall_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The form error and the required-space warning are cleared before the checks, so
				// nothing from an earlier attempt stays visible. The space check runs only after
				// the drive is found to exist.
				HideErrorInForm();
				// Убираем подсказку "Необходимо места"
				InstallFolderSelectorPage.SetWarningRequireSizeVisibiliy(false);
				// Проверка существования выбранного диска
				if (InstallFolderSelectorPage.CheckDriveExists() == false)
				{
					// ПОКАЗЫВАЕМ ОШИБКУ И ПРЕРЫВАЕМ УСТАНОВКУ
					App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgIncorrectPath);
					return;
				}
				// Проверка свободного места в выбранном диске
				if (InstallFolderSelectorPage.CheckFreeSpace() == false)
				{
					// ПОКАЗЫВАЕМ ОШИБКУ И ПРЕРЫВАЕМ УСТАНОВКУ
					InstallFolderSelectorPage.SetWarningRequireSizeVisibiliy(true);
					App.MainAppWindow.ShowErrorInForm(Localizer.Properties.Strings.MsgNotHaveEnoughDiskSpace);
					return;
				}
				// ИНИЦИАЛИЗАЦИЯ ПРОЦЕССА РАСПАКОВКИ УСТАНОВКИ
				if (App.CreationModeEnabled)
				{
					// In creation mode the usage statistics step is skipped and the install page
					// opens at once.
					NavigateToPage(InstallPage);
				}
				else
				{
					NavigateToPage(UsageStatisticsPage);
				}
			}
			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			// ПОКАЗЫВАЕМ МОДАЛЬНОЕ ОКНО - ВЫ УВЕРЕНЫ ЧТО ХОТИТЕ ПРЕРВАТЬ ДЕЙСТВИЕ?
			if (CustomMessageBox.ShowModal(Localizer.Properties.Strings.TbCancelInstall) == true)
			{
				try
				{
					SharedSources.Logger.Log("Installing canceled", SharedSources.Logger.LogMessageLevel.Info);
					HideErrorInForm();
					// The cancel button is disabled before the discard process starts so it can't
					// be pressed again meanwhile. If starting the discard throws, the catch
					// enables it again.
					SetEnabledCancelButton(false);
					InstallPage.StartDiscardChangesProcess();
				}
				catch (Exception error)
				{
					SetEnabledCancelButton(true);
					App.ExceptErrorDebug(error);
				}
			}
		}

		private void BtnExit_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				HideErrorInForm();

				if (InstallPage.CreatingOfflineInstallerCanceled && InstallPage.CancelPressed) return;

				// Once cancel has been pressed, exit does nothing, so a discard already in
				// progress is left to run.
				if (InstallPage.CancelPressed) return;

				// While installing, or in creation mode before the offline installer has been
				// either canceled or completed, exit goes through the cancel confirmation instead
				// of closing.
				if (InstallPage.InstallProcessWorking || ((App.CreationModeEnabled) && (!InstallPage.CreatingOfflineInstallerCanceled) && (!InstallPage.CreatingOfflineInstallerCompleted)))
				{
					BtnCancel_Click(sender, e);
					return;
				}
				// In every other case the application shuts down at once on the UI thread with
				// exit code 0.
				Application.Current.Shutdown();
			}
			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}
		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// DragMove throws when the left button is not pressed, so it is called only for
				// left-button presses, and any exception goes to the debug handler.
				if (e.ChangedButton == MouseButton.Left)
					this.DragMove();
			}
			catch (Exception error)
			{
				App.ExceptErrorDebug(error);
			}
		}
		public void NavigateToPage(Page page)
		{
			// Navigation runs on the UI thread through the Dispatcher, and this method returns to
			// the caller before it has happened.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				mainFrame.NavigationService.Navigate(page);
				// Each navigation to the install page hides the dist button and calls
				// PrepareInstall, so navigating there twice prepares twice.
				if (page is Pages.Install)
				{
					btnDist.Visibility = Visibility.Hidden;
					InstallPage.PrepareInstall();
				}
			}));
		}

		/// <summary>
		/// Enables or disables the quick-install and change-settings buttons together; btnNext is
		/// left as it is.
		/// </summary>
		public void SetEnabledNextButton(bool flag)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				btnQuickInstall.IsEnabled = flag;
				btnChangeSettings.IsEnabled = flag;
			}));
		}

		public void SetEnabledCancelButton(bool flag)
		{
			try
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					btnCancel.IsEnabled = flag;
				}));
			}
			catch (Exception e)
			{
				SharedSources.Logger.Error(e);
			}
		}

		/// <summary>
		/// Hidden keeps each button's layout space, unlike Collapsed, so the bottom bar keeps its
		/// size when all buttons vanish.
		/// </summary>
		public void HideAllButtons()
		{
			try
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					quickBorder.Visibility = Visibility.Hidden;
					quickBorderSettings.Visibility = Visibility.Hidden;
					btnQuickInstall.Visibility = Visibility.Hidden;
					btnChangeSettings.Visibility = Visibility.Hidden;
					btnInstall.Visibility = Visibility.Hidden;
					btnCancel.Visibility = Visibility.Hidden;
					btnNext.Visibility = Visibility.Hidden;
				}));
			}
			catch (Exception error)
			{
				SharedSources.Logger.Error(error);
			}
		}

		/// <summary>
		/// Each Set method assigns all seven elements, so whatever set was shown before, exactly
		/// one mode is visible afterwards. Here that mode is the two start buttons with their
		/// borders.
		/// </summary>
		public void SetButtonQuickVisible()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				quickBorder.Visibility = Visibility.Visible;
				quickBorderSettings.Visibility = Visibility.Visible;
				btnQuickInstall.Visibility = Visibility.Visible;
				btnChangeSettings.Visibility = Visibility.Visible;
				btnInstall.Visibility = Visibility.Hidden;
				btnCancel.Visibility = Visibility.Hidden;
				btnNext.Visibility = Visibility.Hidden;
			}));
		}

		public void SetButtonNextVisible()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				quickBorder.Visibility = Visibility.Hidden;
				quickBorderSettings.Visibility = Visibility.Hidden;
				btnQuickInstall.Visibility = Visibility.Hidden;
				btnChangeSettings.Visibility = Visibility.Hidden;
				btnInstall.Visibility = Visibility.Hidden;
				btnCancel.Visibility = Visibility.Hidden;
				btnNext.Visibility = Visibility.Visible;
			}));
		}

		public void SetButtonInstallVisible()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				quickBorder.Visibility = Visibility.Hidden;
				quickBorderSettings.Visibility = Visibility.Hidden;
				btnQuickInstall.Visibility = Visibility.Hidden;
				btnChangeSettings.Visibility = Visibility.Hidden;
				btnInstall.Visibility = Visibility.Visible;
				btnCancel.Visibility = Visibility.Hidden;
				btnNext.Visibility = Visibility.Hidden;
			}));
		}

		public void SetButtonCancelVisible()
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				quickBorder.Visibility = Visibility.Hidden;
				quickBorderSettings.Visibility = Visibility.Hidden;
				btnQuickInstall.Visibility = Visibility.Hidden;
				btnChangeSettings.Visibility = Visibility.Hidden;
				btnInstall.Visibility = Visibility.Hidden;
				btnCancel.Visibility = Visibility.Visible;
				btnNext.Visibility = Visibility.Hidden;
			}));
		}

		public void HideErrorInForm()
		{
			try
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					errorMessage.Visibility = Visibility.Hidden;
					feedbackLink.Visibility = Visibility.Visible;
				}));
			}
			catch (Exception e)
			{
				SharedSources.Logger.Error(e);
			}
		}

		public void ShowErrorInForm(string message)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// The error text and the feedback link share the bottom-left row. Showing an error
				// hides the link, and HideErrorInForm shows it again.
				feedbackLink.Visibility = Visibility.Hidden;
				errorMessage.Visibility = Visibility.Visible;
				// The message passed in is looked up again through the Localizer before it is
				// shown.
				errorMessage.Text = Localizer.Localizer.GetLocalizedString(message);
			}));
		}

		private void Feedback_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The shared feedback window is shown, and Activate brings it to the front if it is
			// already open.
			App.FeedbackWindow.Show();
			App.FeedbackWindow.Activate();
		}
		private void btnDist_Click(object sender, RoutedEventArgs e)
		{
			if (CustomMessageBox.ShowModal(Localizer.Properties.Strings.DistModeConfirm) == true)
			{
				// Starts a new copy of the same executable with the dist argument, then queues
				// shutdown of this process with exit code 0.
				System.Diagnostics.Process.Start(System.Reflection.Assembly.GetEntryAssembly().Location, "dist");
				AppShutdown();
			}
		}
    }
}
