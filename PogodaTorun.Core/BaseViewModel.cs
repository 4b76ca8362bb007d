/*
 * Provides the shared base for the app's view models. The constructor pulls navigation,
 * notification and analytics services from the MvvmCross IoC container and sets up localized texts
 * named after the concrete type. Derived classes supply LoadData, and RepeatativeLoads hands it to
 * Task.Run in a loop until its token is cancelled. DataRefreshTime is the shared state behind
 * RefreshAvailable, RefreshInfo and LastUpdateInfo, so setting it or TextSource re-raises
 * notifications for those computed properties.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace PogodaTorun.Core
{
	public abstract class BaseViewModel : MvxViewModel
	{
		private IMvxNavigationService _navigationService;
		private string _title;
		private ProgressViewModel progressView;
		private IMvxLanguageBinder textSource;
		private DateTime? _dataRefreshDateTime;
		private string sourceInfo;
		
		public abstract Task LoadData();
		
		/// <summary>
		/// Minutes after which data counts as stale; RepeatativeLoads also derives its pause from
		/// this value.
		/// </summary>
		public virtual int MinutesForDataOutdate => 2;

		public IMvxNavigationService NavigationService
		{
			get => _navigationService;
			private set 
			{ 
				if(Equals(_navigationService, value))
					return;

				_navigationService = value;
				RaisePropertyChanged(() => NavigationService);
			}
		}

		public INotification Notification { get; }

		public IPogodaTorunAppCenterService AppCenterService { get; }

		public string Title 
		{ 
			get => _title; 
			set 
			{
				if (string.Equals(_title, value, StringComparison.Ordinal)) return;
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public ProgressViewModel ProgressView
		{
			get => progressView;
			set
			{
				// A null assignment is unequal to the current instance and is swapped for a fresh
				// ProgressViewModel, so ProgressView is never null after construction.
				if (Equals(progressView, value))
					return;

				progressView = value ?? new ProgressViewModel();

				RaisePropertyChanged(() => ProgressView);
			}
		}

		public IMvxLanguageBinder TextSource
		{
			get => textSource;
			set
			{
				if (Equals(textSource, value))
					return;

				// RefreshInfo and LastUpdateInfo are re-raised because their text comes from this
				// binder.
				textSource = value ?? new MvxLanguageBinder(Constants.GeneralNamespace, GetType().Name);

				RaisePropertyChanged(() => RefreshInfo);
				RaisePropertyChanged(() => LastUpdateInfo);
				RaisePropertyChanged(() => TextSource);
			}
		}

		public DateTime? DataRefreshTime
		{
			get => _dataRefreshDateTime;
			set
			{
				// When a time is stored, a null value passes this check but is not stored; the
				// notifications still fire against the existing time.
				if (DataRefreshTime == value)
					return;

				if(value.HasValue)
					_dataRefreshDateTime = value;

				RaisePropertyChanged(() => RefreshAvailable);
				RaisePropertyChanged(() => RefreshInfo);
				RaisePropertyChanged(() => LastUpdateInfo);
				RaisePropertyChanged(() => DataRefreshTime);
			}
		}

		public bool RefreshAvailable
		{
			get
			{
				// With the default 2, a refresh 3 minutes ago gives true and one 90 seconds ago
				// gives false.
				if (DataRefreshTime.HasValue)
					return (DateTime.Now - DataRefreshTime.Value).TotalMinutes > MinutesForDataOutdate;
				else
					return true;
			}
		}

		public string RefreshInfo
		{
			get
			{
				if (!DataRefreshTime.HasValue)
					return TextSource.GetText("NoDataToDisplay");

				var format = TextSource.GetText("DateFormat");
				
				return $"{DataRefreshTime.Value.ToString(format)}";
			}
		}

		public string LastUpdateInfo
		{
			get
			{
				if (!DataRefreshTime.HasValue)
					return string.Empty;

				var difference = DateTime.Now - DataRefreshTime.Value;

				// The coarsest unit over its threshold wins: 90 minutes is 1.5 hours, which
				// Math.Round turns into 2 (round half to even). Five minutes or less gives an
				// empty string.
				if (difference.TotalDays > 1)
					return $"({TextSource.GetText("About")} {Math.Round(difference.TotalDays)} {TextSource.GetText("DaysAgo")})";

				if (difference.TotalHours > 1)
					return $"({TextSource.GetText("About")} {Math.Round(difference.TotalHours)} {TextSource.GetText("HoursAgo")})";

				if (difference.TotalMinutes > 5)
					return $"({TextSource.GetText("About")} {Math.Round(difference.TotalMinutes)} {TextSource.GetText("MinutesAgo")})";

				return string.Empty;
			}
		}

		public string SourceInfo
		{
			get => sourceInfo;
			set
			{
				if (string.Equals(sourceInfo, value, StringComparison.Ordinal)) return;
				sourceInfo = value;
				RaisePropertyChanged(() => SourceInfo);
			}
		}

		public BaseViewModel()
		{
			// These services must be registered before any view model is constructed.
			NavigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
			Notification = Mvx.IoCProvider.Resolve<INotification>();
			AppCenterService = Mvx.IoCProvider.Resolve<IPogodaTorunAppCenterService>();
			TextSource = new MvxLanguageBinder(Constants.GeneralNamespace, GetType().Name);
			ProgressView = new ProgressViewModel();
		}

		public virtual async void RepeatativeLoads(CancellationToken token, string analyticsEventName = null)
		{
			while (!token.IsCancellationRequested)
			{
				try
				{
					if (string.IsNullOrEmpty(analyticsEventName))
					{
						await RunInAsync(LoadData);
					}
					else
					{
						await RunInAsync(() => { AppCenterService.TrackTimedEvent(analyticsEventName, LoadData); });
					}

					// MinutesForDataOutdate 2 gives 121200 ms; the extra 1% pushes the elapsed
					// time past the strict > test in RefreshAvailable on the next run.
					await Task.Delay((MinutesForDataOutdate * 60 * 1010), token);	//one minute a little bit more than minute :)
				}
				catch (Exception ex)
				{
					// Any exception, including the cancellation thrown by Task.Delay, hides the
					// indicator and loops; the while check then ends the loop once the token is
					// cancelled.
					ProgressView.Hide();
					continue;
				}
			}
		}

		public virtual void OnBack()
		{
			NavigationService.Close(this);
		}

		public virtual void OnCreate()
		{

		}

		public virtual void OnResume()
		{

		}

		public virtual void OnSuspend()
		{

		}

		protected Task<T> RunInAsync<T>(Func<T> action) {
			return Task.Run(action);
		}

		protected Task RunInAsync(Action action) {
			return Task.Run(action);
		}
	}
}
