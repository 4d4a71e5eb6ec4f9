/*
 * Sets up the application's shared services, tracks which top-level window is active, and offers
 * modal dialog helpers for the rest of the program to call. The constructor sets the static
 * instance, starts logging, loads configuration and creates the services. It then applies the
 * configured UI language. On startup the permission flag is read and the login window is shown.
 * GoAuth and GoMain swap between the login and main windows through the single ActiveView field.
 * Each dialog helper follows the same pattern: it takes the active window as owner, dims it while
 * the modal dialog runs, and then restores it.
 */
using CalriTia.Data;
using CalriTia.Data.Net;
using CalriTia.Data.Sms;
using CalriTia.Domain;
using CalriTia.Presentation.Dialogs;
using CalriTia.Presentation.Ui;
using static CalriTia.Presentation.Views.ViewPersonTemplates;
using CalriTia.Presentation.Windows;
using CalriTia.Properties;
using CalriTia.Services;
using NLog;
using NLog.Config;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace CalriTia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
		/// <summary>
		/// Assigned first in the constructor, so code running during construction can already reach
		/// the app through this property.
		/// </summary>
		public static App Instance { get; private set; }
		public bool Running { get; private set; }
		public PermissionType UserPermission { get; private set; }
		/// <summary>
		/// Derived from UserPermission on every read, so it follows any later call to
		/// CheckPermission.
		/// </summary>
		public bool ReadOnly { get { return UserPermission == PermissionType.ReadOnly; } }
		public Logger Logger { get; private set; }
		public MsalClient Msal { get; }
		public Network Net { get; }
		public Config Conf { get; }
		public ImageScanner Scanner { get; }
		public SmsService Vodafone { get; }
		internal UpdaterService UpdaterService { get; }
		public Window ActiveView { get; private set; }
		/// <summary>
		/// Both casts read the one ActiveView field, so at most one of MainView and AuthView is
		/// non-null at any time.
		/// </summary>
		public WindowMain MainView { get { return ActiveView as WindowMain; } }
		public WindowAuth AuthView { get { return ActiveView as WindowAuth; } }
		public enum PermissionType { Full, ReadOnly }

		public string Version
		{
			get
            {
				try
				{
					// Reads the file version of the executable named after the current AppDomain.
					// This relies on the logger already existing, because the failure branch logs.
					return FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.FriendlyName + ".exe").FileVersion;
				}
				catch (Exception e)
				{
					Error(e.ToString());
					// Returns "-" instead of throwing, so callers such as the build-number log
					// line always get a string.
					return "-";
				}
			}
		}
		public string DataPath { get => AppDomain.CurrentDomain.BaseDirectory; }
		private const string BuildDateFormat = "yyyyMMdd";
		private const string UrlStorage = "https://updates.example/app/calritia";
		private const string UrlVersion = UrlStorage + "/version.txt";

		private readonly List<string> _settlements = new List<string>();
		/// <summary>
		/// AsReadOnly wraps the list without copying it, so callers holding this collection see
		/// later refills by GetSettlements.
		/// </summary>
		public ReadOnlyCollection<string> Settlements => _settlements.AsReadOnly();


		public App()
		{
			Instance = this;
			Running = true;

			// Must run before any Warn or Error call, including the Version read on the next
			// lines, because those calls dereference Logger.
			InitLogger();

			Warn("App()");
			Warn($"BuildNumber: {Version}");

			Conf = new Config();
			// Configuration is started before the services are built, because UpdaterService takes
			// Conf.UpdateUrl and the language check below reads Conf.UiLanguage.
			Conf.Start();

			Msal = new MsalClient();
			Net = new Network();
			Scanner = new ImageScanner();
			Vodafone = new SmsService();
			UpdaterService = new UpdaterService(Conf.UpdateUrl);

            // The value "system" leaves the current UI culture unchanged. An unknown culture name
            // makes CultureInfo throw, and the empty catch then keeps the current culture.
            if (Conf.UiLanguage != "system")
            {
				try
				{
					Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Conf.UiLanguage);
				}
				catch { }
			}
		}

		public void Dispose()
        {
			// Running is cleared before the windows close and the services are disposed. Only the
			// window held in ActiveView is closed.
			Running = false;
			MainView?.Close();
			AuthView?.Close();

			Vodafone.Dispose();
            Scanner.Dispose();
            Net.Dispose();
            Warn("~App()");
		}

		private void InitLogger()
        {
			try
			{
				// Loads the NLog configuration from XML kept in the resources. If it cannot be
				// parsed, the error is swallowed and the logger below is still created.
				LogManager.Configuration = new XmlLoggingConfiguration(XmlReader.Create(new StringReader(CalriTia.Properties.Resources.NLog)), null);
			}
			catch { }
			Logger = LogManager.GetLogger("APP");
        }

		protected override void OnStartup(StartupEventArgs e)
        {
			base.OnStartup(e);
			// Permission is set before the login window exists, so that window can already read
			// ReadOnly.
			CheckPermission();
			GoAuth();
		}

		public void GoAuth()
        {
			// Clears the SMS service's token each time the app returns to the login screen,
			// including the first call at startup.
			Vodafone?.DropToken();

			// The old window is captured before ActiveView is reassigned. Afterwards AuthView and
			// MainView would point at the new window.
			var oldAuthView = AuthView;

			var authView = new WindowAuth(UpdaterService);
			var mainView = MainView;

			// The new window becomes ActiveView and is shown before the old windows close, so a
			// window stays open for the whole switch.
			ActiveView = authView;
			authView.Show();

			// Closing happens last. Under WPF's default OnLastWindowClose shutdown mode, closing
			// the only window first could end the application.
			mainView?.Close();
			oldAuthView?.Close();
		}

		public void GoMain(Domain.Company company)
        {
			// The chosen company is stored on Net before WindowMain is constructed, so it is in
			// place when the main window is built.
			Net.CurrentCompany = company;

			var oldMainView = MainView;

			// Follows the same show-then-close order as GoAuth, for the same reason.
			var mainView = new WindowMain();
			var authView = AuthView;

			ActiveView = mainView;
			mainView.Show();

			authView?.Close();
			oldMainView?.Close();
		}

		public void Info(string message, params object[] args)
		{
			Logger.Info(message, args);
		}

		public void Debug(string message, params object[] args)
		{
			Logger.Debug(message, args);
		}

		public void Warn(string message, params object[] args)
		{
			Logger.Warn(message, args);
		}

		public void Error(string message, params object[] args)
		{
			Logger.Error(message, args);
		}

		public Template2Row ShowDialogTemplateRow(Template2Row row = null)
		{
			var view = new DialogTemplateRow(row)
			{
				Owner = ActiveView,
			};
			// Centers on the active window, or on the screen when no window is active yet.
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			// The owner is dimmed only while the modal ShowDialog blocks, and is restored right
			// after it returns.
			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return view.Result;
		}

		public DialogPreview.ResultValue ShowDialogPreview(string filePath, bool isLocal)
		{
			var dialog = new DialogPreview(filePath, isLocal)
			{
				Owner = ActiveView,
			};
			dialog.WindowStartupLocation = (dialog.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			dialog.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return dialog.Result;
		}

		public string ShowDialogPrinterSelect()
		{
			var view = new DialogPrinterSelect()
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var result = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			// ShowDialog returns a nullable bool. Any result other than true, such as a cancel or
			// a closed window, yields null.
			return (result == true) ? view.Result : null;
		}

		public DialogTemplateSelect.ResultValue ShowDialogTemplateSelect(List<string> templateList)
        {
			var dialog = new DialogTemplateSelect(templateList)
			{
				Owner = ActiveView,
			};
			dialog.WindowStartupLocation = (dialog.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			dialog.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return dialog.Result;
		}

		public string ShowDialogInput(string message, string value = "", int maxLength = 0)
		{
			var view = new DialogInput(message, value, maxLength)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var result = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return (result == true) ? view.Result : null;
		}

		public bool ShowDialogAlert(string message)
		{
			var view = new DialogAlert(message)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var result = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			// Maps a false or null dialog result to false.
			return result == true;
		}

		public bool ShowDialogContent(string message)
		{
			var view = new DialogContent(message)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var result = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return result == true;
		}

		public bool ShowDialogGrid(string[] columns, string[][] cells)
        {
			
			var view = new DialogGrid(columns, cells)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var result = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return result == true;
		}

		public bool ShowDialogConfirm(string message)
		{
			var view = new DialogConfirm(message)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var result = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return result == true;
		}

		private string GetApiErrorDescription(ApiError apiError)
        {
            // Status code 100 is replaced by a localized message; any other code shows the
            // server's own message.
            switch (apiError.StatusCode)
            {
				case 100: return CalriTia.Properties.Resources.api_status_100;
				default: return apiError.Message;
			}
        }

		private string GetApiErrorDescription(string apiError)
        {
            // Handles the text-only error form: the duplicate-entry code maps to the same
            // localized message as status 100, and other text passes through unchanged.
            switch (apiError)
            {
				case "APEX_DUPLICATE_ENTRY": return CalriTia.Properties.Resources.api_status_100;
				default: return apiError;
			}
        }

		public bool ShowDialogNetworkError<T>(Data.Net.ResponseData<T> result, bool withRetry = true)
		{
			var sb = new StringBuilder();

			sb.AppendLine(CalriTia.Properties.Resources.network_error_head);
			// A parse exception takes priority. Otherwise the numeric HTTP status and its
			// description are shown, for example "HTTP 500: Internal Server Error".
			sb.AppendLine(result.ParseException != null ? result.ParseException.Message : $"HTTP {(int)result.NetworkResponse.StatusCode}: {result.NetworkResponse.StatusDescription}");
			// A structured error is preferred over plain error text. If neither is present, only
			// the header and status line are shown.
			if (result.Error != null)
            {
				sb.AppendLine($"{CalriTia.Properties.Resources.network_error_status_code}: {result.Error.StatusCode}");
				sb.AppendLine($"{CalriTia.Properties.Resources.network_error_message}: {GetApiErrorDescription(result.Error)}");
			}
			else if (result.ErrorText != null)
            {
				sb.AppendLine($"{CalriTia.Properties.Resources.network_error_message}: {GetApiErrorDescription(result.ErrorText)}");
			}

			var errorText = sb.ToString();

			// With retry, the method returns true only when the user confirms the retry dialog.
			// Without retry, it shows an alert and always returns false.
			if (withRetry)
			{
				var view = new DialogRetry(errorText)
				{
					Owner = ActiveView,
				};
				view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

				if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
				var dialogResult = view.ShowDialog();
				if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

				return dialogResult == true;
			}
			else
            {
				ShowDialogAlert(errorText);
				return false;
			}
		}

		public bool ShowDialogNetworkError(NetworkResult result)
		{
			var message = CalriTia.Properties.Resources.network_error_title;
			// A null result shows just the title, with no status line.
			if (result != null)
			{
				message += $"\r\n{CalriTia.Properties.Resources.network_error_status_title} {result.Status}";
			}

			var view = new DialogRetry(message)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var dialogResult = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return dialogResult == true;
		}

		public bool ShowDialogNetworkError(Result result)
		{
			var message = CalriTia.Properties.Resources.network_error_title;
			// Same as the NetworkResult overload, but it shows the status description instead of a
			// status value.
			if (result != null)
			{
				message += "\r\n" + CalriTia.Properties.Resources.network_error_status_code_title + " " + result.StatusDescription;
			}

			var view = new DialogRetry(message)
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			var dialogResult = view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return dialogResult == true;
		}

		public DialogSettings.RESULT ShowDialogSettings()
        {
			var view = new DialogSettings()
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return view.Result;
		}

		public DialogImage.ResultType ShowDialogImage()
        {
			var view = new DialogImage()
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return view.Result;
		}

		public DialogTemplateNew.ResultValue ShowDialogTemplateNew()
        {
			var view = new DialogTemplateNew()
			{
				Owner = ActiveView,
			};
			view.WindowStartupLocation = (view.Owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

			if (ActiveView is IWaitableWindow v) v.SetShadowed(true);
			view.ShowDialog();
			if (ActiveView is IWaitableWindow v2) v2.SetShadowed(false);

			return view.Result;
		}

		private void Application_Exit(object sender, ExitEventArgs e)
        {
			Dispose();
        }

		public async Task GetSettlements()
		{
			var req = NetworkRequest.BuildGet($"{Conf.NetworkUrl}/hr/getsettlements", -1);
			var res = await Net.Request(req);
			// On failure the method returns early, and the previously loaded list is kept
			// unchanged.
			if (!res.Success) return;

			// The list is cleared only after a successful response. A response with a missing or
			// empty "data" array leaves it empty.
			_settlements.Clear();
			await Task.Factory.StartNew(() =>
			{
				var infolist = Utils.GetArray(res.Json, "data");
				if (infolist == null || infolist.Count == 0) return true;

				foreach (var info in infolist)
				{
					// One entry is added per array item, read from its "addr_settlement" field, in
					// the order the server returned them.
					var value = Utils.GetString(info, "addr_settlement");
					_settlements.Add(value);
				}

				return true;
			});

		}

		public void CheckPermission()
        {
			// Presence of a ".readonly" file selects read-only mode; without it the user gets full
			// permission.
			if (Utils.FileExist(".readonly"))
				UserPermission = PermissionType.ReadOnly;
			else
				UserPermission = PermissionType.Full;
		}
	}
}
