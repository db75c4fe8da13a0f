/*
 * Loads an evaluation from the web service and shows it as HTML in the page's web view. The header
 * is built from the reply's surname, name and _oSaldo fields. GetAnalyses wraps the call in
 * WcfCallHelper and passes the reply to Client_getEvaluationCompleted on the main thread. If that
 * handler fails with an ActionNotSupportedException as the inner exception, it runs a version
 * check, and a ReNeeded result leads to ReConfirm. Fault and communication errors from the
 * evaluation call also lead to ReConfirm, which prompts the user and sends the answer to the
 * server.
 */
using Acr.UserDialogs;

using BraleTec;
using BraleTec.Helpers;
using BraleTec.Resources;
using System.Reflection;

using System.ServiceModel;

namespace BraleTec
{
	internal class AnalysesController : ConnectionController
	{
		AnalysesPage Page;
		Parameters Params;
		SessionObject Session;

		/// <summary>
		/// Holds the last HTML shown, after the image name rewrite.
		/// </summary>
		public string htmlContent;

		/// <summary>
		/// Starts true and is set to false once the first evaluation has been shown.
		/// </summary>
		public bool FirstEvaluationLoad = true;

		public AnalysesController(AnalysesPage _Page) : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
		{
			Page = _Page;
			Params = Parameters.Instance;
			Session = SessionObject.Instance;
		}

		void Client_CheckVersionCompleted(ServiceReference1.CheckVersionResponse e)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				try
				{
					App.UserSettings.WriteProtocol("CheckVersion Attempt executed");

					if (!Params.IsSendingOffline)
					{
						Params.IsLoading = string.Empty;
					}

					if (e.CheckVersionResult == ActionControllerResult.Success)
					{
						EventHandledController.ErrorHandler.SendError(new Exception(AppResource.Error_Internal));
					}
					else if (e.CheckVersionResult != ActionControllerResult.Success)
					{
						App.UserSettings.WriteProtocol("CheckVersion failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.CheckVersionResult);

						// A ReNeeded result prompts through ReConfirm with the server's message
						// and caption; any other non-success code goes to ErrorCodeError.
						if (e.CheckVersionResult == ActionControllerResult.ReNeeded)
						{
							ReConfirm(e._oMessage, e._oMessageCaption);
						}
						else
						{
							ErrorCodeError(e.CheckVersionResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
						}

					}
				}
				catch (Exception ex)
				{
					App.UserSettings.WriteProtocol("CheckVersion failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
					EventHandledController.ErrorHandler.SendError(ex);
				}
			});
		}

		void Client_getEvaluationCompleted(ServiceReference1.getEvaluationResponse e)
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					App.UserSettings.WriteProtocol("getEvaluation Attempt executed");

					Page.Header.Text = e._oSurName + " " + e._oName + " " + e._oSaldo;
					// The Warning.png reference is rewritten to lowercase warning.png, so the HTML
					// names the file in that casing.
					string content = e._oVisitsSource.Replace("<img src='Warning.png'/>", "<img src='warning.png'/>");
					HtmlWebViewSource htmlSource = new HtmlWebViewSource();
					htmlSource.Html = content;
					Page.WebView.Source = htmlSource;
					htmlContent = content;

					if (FirstEvaluationLoad)
					{
						FirstEvaluationLoad = false;
					}

