/*
 * Lets the user edit the comment and pictures of the current mission's BDE or PZE addition, chosen
 * by the constructor flag. Values are read from the shared MissionObject singleton. Edits go
 * through AdditionsController: comment changes, and picture adds, replacements and removals. After
 * each picture change, BuildContent rebuilds the whole layout from the mission data. The comment
 * and a copy of the picture paths are saved at construction, so that on leaving without sending
 * the user can be asked to send or restore them. Loading text on the shared Parameters drives a
 * progress overlay, and InitAsync must be called to build the content.
 */
using Microsoft.Maui.Controls;
using BraleTec.Resources;
using BraleTec;
using BraleTec.Services;



namespace BraleTec
{
    public class AdditionsPage : DefaultView
    {
        private Editor txtComment;
        private Label lblText;
        private ToolbarItem ItemSend;
        private Parameters Params;
        private MissionObject Mission;

        private AdditionsController AddController;
        private ImageController ImgController;
        private Button btnTakePicture;

        /// <summary>
        /// Holds one Image per picture slot, in the order of the mission's picture list, so a
        /// tapped index addresses both this list and the controller's list.
        /// </summary>
        private List<Image> imgPictureList;

        /// <summary>
        /// True for BDE, false for PZE; it selects which mission comment, picture list, title and
        /// ids are used throughout the page.
        /// </summary>
        private bool BDE;
        /// <summary>
        /// Cleared while a picture is taken or chosen and after sending, so leaving the page at
        /// those moments does not raise the save prompt.
        /// </summary>
        private bool AskForSave = true;
        /// <summary>
        /// Snapshot from SetOriginalMission, compared by IsChanged and written back into the
        /// mission if the user declines to send.
        /// </summary>
        private string OriginalComment;
        private List<string> OriginalPictureList;
        public AdditionsPage(bool BDE = false) : base(EventHandledController.ErrorHandler, EventHandledController.MessageHandler)
        {
            try
            {
               
                AddController = new AdditionsController(this,BDE);
                ImgController = new ImageController(EventHandledController.ErrorHandler, EventHandledController.MessageHandler);
                
                this.Params = Parameters.Instance;
                this.Mission = MissionObject.Instance;
                this.BDE = BDE;
                // The snapshot is taken before any editing, so changes can later be detected and
                // undone.
                SetOriginalMission();

                // The handler stays subscribed until the page is popped, when OnNavigatedFrom
                // removes it.
                Params.OnIsLoadingChanged += Params_OnIsLoadingChanged;

                if (BDE == true)
                {
                    this.Title = BraleTec.Resources.AppResource.Field_BDE + " " + BraleTec.Resources.AppResource.Field_Addition;
                    this.BackgroundImageSource = ImageSource.FromFile("background_blue.png");
                }
                else
                {
                    this.Title = BraleTec.Resources.AppResource.Field_PZE + " " + BraleTec.Resources.AppResource.Field_Addition;
                }

                ItemSend = new ToolbarItem
                {
                    Text = BraleTec.Resources.AppResource.Field_Send,
                    Command = new Command(async () => await Send())
                };
                ToolbarItems.Add(ItemSend);
               

            }
            catch (Exception e)
            {
                // A failure during setup is reported rather than thrown, so the page is still
                // created.
                EventHandledController.ErrorHandler.SendError(e);
                
            }

        }

        public async Task InitAsync()
        {
            // Content is only built here and after picture changes; the constructor leaves the
            // page empty.
            await BuildContent();
        }

        private void SetOriginalMission()
        {
            // Stays null when the mission has no list, so a later restore writes null back.
            OriginalPictureList = null;
            if(BDE)
            {
                OriginalComment = Mission.BDEComment;
                if (Mission.BDEPictureList is not null)
                {
                    // A new list holds the paths, so later changes to the mission's list leave the
                    // snapshot as it was.
                    OriginalPictureList = new List<string>();
                    foreach(string item in Mission.BDEPictureList)
                    {
                        OriginalPictureList.Add(item);
                    }
                }
                    
            }
            else
            {
                OriginalComment= Mission.PZEComment;
                if (Mission.PZEPictureList is not null)
                {
                    OriginalPictureList = new List<string>();
                    foreach (string item in Mission.PZEPictureList)
                    {
                        OriginalPictureList.Add(item);
                    }
                }
            }
        }

