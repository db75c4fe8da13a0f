/*
 * Manages the comment and picture list attached to the current mission for one of two roles,
 * chosen by the BDE flag at construction, and sends them to the server as a remark. Pictures come
 * from the camera or the photo library and are copied into the app data directory. Their paths go
 * into the mission's BDE or PZE list, capped by the MaxPictureCount parameter. SendRemark first
 * stores each remark, its login fields and its picture paths in the local SQLite database as a
 * queued action. When the internet works and offline is false, it then calls the web service, and
 * Client_RemarkCompleted deletes that action, hands the pictures to the pending jobs controller
 * and clears the role's data on success.
 */
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using SQLite;
using BraleTec;
using BraleTec.Helpers;
using BraleTec.Control;
using BraleTec.Model;
using BraleTec.Resources;
using BraleTec.Services;

namespace BraleTec
{

	/// <summary>
	/// Mission, session and parameters are the shared singleton instances, so every change made
	/// here is seen by all other users of them.
	/// </summary>
	internal class AdditionsController : ConnectionController
	{
		AdditionsPage Page;

		MissionObject Mission;
		SessionObject Session;
		Parameters Params;

		PendingJobsController PendingController;

		/// <summary>
		/// True selects the BDE comment and picture list in every method below; false selects the
		/// PZE ones.
		/// </summary>
		bool BDE;

		public AdditionsController(AdditionsPage _Page, bool _BDE) : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
		{
			Mission = MissionObject.Instance;

			Params = Parameters.Instance;
			Session = SessionObject.Instance;

			PendingController = new PendingJobsController();

			Page = _Page;
			BDE = _BDE;

		}

		/// <summary>
		/// Returns the path of a saved JPEG. It returns an empty string when camera permission is
		/// refused, when capture isn't completed, or when any step throws, and those exceptions are
		/// not reported.
		/// </summary>
		public async Task<string> TakePicture()
		{
			var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
			if (status != PermissionStatus.Granted)
			{
				status = await Permissions.RequestAsync<Permissions.Camera>();
				if (status != PermissionStatus.Granted)
				{
					return string.Empty;
				}
			}

			App.UserSettings.WriteProtocol("Attempt to take picture");
			string returnFilePath = string.Empty;

			try
			{
				(var isCompleted, var picture, var maxPixels) = await PictureService.TakePicture();

				if (isCompleted)
				{
					// The captured picture is resized to the maxPixels limit returned with it
					// before it is written.
					var pictureData = App.ImageResizer.ResizeImage(picture, maxPixels);

					string rootPath = FileSystem.Current.AppDataDirectory;
					// The name is stamped to the second, so a second picture saved within the same
					// second gets the same path and File.Create replaces the earlier file.
					string pictureFileName = DateTime.Now.ToString("pic_yyyyMMdd_HHmmss") + ".jpeg";
					returnFilePath = Path.Combine(rootPath, pictureFileName);

					using (MemoryStream mem = new MemoryStream(pictureData))
					using (FileStream fileStream = File.Create(returnFilePath))
					{
						await mem.CopyToAsync(fileStream);
					}
				}
			}
			catch
			{
				returnFilePath = string.Empty;
			}

			// IsLoading is left as it is while offline sending is in progress.
			if (!Params.IsSendingOffline)
			{
				Params.IsLoading = string.Empty;
			}

			return returnFilePath;
		}

		/// <summary>
		/// Photo permission is checked only on Android, iOS 15 or later and Mac Catalyst 14 or
		/// later. A refusal or a cancelled pick returns an empty string, but unlike TakePicture any
		/// exception is reported and rethrown as a FormatException carrying the loading-picture
		/// message.
		/// </summary>
		public async Task<string> SelectPicture()
		{
			if (OperatingSystem.IsAndroid() || OperatingSystem.IsIOSVersionAtLeast(15) || OperatingSystem.IsMacCatalystVersionAtLeast(14))
			{
				var status = await Permissions.CheckStatusAsync<Permissions.Photos>();
				if (status != PermissionStatus.Granted)
				{
					status = await Permissions.RequestAsync<Permissions.Photos>();
					if (status != PermissionStatus.Granted)
					{
						return string.Empty;
					}
				}
			}
			App.UserSettings.WriteProtocol("Attempt to select picture");

			try
			{
				if (!MediaPicker.IsCaptureSupported)
				{
					return string.Empty;
				}

				var result = await MediaPicker.PickPhotoAsync(new MediaPickerOptions { Title = "Select a photo" });

				if (result == null)
				{
					return string.Empty;
				}

				string rootPath = FileSystem.Current.AppDataDirectory;
				string pictureFileName = DateTime.Now.ToString("pic_yyyyMMdd_HHmmss") + ".jpeg";
				string returnFilePath = Path.Combine(rootPath, pictureFileName);

				// The picked file is copied byte for byte under a .jpeg name, with no resizing or
				// format conversion.
				using (var stream = await result.OpenReadAsync())
				using (FileStream fileStream = File.Create(returnFilePath))
				{
					await stream.CopyToAsync(fileStream);
				}

				return returnFilePath;
			}
			catch (Exception ex)
			{
				EventHandledController.ErrorHandler.SendError(ex);
				throw new FormatException(AppResource.Error_LoadingPicture);
			}
		}

