using Newtonsoft.Json;

namespace BraleTec
{
    /// <summary>
    /// One picture upload waiting for the server.
    /// </summary>
    public class PendingJob
    {
        public enum RoleState { PZE, BDE }
        public enum JobState { NotStarted, Pending, SentOK, Error, Exception }

        public string Filename { get; set; }
        public int eventInfoID { get; set; }
        public RoleState Role { get; set; }
        public DateTime timeStamp { get; set; }
        public JobState State { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// The queue of picture uploads, kept as JSON in the settings so that it survives a restart.
    /// </summary>
    public class PendingJobs
    {
        public static PendingJobs Instance { get; } = new PendingJobs();

        public List<PendingJob> Items { get; private set; } = new List<PendingJob>();

        public void LoadPendingJobsFromDevice()
        {
            var json = App.UserSettings.GetSettings(Constants.PENDING_JOBS);
            Items = string.IsNullOrEmpty(json) ? new List<PendingJob>() : JsonConvert.DeserializeObject<List<PendingJob>>(json) ?? new List<PendingJob>();
        }

        public void SavePendingJobsToDevice()
        {
            App.UserSettings.SetSettings(Constants.PENDING_JOBS, JsonConvert.SerializeObject(Items));
        }

        /// <summary>
        /// Deletes the picture files of the PZE or BDE addition, except those a job not yet sent
        /// still has to upload.
        /// </summary>
        public void DeleteTemporaryAdditionsFiles(bool bde)
        {
            var pictures = bde ? MissionObject.Instance.BDEPictureList : MissionObject.Instance.PZEPictureList;
            if (pictures == null)
                return;

            foreach (var file in pictures.Where(f => !string.IsNullOrEmpty(f)))
            {
                if (!Items.Any(j => j.Filename == file && j.State != PendingJob.JobState.SentOK) && File.Exists(file))
                    File.Delete(file);
            }
        }
    }
}