        private async Task BuildContent()
        {
            try
            {
                // Setting the loading text raises Params_OnIsLoadingChanged, which shows the
                // overlay; the finally block clears it.
                Params.IsLoading = BraleTec.Resources.AppResource.Field_Loading;
                lblText = new Label() { TextColor = DefaultView.FontColor, FontSize = DefaultView.TextSize, Text = BraleTec.Resources.AppResource.Field_Comment, Margin = new Thickness(0, 5, 0, 0) };

                txtComment = new Editor() { HeightRequest = 150, BackgroundColor = Colors.White, Margin = new Thickness(0, 5, 0, 10) };



                txtComment.TextColor = Colors.Black;

                if (BDE)
                {
                    // The text is set before TextChanged is attached, so filling the editor does
                    // not itself push a comment to the controller.
                    txtComment.Text = Mission.BDEComment;
                }
                else
                {
                    txtComment.Text = Mission.PZEComment;
                }
                
                txtComment.TextChanged += txtComment_TextChanged;

                // Each rebuild drops the previous Image objects and their sources before new ones
                // are created.
                InitContentList();

                int PicturesCount = AddController.GetPicturesCount();


                btnTakePicture = new Button { ImageSource = "camera.png", FontSize = DefaultView.TextSize, TextColor = DefaultView.FontColor, BackgroundColor = DefaultView.ImageButtonBackgroundColor, Command = new Command(AddPictureList), BorderColor = Colors.White };

                // The camera button shows only below the limit: with a MaxPictureCount of 5, four
                // pictures show it and five hide it.
                if (PicturesCount < Params.MaxPictureCount) 
                {
                    btnTakePicture.IsVisible = true;
                }
                else
                {
                    btnTakePicture.IsVisible = false;
                }

                for (int indexPic = 0; indexPic < PicturesCount; indexPic++)
                {
                    string ImagePath = null;
                    ImageSource imgSource = null;
                    

                    // The image starts without a source and gets one below only when a non-empty
                    // path loads.
                    Image imgPictureTemp = new Image { Source = imgSource, Margin = 3 };

                    // The tap passes this slot's index to the context menu, which uses it for
                    // replace or delete.
                    imgPictureTemp.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command<int>(OpenContextMenuList),
                        CommandParameter = indexPic
                    });




                    try
                    {

                        // Storage read permission is requested before each picture file is read.
                        await PermissionsService.RequestStorageReadPermission();
                        if (BDE)
                        {
                            if (Mission.BDEPictureList[indexPic] != null)
                            {
                                ImagePath = Mission.BDEPictureList[indexPic];
                                if (!string.IsNullOrEmpty(ImagePath))
                                {
                                    // The file's dimensions are scaled through Dimensions.Resize
                                    // with 1280, and the image is loaded at that size.
                                    Dimensions dimensions = Dimensions.Resize(BraleTec.App.ImageResizer.GetImageDimensions(ImagePath), 1280);
                                    imgSource = ImgController.LoadResizedImageSourceFromFile(ImagePath, dimensions.Width, dimensions.Height);
                                }
                            }

                        }
                        else
                        {
                            if (Mission.PZEPictureList[indexPic] != null)
                            {
                                ImagePath = Mission.PZEPictureList[indexPic];
                                if (!string.IsNullOrEmpty(ImagePath))
                                {
                                    Dimensions dimensions = Dimensions.Resize(BraleTec.App.ImageResizer.GetImageDimensions(ImagePath), 1280);
                                    imgSource = ImgController.LoadResizedImageSourceFromFile(ImagePath, dimensions.Width, dimensions.Height);
                                }
                            }
                        }

                        imgPictureTemp.Source = imgSource;

                    }
                    catch (Exception e)
                    {
                        EventHandledController.ErrorHandler.SendError(e);
                        // A failed load shows the error picture, and the slot is still added so
                        // the indices stay aligned with the mission list.
                        imgPictureTemp.Source = "error.png";
                    }

                    imgPictureList.Add(imgPictureTemp);


                    imgSource=null;
                }
                StackLayout imgStackLayout = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Fill };

                for (int i = 0; i < imgPictureList.Count; i++)
                {
                    // Each picture is wrapped in its own StackLayout inside the vertical picture
                    // column.
                    imgStackLayout.Children.Add(new StackLayout
                    {
                       
                        Children =

                    {
                        imgPictureList[i]
                    }
                    });

                }