		/// <summary>
		/// ItemNumber must be a valid index; RemoveAt throws on an out-of-range index or a null
		/// list.
		/// </summary>
		public void RemovePictureList(int ItemNumber)
		{
			if (BDE)
			{
				Mission.BDEPictureList.RemoveAt(ItemNumber);
			}
			else
			{
				Mission.PZEPictureList.RemoveAt(ItemNumber);
			}
		}

		public void SetComment(string Comment)
		{
			if (BDE)
			{

				Mission.BDEComment = Comment;
			}
			else
			{
				Mission.PZEComment = Comment;
			}
		}

		/// <summary>
		/// Creates the list on first use. A path beyond MaxPictureCount is dropped silently: with a
		/// limit of 3 and 3 paths already stored, a fourth call changes nothing.
		/// </summary>
		public void AddPicture(string mFile)
		{
			if (BDE)
			{
				if (Mission.BDEPictureList == null)
				{
					Mission.BDEPictureList = new List<string>();
				}
				if (Mission.BDEPictureList.Count < Params.MaxPictureCount)
				{
					Mission.BDEPictureList.Add(mFile);
				}
			}
			else
			{
				if (Mission.PZEPictureList == null)
				{
					Mission.PZEPictureList = new List<string>();
				}
				if (Mission.PZEPictureList.Count < Params.MaxPictureCount)
				{
					Mission.PZEPictureList.Add(mFile);
				}
			}
		}

		/// <summary>
		/// Replaces a path only when the index is below the list count, and larger indices are
		/// ignored. A negative index or a null list throws.
		/// </summary>
		public void UpdatePicture(int itemNumber, string mFile)
		{
			if (BDE)
			{
				if (Mission.BDEPictureList.Count > itemNumber)
				{
					Mission.BDEPictureList[itemNumber] = mFile;
				}
			}
			else
			{
				if (Mission.PZEPictureList.Count > itemNumber)
				{
					Mission.PZEPictureList[itemNumber] = mFile;
				}
			}
		}

		/// <summary>
		/// A null list counts as zero pictures.
		/// </summary>
		public int GetPicturesCount()
		{
			int count = 0;

			if (BDE)
			{
				if (Mission.BDEPictureList != null)
				{
					count = Mission.BDEPictureList.Count;
				}
			}
			else
			{
				if (Mission.PZEPictureList != null)
				{
					count = Mission.PZEPictureList.Count;
				}
			}

			return count;
		}