					if (!Params.IsSendingOffline)
					{
						Params.IsLoading = string.Empty;
					}
				}
				catch (Exception ex)
				{
					App.UserSettings.WriteProtocol("getEvaluation failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);

					// The type of the inner exception picks the path: ActionNotSupportedException
					// triggers a version check, WebException shows the internet error, and
					// anything else is reported.
					if (ex.InnerException is ActionNotSupportedException)
					{
						// The connecting text is set before the version check; if the check
						// throws, it is cleared again in the catch below.
						Params.IsLoading = AppResource.Text_ConnectingToServer;
						try
						{
							Client_CheckVersionCompleted(await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).CheckVersionAsync(new ServiceReference1.CheckVersionRequest(Session.WSLogin, App.UserSettings.GetVersion())));
						}
						catch (Exception checkEx)
						{
							Params.IsLoading = string.Empty;
							App.UserSettings.WriteProtocol("CheckVersion failed. Exception: " + checkEx.Message + Environment.NewLine + "InnerException: " + checkEx.InnerException);
							EventHandledController.ErrorHandler.SendError(checkEx);
						}
					}
					else if (ex.InnerException is System.Net.WebException)
					{
						ErrorCodeError(0, 0, AppResource.Field_Error, AppResource.Error_Internet);
					}
					else
					{
						EventHandledController.ErrorHandler.SendError(ex);
					}
				}

			});
		}

		public async Task GetAnalyses(int _evaluationID)
		{
			await WcfCallHelper.SafeCallWcfService(MethodBase.GetCurrentMethod()?.Name,
				async () =>
				{
					// The evaluation ID goes to the server together with the current role ID and
					// the app version.
					Client_getEvaluationCompleted(await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).getEvaluationAsync(new ServiceReference1.getEvaluationRequest(Session.WSLogin, _evaluationID, Params.CurrentRoleId, App.UserSettings.GetVersion())));
				},
				(FaultException ex) => {
					App.UserSettings.WriteProtocol(ex);
					MainThread.BeginInvokeOnMainThread(() =>
					{
						EventHandledController.ErrorHandler.SendError(ex);
						
						// A FaultException is shown with its message as the prompt text and its
						// reason as the title.
						ReConfirm(ex.Message, ex.Reason.ToString());
					});
				},
				(CommunicationException ex) => {
					MainThread.BeginInvokeOnMainThread(() =>
					{
						EventHandledController.ErrorHandler.SendError(ex);
						// A CommunicationException uses its Source as the title, or an empty
						// string when Source is null.
						ReConfirm(ex.Message, ex.Source ?? string.Empty);
					});
				},
				(exception) => {
					EventHandledController.ErrorHandler.SendError(exception);
					App.UserSettings.WriteProtocol(exception);
				});
		}


		/// <summary>
		/// Reopens the prompt recursively until non-empty text is entered. Because ReConfirm's
		/// prompt can't be cancelled, an empty answer simply shows it again. An exception is logged
		/// and yields an empty string, which ReConfirm still sends.
		/// </summary>
		async Task<string> OpenPrompt(PromptConfig PConf)
		{
			try
			{
				var result = await UserDialogs.Instance.PromptAsync(PConf);
				string text = result.Text;

				if (string.IsNullOrEmpty(text))
				{
					text = await OpenPrompt(PConf);
				}

				return text;
			}
			catch (Exception ex)
			{
				App.UserSettings.WriteProtocol("PromptAsync 2");
				App.UserSettings.WriteProtocol(ex);
				return string.Empty;

			}
		}

		/// <summary>
		/// This is async void, so a failed service call is reported here and not to a caller. The
		/// prompt can't be cancelled, and the answer is always sent to the server.
		/// </summary>
		public async void ReConfirm(string message, string title)
		{
			string result;

			PromptConfig PConf = new PromptConfig
			{
				InputType = InputType.Default,
				IsCancellable = false,
				Message = message,
				OkText = "OK",
				Title = title
			};

			result = await OpenPrompt(PConf);

			Params.IsLoading = AppResource.Text_ConnectingToServer;
			// IsLoading shows the connecting text while the answer is sent, and is cleared when the
			// call ends, whether it succeeds or fails, unless offline sending owns it.
			try
			{
				await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).ReconfimationAsync(new ServiceReference1.ReconfimationRequest(Session.WSLogin, result, App.UserSettings.GetVersion()));
			}
			catch (Exception ex)
			{
				App.UserSettings.WriteProtocol("Reconfimation failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
				EventHandledController.ErrorHandler.SendError(ex);
			}
			finally
			{
				if (!Params.IsSendingOffline)
				{
					Params.IsLoading = string.Empty;
				}
			}
		}
	}
}
