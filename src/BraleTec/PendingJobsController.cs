/*
 * Uploads pictures as pending jobs and retries the ones that fail. SendAdditionalPictures adds one
 * PendingJob per file to the shared PendingJobs list and sends it at once. SendPendingJob resizes
 * the image, calls the service through SendEventInfoPictureSync, records the job state and saves
 * the list to the device. A 15-second dispatcher timer retries the first Error job and drops sent
 * ones, while ResendManuallyPendingJobs retries every Error job; Parameters.SendingPicturesRunning
 * keeps timer retries out of a running send.
 */
using Microsoft.Maui.ApplicationModel;
using BraleTec.Services;
using BraleTec;
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace BraleTec
{
    class PendingJobsController : ConnectionController
    {
        #region Fields

        Parameters Params;
        SessionObject Session;
        PendingJobs Pending;
        /// <summary>
        /// These two fields hand off between SendEventInfoPictureSync and the main-thread callback:
        /// the callback sets the result first, then marks the response as arrived, which ends the
        /// wait loop.
        /// </summary>
        private bool SendEventInfoPictureResponded;
        private bool SendEventInfoPictureResult;
        #endregion Fields

        #region Properties

        private ImageController ImgController;

        #endregion Properties
        #region Constructors

        /// <summary>
        /// A constructor initializer can only use static members, so the base receives the handlers
        /// already stored in the static ErrorHandler and MessageHandler.
        /// </summary>
        public PendingJobsController()
            : base(ErrorHandler, MessageHandler)
        {
            Params = Parameters.Instance;
            Session = SessionObject.Instance;
            Pending = PendingJobs.Instance;
            ImgController = new ImageController(ErrorHandler, MessageHandler);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Send a pending job and save state
        /// </summary>
        /// <param name="pJob"></param>
        /// <returns></returns>
        public async Task<bool> SendPendingJob(PendingJob pJob, bool Resend = false)
        {
            try
            {
                // Set before anything else so that a timer tick arriving during this send skips
                // its retry; the finally block clears it.
                Params.SendingPicturesRunning = true;
                pJob.State = PendingJob.JobState.Pending;

                var img = ImgController.LoadResizedBytesArrayFromFile(pJob.Filename);

                // Reset before the call so that a failed or timed-out call leaves the job in
                // Error, since only the callback sets it to true; the return value of
                // SendEventInfoPictureSync is not used.
                SendEventInfoPictureResult = false;
                await SendEventInfoPictureSync(Session.WSLogin, pJob.eventInfoID,
                                                                img, App.UserSettings.GetVersion());

                if (SendEventInfoPictureResult)
                {
                    pJob.State = PendingJob.JobState.SentOK;
                }
                else
                {
                    pJob.State = PendingJob.JobState.Error;
                    // Signals that at least one job is waiting for a retry.
                    Params.PendingJobs = true;
                }

            }
            catch (Exception ex)
            {
                // No exception reaches the caller, and the method returns true on every path, so
                // callers learn the outcome only from pJob.State.
                App.UserSettings.WriteProtocol("SendAdditionalPictures (SendEventInfoPictureAsync) failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);

                pJob.State = PendingJob.JobState.Error;
                // A missing file gets the state Exception instead of Error, so neither the timer
                // nor the manual resend retries it, and its message is kept on the job.
                if (ex is FileNotFoundException)
                {
                    pJob.State = PendingJob.JobState.Exception;
                    pJob.Error = ex.Message;
                }
            }
            finally
            {
                // Runs on every path, so the saved list always holds this job's final state.
                Pending.SavePendingJobsToDevice();
                Params.SendingPicturesRunning = false;
            }
            return true;
        }

        /// <summary>
        /// Resend ALL pending Jobs manually
        /// This will happen when Params.PendingJobs is set to false and exceptions or errors occur.
        /// </summary>
        public async Task ResendManuallyPendingJobs()
        {
            // Only jobs in Error state are resent, one after another and awaited, before the flag
            // is recomputed. A copy of the list is walked, since the retry timer's check may
            // remove sent jobs from it while a send is awaited.
            if (Pending.Items != null)
            {
                foreach (PendingJob job in Pending.Items.ToList())
                {
                    if (job.State == PendingJob.JobState.Error)
                    {
                        await SendPendingJob(job, true);
                    }
                }
            }
            // Recomputed after the loop, so the flag stays true if any resent job failed again.
            Params.PendingJobs = CheckPendingJobsStatus();
        }

        /// <summary>
        /// Methode AysncCall to Wcf service
        /// </summary>
        /// <param name="_login"></param>
        /// <param name="_EventInfoID"></param>
        /// <param name="_eventInfoPicture"></param>
        /// <param name="_version"></param>
        public async Task<bool> SendEventInfoPictureSync(ServiceReference1.Login _login, Int32 _EventInfoID,
                                              byte[] _eventInfoPicture, string _version)
        {
            App.UserSettings.WriteProtocol("Attempt to send pictures");
            try
            {
                // Cleared before the call so the wait loop below cannot end on an earlier send's
                // response.
                SendEventInfoPictureResponded = false;

                var client = GetServiceClient(Constants.WEBSERVICE_SENDPICTURES_TIMEOUT_SECONDS);
                // The awaited response is handed to the callback, which sets the result on the
                // main thread; if the call throws, the callback never runs and false is returned.
                Client_SendEventInfoPictureCompleted(await client.SendEventInfoPictureAsync(new ServiceReference1.SendEventInfoPictureRequest(_login, _EventInfoID, _eventInfoPicture, _version)));
                // The callback runs on the main thread; like ComeBDESync, this waits up to about
                // 90 seconds for it, so the result is set when this returns.
                for (int wait = 0; !SendEventInfoPictureResponded && wait <= 900; wait++) await Task.Delay(Constants.WEBSERVICE_SYNC_DELAY_MS);

                return true;
            }
            catch (Exception ex)
            {
                App.UserSettings.WriteProtocol("SendEventInfoPictureSync failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                return false;
            }
        }

        private void Client_SendEventInfoPictureCompleted(ServiceReference1.SendEventInfoPictureResponse e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Params.IsWSSending = false;
                    SendEventInfoPictureResult = false;
                    App.UserSettings.WriteProtocol("SendEventInfoPicture Attempt executed");

                    if (!Params.IsSendingOffline)
                        Params.IsLoading = string.Empty;

                    // A service result of 0 counts as success; any other value leaves the job
                    // marked Error.
                    if (e.SendEventInfoPictureResult == 0)
                    {
                        SendEventInfoPictureResult = true;
                    }
                }
                catch (Exception ex)
                {
                    App.UserSettings.WriteProtocol("SendEventInfoPicture failed. Exception: " + ex.Message + Environment.NewLine + "InnerException: " + ex.InnerException);
                }
                finally
                {
                    // Set in finally so the waiting loop ends even when reading the response
                    // throws.
                    SendEventInfoPictureResponded = true;
                }
            });
        }

        /// <summary>
        /// Sends the EventInfoPictures asynchronously
        /// </summary>
        /// <param name="eventInfoID"></param>
        public async Task SendAdditionalPictures(int eventInfoID, List<string> PictureList, PendingJob.RoleState Role)
        {
            SendEventInfoPictureResponded = true;

            if (PictureList != null && eventInfoID > 0)
            {
                // Pictures are sent from last to first and empty entries are skipped; nothing is
                // sent without a list and an ID above zero.
                for (int z = PictureList.Count - 1; z >= 0; z--)
                {
                    string Filelink = PictureList[z];
                    if (!string.IsNullOrEmpty(Filelink))
                    {
                        PendingJob pJob = new PendingJob();

                        pJob.Filename = Filelink;
                        pJob.eventInfoID = eventInfoID;
                        pJob.Role = Role;
                        pJob.timeStamp = DateTime.Now;
                        pJob.State = PendingJob.JobState.NotStarted;

                        // The job is added to the shared list before it is sent, so a failed send
                        // stays there for the retry paths.
                        Pending.Items.Add(pJob);

                        await SendPendingJob(pJob);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a timer that checks changes in PendingJobs
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CheckPendingJobsTimerStart()
        {
            await Task.Delay(100);

            if (!Params.CheckPendingJobsRunning)
            {
                // Returning true keeps the timer repeating every 15 seconds, and Task.Run lets the
                // tick return without waiting for a send; with no current application or main
                // page, no timer is created.
                Microsoft.Maui.Controls.Application.Current?.MainPage?.Dispatcher.StartTimer(TimeSpan.FromSeconds(15), () =>
                {
                    Params.CheckPendingJobsRunning = true;

                    Task.Run(async () =>
                    {
                        await CheckPendingJobs();
                    });

                    return true;
                });
                // Set once the timer is scheduled, so later calls start no second timer.
                Params.CheckPendingJobsRunning = true;
            }
            return true;
        }

        /// <summary>
        /// Resend the first failed pending job
        /// </summary>
        private async Task CheckPendingJobs()
        {
            // While another send is running, no retry starts on this tick, but the flag update and
            // the cleanup below still run.
            if (!Params.SendingPicturesRunning)
            {

                foreach (PendingJob job in Pending.Items)
                {

                    if (job.State == PendingJob.JobState.Error)
                    {
                        await SendPendingJob(job, true);
                        // Only one job is retried per tick, and leaving the loop stops walking the
                        // list once a send has been awaited.
                        break;
                    }
                }
            }
            // is there any ERROR left?
            Params.PendingJobs = CheckPendingJobsStatus();
            // delete sucessfull sent jobs
            ClearSuccesfullPendingJobs();
        }

        /// <summary>
        /// Removes every SentOK job; jobs in Error or Exception state stay in the list.
        /// </summary>
        public void ClearSuccesfullPendingJobs()
        {
            Pending.Items.RemoveAll(item => item.State == PendingJob.JobState.SentOK);
        }
        /// <summary>
        /// Returns true when any job is in Error; a null list, or one whose jobs are only in
        /// Exception state, gives false. For example, the states SentOK, Exception and Error give
        /// true.
        /// </summary>
        private bool CheckPendingJobsStatus()
        {
            bool PendingJobs = false;
            if (Pending.Items != null)
            {
                foreach (PendingJob job in Pending.Items)
                {
                    if (job.State == PendingJob.JobState.Error)
                    {
                        PendingJobs = true;
                    }
                }
            }
            return PendingJobs;
        }

        #endregion Methods
    }
}