                StackLayout CommentLayout = new StackLayout();
                CommentLayout.Children.Add(new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            lblText,
                            txtComment,
                            btnTakePicture,
                            imgStackLayout
                        }
                    }
                });
                // Replacing Content discards the previous layout on every rebuild.
                Content = CommentLayout;
            }
            catch (Exception e)
            {
                EventHandledController.ErrorHandler.SendError(e);
            }
            finally
            {
                // Clearing the text hides the overlay even when building failed.
                Params.IsLoading = string.Empty;
            }
        }

        private void InitContentList()
        {
            if (imgPictureList is not null)
            {
                foreach (Image item in imgPictureList)
                {
                    item.Source = null;
                }
                imgPictureList.Clear();

            }
            imgPictureList = null;
            imgPictureList = new List<Image>();
        }

        private async Task Send() //Senden der Daten
        {
            await SendRemark();
            // Cleared after sending, so the pop below does not ask to save again.
            AskForSave= false;
            await Navigation.PopAsync(true);
        }
        private async void OpenContextMenuList(int ItemNumber)
        {
            // The chosen button's text is compared with the localized Replace and Delete labels;
            // Cancel matches neither and does nothing.
            string resultStr = await DisplayActionSheet(BraleTec.Resources.AppResource.Field_Addition, BraleTec.Resources.AppResource.Field_Cancel, null, BraleTec.Resources.AppResource.Field_Replace, BraleTec.Resources.AppResource.Field_Delete);

            if (resultStr == BraleTec.Resources.AppResource.Field_Replace)
                SetPictureList(ItemNumber);

            if (resultStr == BraleTec.Resources.AppResource.Field_Delete)
            { 
                bool deleteConfirmed = await DisplayAlert(BraleTec.Resources.AppResource.Field_Warning, BraleTec.Resources.AppResource.Text_QuestionDeletePicture, BraleTec.Resources.AppResource.Field_Yes, BraleTec.Resources.AppResource.Field_No);

                if (deleteConfirmed)
                {
                    // The controller removes the path, the old Image's source is released, and
                    // BuildContent redraws from the shorter list, renumbering the later slots.
                    AddController.RemovePictureList(ItemNumber);
                    imgPictureList[ItemNumber].Source = null;
                    await BuildContent();
                }
            }
        }

        private void txtComment_TextChanged(object sender, EventArgs e)
        {
            // Every text change forwards the editor's full text to the controller.
            AddController.SetComment(txtComment.Text);

        }

        private async void AddPictureList(object obj)
        {
            
            
            try
            {
                // Off while the camera or gallery is shown, so the page disappearing meanwhile
                // does not trigger the save prompt.
                AskForSave = false;
                string result = await DisplayActionSheet(BraleTec.Resources.AppResource.Text_SelectImageSource, BraleTec.Resources.AppResource.Field_Cancel, null, BraleTec.Resources.AppResource.Text_TakePicture, BraleTec.Resources.AppResource.Text_ChooseFromGallery);

                if (result == BraleTec.Resources.AppResource.Text_TakePicture)
                {

                    string imagePath = await AddController.TakePicture();
                    // An empty path, for example when nothing was picked, adds nothing, but the
                    // page is still rebuilt.
                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        AddController.AddPicture(imagePath);
                    }
                    await BuildContent();
                }

                else if (result == BraleTec.Resources.AppResource.Text_ChooseFromGallery)
                {
                    string imagePath = await AddController.SelectPicture();
                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        AddController.AddPicture(imagePath);
                    }
                    await BuildContent();

                }
                // Turned back on only after the page has been rebuilt.
                AskForSave = true;
            }
            
            catch(Exception e)
            {
                // Cancelling the camera or gallery ends in a TaskCanceledException, which is not
                // reported as an error. The save prompt is asked for again either way.
                AskForSave = true;
                if (e.InnerException is not TaskCanceledException) EventHandledController.ErrorHandler.SendError(e);
            }
           
        }

        /// <summary>
        /// Replaces the picture in the given slot, showing the same source choice as
        /// AddPictureList.
        /// </summary>
        private async void SetPictureList(int ItemNumber)
        {
            try
            {
                AskForSave = false;
                string result = await DisplayActionSheet(BraleTec.Resources.AppResource.Text_SelectImageSource, BraleTec.Resources.AppResource.Field_Cancel, null, BraleTec.Resources.AppResource.Text_TakePicture, BraleTec.Resources.AppResource.Text_ChooseFromGallery);

                if (result == BraleTec.Resources.AppResource.Text_TakePicture)
                {

                    string imagePath = await AddController.TakePicture();
                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        AddController.UpdatePicture(ItemNumber, imagePath);
                    }
                    else
                    {
                        // Unlike adding, an empty path here deletes the slot instead of keeping
                        // the old picture.
                        imgPictureList[ItemNumber].Source = null;
                        AddController.RemovePictureList(ItemNumber);
                    }
                    await BuildContent();
                }

                else if (result == BraleTec.Resources.AppResource.Text_ChooseFromGallery)
                {
                    string imagePath = await AddController.SelectPicture();
                    if (!string.IsNullOrEmpty(imagePath))
                    {
                        AddController.UpdatePicture(ItemNumber, imagePath);
                    }
                    else
                    {
                        imgPictureList[ItemNumber].Source = null;
                        AddController.RemovePictureList(ItemNumber);
                    }
                    await BuildContent();

                }
                AskForSave = true;
            }
            catch(Exception e)
            {
                AskForSave = true;
                // As in AddPictureList, a cancellation wrapped as a TaskCanceledException is not
                // reported, and the prompt is turned back on either way.
                if (e.InnerException is not TaskCanceledException) EventHandledController.ErrorHandler.SendError(e);
            }
        }

        private void Params_OnIsLoadingChanged(string text)
        {

            if (string.IsNullOrEmpty(text))
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            else
            {
                // Any existing overlay is hidden before the new one is shown, so a change of text
                // replaces the overlay instead of stacking; empty or null text only hides it.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(text, Acr.UserDialogs.MaskType.Black);
                

            }

        }

        protected override void OnDisappearing()
        {
            // On iOS the unsaved-change check runs when the page disappears; on Android it runs
            // from the back button instead.
            if (OperatingSystem.IsIOS())
            {
                SaveChangesIfAny();
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Once popped the page is done, so it stops following the loading text.
        /// </summary>
        protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            if (args.NavigationType == NavigationType.Pop)
            {
                Params.OnIsLoadingChanged -= Params_OnIsLoadingChanged;
            }
            base.OnNavigatedFrom(args);
        }

        protected override bool OnBackButtonPressed()
        {
            if (OperatingSystem.IsAndroid())
            {
                SaveChangesIfAny();
            }
            return base.OnBackButtonPressed();
        }

        private async Task SendRemark()
        {
            if (BDE)
            {
                // The BDE remark goes out with 0 as the PZE id and the BDE id with its offline
                // flag; the PZE branch mirrors this with the ids swapped.
                await AddController.SendRemark(Mission.BDEComment, 0, Params.BDEID,Params.IsBDEIDOffline);

            }
            else
            {
                await AddController.SendRemark(Mission.PZEComment, Params.PZEID, 0 ,Params.IsPZEIDOffline);
            }
        }

        private void SaveChangesIfAny()
        {


            // Both a detected change and AskForSave are needed; after Send, for example,
            // AskForSave is false and no prompt appears.
            if (AddController.IsChanged(OriginalComment,OriginalPictureList) && AskForSave)
            {
                // The prompt is queued on the main thread, so this method returns and navigation
                // goes on without waiting for the answer.
                MainThread.BeginInvokeOnMainThread(async () =>
                {

                    string dialogResult = await DisplayActionSheet(BraleTec.Resources.AppResource.Text_QuestionBemerkungSave, BraleTec.Resources.AppResource.Field_Cancel, null, BraleTec.Resources.AppResource.Field_Yes, BraleTec.Resources.AppResource.Field_No);

                    if (dialogResult == BraleTec.Resources.AppResource.Field_Yes)
                    {
                        await SendRemark();
                    }
                    // Cancel matches neither branch, leaving the edited values in the mission.
                    if (dialogResult == BraleTec.Resources.AppResource.Field_No)
                    {
                        if (BDE) 
                        { 
                            Mission.BDEComment = OriginalComment;
                            // The snapshot list itself is written back, or null if the mission had
                            // none.
                            Mission.BDEPictureList = OriginalPictureList;
                        }
                        else 
                        {
                            Mission.PZEComment = OriginalComment;
                            Mission .PZEPictureList = OriginalPictureList;
                        }
                    }
                });
            }




        }
    }
}
