/*
 * Lists the stored pending jobs as rows that each hold a thumbnail, a text line and a status icon.
 * The constructor and Refresh both call the pending jobs controller's cleanup before they render.
 * Refresh also resends through the controller and then cleans up again. ShowPendingJobs rebuilds
 * the whole page and can change job states when a thumbnail fails to load.
 */
using BraleTec;
using BraleTec.Resources;
using System;

namespace BraleTec
{

    public class PendingJobsPage : DefaultView
    {
        private PendingJobsController PendingController;
        private ImageController ImgController;
        private PendingJobs Pending;
        private Parameters Params;

        private ToolbarItem ItemRefresh;

        public PendingJobsPage() : base(ErrorHandler, MessageHandler)
        {
            Pending = PendingJobs.Instance;
            Params = Parameters.Instance;
            ImgController = new ImageController(ErrorHandler, MessageHandler);
            this.Title = AppResource.Field_PendingJobs;
            PendingController = new PendingJobsController();

            ItemRefresh = new ToolbarItem { Text = AppResource.Field_Refresh, Command = new Command(async () => { await Refresh(); }) };
            ToolbarItems.Add(ItemRefresh);

            // Cleanup runs before SavePendingJobsToDevice, so the saved list is whatever remains
            // after that call.
            PendingController.ClearSuccesfullPendingJobs();
            Pending.SavePendingJobsToDevice();
            ShowPendingJobs();
        }

        private async Task Refresh()
        {
            try
            {
                Params.IsLoading = AppResource.Field_Loading;

                PendingController.ClearSuccesfullPendingJobs();

                // Resending happens between two cleanups, so the rebuilt list reflects the results
                // of the resend.
                await PendingController.ResendManuallyPendingJobs();

                // ShowPendingJobs clears IsLoading in its own finally block before Refresh
                // finishes.
                ShowPendingJobs();
                // ShowPendingJobs can mark a job SentOK when its file is missing. Such a job is
                // displayed once with a check icon and is then handled by this second cleanup.
                PendingController.ClearSuccesfullPendingJobs();
            }
            finally
            {
                Params.IsLoading = string.Empty;
            }
        }



        public void ShowPendingJobs()
        {

            try
            {
                Params.IsLoading = AppResource.Field_Loading;

                #region Anzeige

                var stackLayoutMain = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand };
                // A null item is skipped without a row, while a job with no filename still gets a
                // row with empty text, no image and a state icon.
                for (int i = 0; i < Pending.Items.Count; i++)
                {
                    StackLayout stackRowMain = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
                    string displayText = string.Empty;
                    string iconFile = string.Empty;
                    ImageSource imgSource = null;

                    if (Pending.Items[i] != null)
                    {
                        PendingJob job = Pending.Items[i];

                        if (!string.IsNullOrEmpty(job.Filename))
                        {
                            displayText = string.Format("ID {0} Role {1} TimeStamp {2} Datei {3} Status {4}",
                                                        job.eventInfoID,
                                                        job.Role.ToString(),
                                                        job.timeStamp,
                                                        job.Filename,
                                                        job.State.ToString());
                            try
                            {
                                // The file's dimensions are scaled through Dimensions.Resize with
                                // 120, and the scaled width and height are used to load a reduced
                                // image source.
                                Dimensions configDimension = Dimensions.Resize(App.ImageResizer.GetImageDimensions(job.Filename), 120);
                                imgSource = ImgController.LoadResizedImageSourceFromFile(job.Filename,
                                                                                         configDimension.Width,
                                                                                         configDimension.Height);
                            }
                            catch (Exception ex)
                            {
                                // A missing image file is taken to mean the job is finished and
                                // marks it SentOK. Any other failure marks it Exception and keeps
                                // the message in Error.
                                if (ex is System.IO.FileNotFoundException)
                                    Pending.Items[i].State = PendingJob.JobState.SentOK;
                                else
                                {
                                    Pending.Items[i].State = PendingJob.JobState.Exception;
                                    Pending.Items[i].Error = ex.Message;
                                }
                            }

                        }

                        // Every state other than SentOK, including Exception, gets the warning
                        // icon.
                        iconFile = Pending.Items[i].State == PendingJob.JobState.SentOK ? "check.png" : "warning.png";

                        // Font size is 18 / 1.5 = 12 with the inherited TextSize.
                        Label description = new Label
                        {
                            TextColor = FontColor,
                            FontSize = TextSize / 1.5,
                            Text = displayText
                        };
                        Button btnIcon = new Button
                        {
                            BackgroundColor = ImageButtonBackgroundColor,
                            ImageSource = ImageSource.FromFile(iconFile),
                            BorderColor = Colors.White,
                            FontSize = TextSize,
                            TextColor = FontColor
                        };
                        btnIcon.Scale = 0.5;
                        btnIcon.VerticalOptions = LayoutOptions.Start;
                        btnIcon.HorizontalOptions = LayoutOptions.End;
                        Image img = new Image
                        {
                            Source = imgSource,
                            Aspect = Aspect.AspectFill
                        };
                        // The 50 by 50 container bounds the AspectFill image, so thumbnails of any
                        // shape take the same space.
                        var stackImage = new StackLayout();
                        stackImage.WidthRequest = 50;
                        stackImage.HeightRequest = 50;
                        stackImage.Children.Add(img);

                        stackRowMain.Children.Add(stackImage);
                        stackRowMain.Children.Add(description);
                        stackRowMain.Children.Add(btnIcon);

                        stackLayoutMain.Children.Add(stackRowMain);
                    }
                }

                var mainStackLayout = new StackLayout();
                mainStackLayout.Children.Add(new ScrollView 
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout 
                    {
                        Children =
                        {
                            stackLayoutMain
                        }

                    }
                });


                // Content is replaced on every call, so each refresh rebuilds the entire view.
                this.Content = mainStackLayout;

                #endregion

            }
            catch (Exception ex)
            {
                Params.IsLoading = string.Empty;
                // The error goes to the handler set up in DefaultView, which either notifies the
                // user or switches to offline mode.
                ErrorHandler.SendError(ex);
            }
            finally
            {
                Params.IsLoading = string.Empty;
            }
        }

        /// <summary>
        /// Only the base behavior runs, so the list is rebuilt only in the constructor and by
        /// Refresh.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