		/// <summary>
		/// Detects edits by comparing the role's current comment and list with the caller's
		/// snapshot. Comments use string equality, so null and an empty string count as different.
		/// </summary>
		public bool IsChanged(string _originalComment, List<string> _originalPictureList)
		{
			if (BDE)
			{
				if (Mission.BDEComment != _originalComment)
				{
					return true;
				}

				if (!CompareListEquals(Mission.BDEPictureList, _originalPictureList))
				{
					return true;
				}
			}
			else
			{
				if (Mission.PZEComment != _originalComment)
				{
					return true;
				}

				if (!CompareListEquals(Mission.PZEPictureList, _originalPictureList))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Two null lists are equal and one null list is not. Otherwise both content and order must
		/// match, so reordered pictures count as a change.
		/// </summary>
		bool CompareListEquals(List<string> list1, List<string> list2)
		{
			if (list1 == null && list2 == null)
			{
				return true;
			}
			if (list1 == null || list2 == null)
			{
				return false;
			}
			if (list1.SequenceEqual(list2))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// The PZE and BDE blocks run independently, so a call with both IDs above zero queues and
		/// sends two remarks, while an ID of zero or less skips its block. The database connection
		/// stays open until both service calls have finished.
		/// </summary>
		public async Task SendRemark(string Remark, int PZEID, int BDEID, bool offline)
		{
			using (var db = new SQLiteConnection(App.DeviceSystem.GetDBPath(), true))
			{
				if (PZEID > 0)
				{
					// Generated before the insert; this can also set a blank PZE comment to null
					// on the mission.
					string EventInfoRemark = GeneratePZEEventInfoRemark();

					db.Insert(new WSAction()
					{
						ActionDateTime = DateTime.Now,
						isRemark = true
					});

					// The new action's ID is taken as the last row that QueryWsActions returns, so
					// that query must list the inserted row last.
					int ActionID = OfflineDataController.QueryWsActions(db).Last().Id;

					try
					{
						// If this insert or a picture insert throws, the exception is only logged,
						// and the service call below still runs with the action already stored.
						db.Insert(new RemarkOfflineData()
						{
							Action = ActionID,
							AppCodeField = Session.WSLogin.AppCode,
							CompanyNumberField = Session.WSLogin.CompanyNumber,
							DeviceIDField = Session.WSLogin.DeviceID,
							DeviceNameField = Session.WSLogin.DeviceName,
							InitialsField = Session.WSLogin.Initials,
							PasswordHashField = Session.WSLogin.PasswordHash,
							EventInfoRemark = EventInfoRemark,
							_BDEID = BDEID,
							_PZEID = PZEID,
							_OfflinePZEID = PZEID,
							_OfflineBDEID = BDEID,
							_version = App.UserSettings.GetVersion()
						});

						// Picture rows are linked to the remark through the ID read after the
						// remark insert. A null PZE list throws here and is logged by the catch
						// below.
						if (Mission.PZEPictureList.Any())
						{
							int remarkID = OfflineDataController.QueryLastRemarkOfflineData(db);

							foreach (var picture in Mission.PZEPictureList)
							{
								db.Insert(new SendEventInfoPictureOfflineData()
								{
									RemarkID = remarkID,
									_eventInfoPicture = picture
								});
							}
						}
					}
					catch (Exception ex)
					{
						App.UserSettings.WriteProtocol(MethodBase.GetCurrentMethod()?.Name + " failed (1) (Exception). Message: " + ex.Message);
					}

					// The service is called only when the internet works and the caller didn't ask
					// for offline. The PZE request passes 0 as the BDE ID.
					if (Params.InternetWorking && !offline)
					{
						// Client_RemarkCompleted is given this id and the remark's role, so it
						// deletes this action and sends this remark's pictures even if another
						// send changes the id first.
						Params.CurrentActionId = ActionID;
						Params.IsWSSending = true;
						await WcfCallHelper.SafeCallWcfService(MethodBase.GetCurrentMethod()?.Name,
							async () =>
							{
								ServiceReference1.RemarkResponse e = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).RemarkAsync(new ServiceReference1.RemarkRequest(Session.WSLogin, PZEID, 0, EventInfoRemark, App.UserSettings.GetVersion()));
								Client_RemarkCompleted(e, ActionID, false);
							},
							(exception) =>
							{
								// The failure is reported, as for a BDE remark; the action stays
								// queued, so the remark is sent again from the offline queue.
								EventHandledController.ErrorHandler.SendError(exception);
							});
					}
					else
					{
						Params.Offline = true;
						Mission.ClearAdditionalInfo(false);
					}
				}
				// Follows the same steps as the PZE block for the BDE role, with 0 sent as the PZE
				// ID and true passed as the role flag to the completion handler.
				if (BDEID > 0)
				{
					string EventInfoRemark = GenerateBDEEventInfoRemark();
					db.Insert(new WSAction()
					{
						ActionDateTime = DateTime.Now,
						isRemark = true
					});

					int ActionID = OfflineDataController.QueryWsActions(db).Last().Id;

					try
					{

						db.Insert(new RemarkOfflineData()
						{
							Action = ActionID,
							AppCodeField = Session.WSLogin.AppCode,
							CompanyNumberField = Session.WSLogin.CompanyNumber,
							DeviceIDField = Session.WSLogin.DeviceID,
							DeviceNameField = Session.WSLogin.DeviceName,
							InitialsField = Session.WSLogin.Initials,
							PasswordHashField = Session.WSLogin.PasswordHash,
							EventInfoRemark = EventInfoRemark,
							_BDEID = BDEID,
							_PZEID = PZEID,
							_OfflinePZEID = PZEID,
							_OfflineBDEID = BDEID,
							_version = App.UserSettings.GetVersion()
						});

						// A null BDE picture list throws here and is logged by the catch below, so
						// the remark is kept without pictures.
						if (Mission.BDEPictureList.Any())
						{
							int remarkID = OfflineDataController.QueryLastRemarkOfflineData(db);

							foreach (var picture in Mission.BDEPictureList)
							{
								db.Insert(new SendEventInfoPictureOfflineData()
								{
									RemarkID = remarkID,
									_eventInfoPicture = picture
								});
							}
						}
					}
					catch (Exception ex)
					{
						App.UserSettings.WriteProtocol(MethodBase.GetCurrentMethod()?.Name + " failed (2) (Exception). Message: " + ex.Message);
					}

					if (Params.InternetWorking && !offline)
					{
						Params.CurrentActionId = ActionID;
						Params.IsWSSending = true;
						// Failures go directly to the error handler's SendError, passed as a
						// method group.
						await WcfCallHelper.SafeCallWcfService(MethodBase.GetCurrentMethod()?.Name,
							async () =>
							{
								ServiceReference1.RemarkResponse e = await GetServiceClient(Constants.WEBSERVICE_TIMEOUT_SECONDS).RemarkAsync(new ServiceReference1.RemarkRequest(Session.WSLogin, 0, BDEID, EventInfoRemark, App.UserSettings.GetVersion()));
								Client_RemarkCompleted(e, ActionID, true);
							},
							EventHandledController.ErrorHandler.SendError);
					}
					else
					{
						Params.Offline = true;
						Mission.ClearAdditionalInfo(true);
					}
				}
			}
		}

		/// <summary>
		/// Runs on the main thread. The queued action is deleted for any reply, successful or not.
		/// Only a RemarkResult of 0 sends the role's pictures under the event info ID returned by
		/// the server and then clears that role's data. Any exception is logged and reported.
		/// </summary>
		void Client_RemarkCompleted(ServiceReference1.RemarkResponse e, int actionId, bool bde)
		{
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					if (!Params.IsSendingOffline)
					{
						Params.IsLoading = string.Empty;
					}
					Params.IsWSSending = false;

					App.UserSettings.WriteProtocol("Remark completed");
					OfflineDataController.DeleteRemarkWsActions(actionId);

					if (e.RemarkResult == 0)
					{
						if (bde)
						{
							await PendingController.SendAdditionalPictures(e._oEventInfoID, Mission.BDEPictureList, PendingJob.RoleState.BDE);
						}
						else
						{
							await PendingController.SendAdditionalPictures(e._oEventInfoID, Mission.PZEPictureList,
								PendingJob.RoleState.PZE);
						}

						// Clearing comes after the pictures are sent, because the send reads the
						// mission's list directly.
						Mission.ClearAdditionalInfo(bde);
					}
					else if (e.RemarkResult != 0)
					{
						App.UserSettings.WriteProtocol("Remark failed. MessageCaption: " + e._oMessageCaption + Environment.NewLine + "Message: " + e._oMessage + ", ResultCode: " + e.RemarkResult);
						ErrorCodeError(e.RemarkResult, e._oMessagetype, e._oMessageCaption, e._oMessage);
					}
				}
				catch (Exception ex)
				{
					App.UserSettings.WriteProtocol("Remark failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
					EventHandledController.ErrorHandler.SendError(ex);
				}
			});
		}

		/// <summary>
		/// Returns true once the pending jobs controller has started its timer; an exception from
		/// that call propagates to the caller.
		/// </summary>
		public async Task<bool> CheckPendingJobsTimerStart()
		{
			await PendingController.CheckPendingJobsTimerStart();

			return true;
		}

		/// <summary>
		/// A blank comment is stored back as null. In that case, if any picture path is non-empty,
		/// the shared pictures-added text is returned, otherwise null. For example, a comment of
		/// only spaces with one picture returns Text_PicturesAdded and leaves PZEComment null. A
		/// non-blank comment is returned unchanged.
		/// </summary>
		public string GeneratePZEEventInfoRemark()
		{
			if (string.IsNullOrWhiteSpace(Mission.PZEComment))
			{

				Mission.PZEComment = null;

				if (Mission.PZEPictureList != null)
				{
					foreach (var pic in Mission.PZEPictureList)
					{
						if (!string.IsNullOrEmpty(pic))
						{
							return AppResource.Text_PicturesAdded;
						}
					}
				}
			}
			return Mission.PZEComment;
		}

		/// <summary>
		/// Mirrors GeneratePZEEventInfoRemark for the BDE comment and picture list.
		/// </summary>
		string GenerateBDEEventInfoRemark()
		{
			if (string.IsNullOrWhiteSpace(Mission.BDEComment))
			{

				Mission.BDEComment = null;

				if (Mission.BDEPictureList != null)
				{
					foreach (var pic in Mission.BDEPictureList)
					{
						if (!string.IsNullOrEmpty(pic))
						{
							return AppResource.Text_PicturesAdded;
						}
					}
				}
			}
			return Mission.BDEComment;
		}
	}
}
