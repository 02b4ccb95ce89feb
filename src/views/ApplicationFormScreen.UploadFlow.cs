/*
 * Collects a loan applicant's personal details, ID-document photos and a bank-statement file on
 * one page, then uploads them. Text-changed handlers check field lengths, reformat the amount and
 * fill the state from a pincode lookup, each overwriting one shared validity flag. Tap handlers
 * copy a picked photo to a path supplied by App, and the PDF handler records the chosen file path
 * in filePath. Submit runs PersonalDetailsValidation, then UploadFile for each image path held on
 * App, then ConvertPDFtoBase64 for the statement, and pushes BankStatementScreen unless validation
 * fails, a step returns "tokenExpiry" or no image was uploaded. Each upload refreshes the token
 * first and starts itself over when the refresh returns "440".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Financial.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationFormScreen : ContentPage
    {
        /// <summary>
        /// Metadata of the images uploaded successfully during the current submit; cleared at the
        /// start of each submit and written as a JSON array to App.uploadFile.
        /// </summary>
        List<UploadFileModel> files = new List<UploadFileModel>();
        /// <summary>
        /// Last photo returned by the media picker; disposed before the next pick so only one
        /// picked MediaFile is held at a time.
        /// </summary>
        MediaFile file;
        /// <summary>
        /// Result string of the latest UploadFile call: "" until a post completes, then "success".
        /// </summary>
        string message = "";
        /// <summary>
        /// imgPath is the copy destination for the current photo pick, bugtype names the document
        /// being picked, and filePath holds the chosen bank statement, which
        /// PersonalDetailsValidation requires to be non-null.
        /// </summary>
        string imgPath ,bugtype, filePath;
        /// <summary>
        /// Single flag shared by every text-changed handler, so it reflects only the field edited
        /// most recently.
        /// </summary>
        bool isValid;
        /// <summary>
        /// Reset to 0 by each photo tap handler.
        /// </summary>
        int count = 0;

        public ApplicationFormScreen()
        {
            InitializeComponent();
        }

        //On PAN card text changed checks if 10 digit entered.
        void PanCard_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Only length is checked: any 10 characters set the flag, nine or eleven clear it.
            if (PanCardEntry.Text.Length == 10)
                isValid = true;
            else
                isValid = false;
        }

        //On Aadhar card text changed checks if 12 digit entered.
        void Aadhar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Only length is checked: exactly 12 characters set the flag, whatever they are.
            if (AadharCardEntry.Text.Length == 12)
                isValid = true;
            else
                isValid = false;
        }

        //on Amount entry text changed converts the value in INR format
        void Amount_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (AmountEntry.Text != "")
            {
                double amount = Convert.ToDouble(AmountEntry.Text);
                // The n0 format rounds to a whole number and adds group separators; with comma
                // grouping, 5000000 becomes "5,000,000".
                AmountEntry.Text = string.Format("{0:n0}", amount);

                // Separators are stripped before the comparison, so "5,000,000" gives 5000000,
                // which is not greater than the limit and clears the flag, while 5000001 sets it;
                // PersonalDetailsValidation rejects only values below 5000000, so exactly 5000000
                // passes there.
                if (Convert.ToInt32(AmountEntry.Text.Replace(",","")) > 5000000)//50 laksh = 50*100000
                {
                    isValid = true;
                }
                else
                    isValid = false;
            }
        }

        //On Mobile number text Changed checks if 10 digits are entered
        void MobileNumber_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Exactly 10 characters set the flag; whether they are digits is not checked here.
            if (MobileNumberEntry.Text.Length == 10)
                isValid = true;
            else
                isValid = false;
        }

        /// <summary>
        /// On pincode text changed.
        /// if 6 digits are entered triggers an Get API and shows the respective
        /// state in the State entry
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args</param>
        async void Pincode_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Any length other than 6 clears the flag without touching StateEntry, so a state from
            // an earlier lookup stays shown.
            if (PincodeEntry.Text.Length != 6)
                isValid = false;
            else
            {
                // The six-character pincode is appended to the lookup service's path.
                string url = "https://api.postalpincode.in/pincode/" + PincodeEntry.Text;

                // A null response leaves StateEntry and the flag unchanged.
                var response = await App.TodoManager.GetSecureAPIAsync(url);

                if (response != null)
                {
                    // The reply is read as a dynamic JSON array whose first element carries Status
                    // and a PostOffice list.
                    var pincodeResults = JsonConvert.DeserializeObject<dynamic>(response);
                    var pincodeResult = pincodeResults[0];
                    if (pincodeResult.Status == "Success")
                    {
                        // The state is taken from the first post office listed for the pincode.
                        var postOffice = pincodeResults[0].PostOffice[0];

                        StateEntry.Text = postOffice.State;
                        isValid = true;
                    }
                    else
                    {
                        // Any status other than "Success" clears the state, which
                        // PersonalDetailsValidation then reports as missing.
                        StateEntry.Text = "";
                        isValid = false;
                    }
                }
            }
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            App.GoBack();
        }
        #region-----Image Upload Events--------
        /// <summary>
        /// Lets the user pick a photo and copies it to the path App.selectImageType returns;
        /// AadharFront_Tapped, AadharBack_Tapped and Picture_Tapped repeat these steps with their
        /// own bugtype.
        /// </summary>
        async void PAN_Tapped(object sender, EventArgs e)
        {
            count = 0;
            bugtype = "PAN";

            imgPath = App.selectImageType();

            // Without pick support the alert is shown and neither the held file nor the
            // destination is changed.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }

            // The previous pick is released before it is replaced.
            file?.Dispose();
            // PhotoSize.Small asks the plugin to shrink the picked image.
            file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.Small,
            });

            // A canceled pick returns null and leaves any earlier copy at imgPath in place.
            if (file == null)
                return;

            // File.Copy without overwrite throws when the destination exists, so an earlier copy
            // is deleted first.
            if (File.Exists(imgPath))
                File.Delete(imgPath);

            // Copying gives the photo a location at imgPath that does not depend on the picker's
            // MediaFile.
            File.Copy(file.Path, imgPath);
        }
        /// <summary>
        /// Same steps as PAN_Tapped, recording "AADHAR_FRONT" as bugtype.
        /// </summary>
        async void AadharFront_Tapped(object sender, EventArgs e)
        {
            count = 0;
            bugtype = "AADHAR_FRONT";

            imgPath = App.selectImageType();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }

            file?.Dispose();
            file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.Small,
            });

            if (file == null)
                return;

            if (File.Exists(imgPath))
                File.Delete(imgPath);

            File.Copy(file.Path, imgPath);
        }
        /// <summary>
        /// Same steps as PAN_Tapped, recording "AADHAR_BACK" as bugtype.
        /// </summary>
        async void AadharBack_Tapped(object sender, EventArgs e)
        {
            count = 0;
            bugtype = "AADHAR_BACK";

            imgPath = App.selectImageType();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }

            file?.Dispose();
            file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.Small,
            });

            if (file == null)
                return;

            if (File.Exists(imgPath))
                File.Delete(imgPath);

            File.Copy(file.Path, imgPath);
        }
        /// <summary>
        /// Same steps as PAN_Tapped, recording "PICTURE" as bugtype.
        /// </summary>
        async void Picture_Tapped(object sender, EventArgs e)
        {
            count = 0;
            bugtype = "PICTURE";

            imgPath = App.selectImageType();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }

            file?.Dispose();
            file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.Small,
            });

            if (file == null)
                return;

            if (File.Exists(imgPath))
                File.Delete(imgPath);

            File.Copy(file.Path, imgPath);
        }
        #endregion

        /// <summary>
        /// On upload pdf click
        /// Browses the documents in device where user can pick a pdf file.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args</param>
        async void PdfFile_Clicked(object sender, EventArgs e)
        {
            // Cleared before picking, so a canceled pick also drops any earlier choice and
            // validation then asks for the statement again.
            filePath = null;

            FileData fileData = await CrossFilePicker.Current.PickFile();

            if (fileData == null)
            {
                await DisplayAlert("Error", "Couldn't upload Document", "OK");
                return; // user canceled file picking
            }

            // Only the path is kept; the file is read later by ConvertPDFtoBase64.
            filePath = fileData.FilePath;
        }

        // On Submit button click
        //Checks the validation for fields entered
        // if validation fails returns back 
        // On success,
        //Checks if PanImageFile exists and calls upload pan API and adds the pan image path in list
        // Checks if AadharImageFile exists and calls upload Aadhar API and adds the Aadhar image path in list
        // Checks if aadharFrontImage exists and calls upload Aadhar  front image API and adds the Aadhar front image path in list
        // Checks if AadharBackImage exists and calls upload Aadhar back image API and adds the Aadhar BAck image path in list
        // Checks if PictureImage exists and calls upload  image API and adds the  image path in list
        // Finally calls the Upload Bank statement API and adds the Pdf path.
        // on success calls the next screen -> BankStatementScreen(additional details screen)
        async void Submit_Clicked(object sender, EventArgs e)
        {
            #region---Validates entered data and proceed to post on success
            // On failure PersonalDetailsValidation has already filled infoText and shown the
            // overlay; the alert repeats that text and Button_Clicked then hides the overlay
            // again.
            if (!PersonalDetailsValidation())
            {
                await DisplayAlert("Message", infoText.Text, "OK");
                Button_Clicked(sender, e);
                return;
            }
            else
            {
                // The overlay stays up during the uploads; each early return below hides it,
                // either here or inside UploadFile.
                overlay.IsVisible = true;
                // Cleared so a second submit does not list images from the first.
                files.Clear();
                #region  Pan image post
                // An image is uploaded only when its App path is non-blank and the file exists;
                // the five blocks below differ only in file name, bugtype, extension and media
                // type.
                if (App.PanImageFile.Trim() != "" && File.Exists(App.PanImageFile))
                {
                    UploadFileModel Pan = new UploadFileModel();
                    // Empty strings are kept by NullValueHandling.Ignore in UploadFile, so Content
                    // and FileDescription still appear in the serialized metadata.
                    Pan.Content = "";
                    Pan.FileStatus = 10;
                    Pan.FileName = "PAN.png";
                    Pan.FileDescription =  "";
                    Pan.BugType = "PAN";
                    Pan.Extension = ".png";
                    Pan.MediaType =  "IMAGE PNG";

                    // UploadFile returns "success", "tokenExpiry" or ""; "tokenExpiry" ends the
                    // submit, while any other non-success result just leaves this image out of
                    // files.
                    var response = await UploadFile(Pan, App.PanImageFile);

                    if (response == "success")
                        files.Add(Pan);
                    else if (response == "tokenExpiry")
                        return;
                }
                #endregion
                #region  Aadhar image  post
                if (App.AadharImageFile.Trim() != "" && File.Exists(App.AadharImageFile))
                {
                    UploadFileModel Aadhar = new UploadFileModel();
                    Aadhar.Content = "";
                    Aadhar.FileStatus = 10;
                    Aadhar.FileName = "AADHAR.png";
                    Aadhar.FileDescription = "";
                    Aadhar.BugType =  "AADHAR";
                    Aadhar.Extension = ".png";
                    Aadhar.MediaType =  "IMAGE PNG";

                    var response = await UploadFile(Aadhar, App.AadharImageFile);

                    if (response == "success")
                        files.Add(Aadhar);
                    else if (response == "tokenExpiry")
                        return;

                }
                #endregion
                #region   Aadhar Front Image post
                if (App.AadharFrontImagepath.Trim() != "" && File.Exists(App.AadharFrontImagepath))
                {
                    UploadFileModel AadharFront = new UploadFileModel();
                    AadharFront.Content = "";
                    AadharFront.FileStatus = 10;
                    AadharFront.FileName = "AADHAR_FRONT.png";
                    AadharFront.FileDescription = "";
                    AadharFront.BugType = "AADHAR_FRONT";
                    AadharFront.Extension = ".png";
                    AadharFront.MediaType =  "IMAGE PNG";

                    var response = await UploadFile(AadharFront, App.AadharFrontImagepath);

                    if (response == "success")
                        files.Add(AadharFront);
                    else if (response == "tokenExpiry")
                        return;

                }
                #endregion
                #region  Aadhar back image post
                if (App.AadharBackImageFile.Trim() != "" && File.Exists(App.AadharBackImageFile))
                {
                    UploadFileModel AadharBack = new UploadFileModel();
                    AadharBack.Content = "";
                    AadharBack.FileStatus = 10;
                    AadharBack.FileName =  "AADHAR_BACK.png";
                    AadharBack.FileDescription =  "";
                    AadharBack.BugType = "AADHAR_BACK";
                    AadharBack.Extension = ".png";
                    AadharBack.MediaType = "IMAGE PNG";

                    var response = await UploadFile(AadharBack, App.AadharBackImageFile);

                    if (response == "success")
                        files.Add(AadharBack);
                    else if (response == "tokenExpiry")
                        return;

                }
                #endregion
                #region  Image Post
                if (App.PictureFile.Trim() != "" && File.Exists(App.PictureFile))
                {
                    UploadFileModel Image = new UploadFileModel();
                    Image.Content = "";
                    Image.FileStatus = 10;
                    // The picture is described as JPG, while the other four images are PNG.
                    Image.FileName =  "PICTURE.jpg";
                    Image.FileDescription =  "";
                    Image.BugType = "PICTURE" ;
                    Image.Extension = ".jpg";
                    Image.MediaType =  "IMAGE JPG";

                    var response = await UploadFile(Image, App.PictureFile);

                    if (response == "success")
                        files.Add(Image);
                    else if (response == "tokenExpiry")
                        return;

                }
                #endregion
                

                // At least one image must have uploaded here; validation only checked that one
                // path was non-blank, not that its upload succeeded.
                if (files.Count != 0)
                {
                    var jsonObject = JsonConvert.SerializeObject(files.ToArray());
                    // The metadata of all uploaded images is written as one JSON array, replacing
                    // the file's previous content.
                    File.WriteAllText(App.uploadFile, jsonObject);
                }
                else
                {
                    overlay.IsVisible = false;
                    await DisplayAlert("Message", "Please upload atleast one pic.", "OK");
                    return;
                }

                // On success the statement upload returns "content,fileName,extension,path".
                var path = await ConvertPDFtoBase64();

                // "tokenExpiry" here means no statement file was readable or the token was refused,
                // and navigation does not happen.
                if (path == "tokenExpiry")
                {
                    overlay.IsVisible = false;
                    return;
                }
                else
                {
                    // Base64 text contains no commas, so index 1 is the file name and index 2 the
                    // extension: for /docs/stmt.pdf, paths[1] is "stmt.pdf" and paths[2] is
                    // ".pdf".
                    var  paths = path.Split(',');

                    var extension = paths[2];

                    UploadFileModel bankstatement = new UploadFileModel();
                    bankstatement.Content = "";
                    bankstatement.FileStatus = 10;
                    // Only a ".pdf" suffix is removed, giving "stmt" in that example; other
                    // extensions stay in the name.
                    bankstatement.FileName= paths[1].Replace(".pdf","");
                    bankstatement.FileDescription=  "";
                    bankstatement.BugType = "BANKSTATEMENT";
                    // The extension keeps its leading dot, as Path.GetExtension returns it.
                    bankstatement.Extension=extension;
                    bankstatement.MediaType = "APPLICATION/PDF";
                    // The statement entry goes into the current user's file_info, not into the
                    // JSON file written above.
                    App.currentUser.file_info.Add(bankstatement);
                }
                overlay.IsVisible = false;

                // The next screen is pushed on App.currentView's navigation stack rather than this
                // page's.
                App.currentView.Navigation.PushAsync(new BankStatementScreen());
            }
            #endregion
        }

        #region---Common Methods---

        /// <summary>
        /// Personals the details validation.
        /// Checks if all fields are filled and have valid data inside
        /// </summary>
        /// <returns><c>true</c>, if details validation was personaled, <c>false</c> otherwise.</returns>
        public bool PersonalDetailsValidation()
        {
            // Checks run in a fixed order and stop at the first failure, which sets infoText,
            // hides btnText and shows the overlay; null and empty text both count as missing.
            if (NameEntry.Text == null || NameEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Name' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (AddressEntry.Text == null || AddressEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Address' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (PincodeEntry.Text == null || PincodeEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Pincode' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (StateEntry.Text == null || StateEntry.Text == "")
            {
                infoText.Text = "Incomplete 'State' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (MobileNumberEntry.Text == null || MobileNumberEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Mobile Number' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (MobileNumberEntry.Text.Length != 10)
            {
                infoText.Text = "Mobile number should be 10 digits";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (EmailEntry.Text == null || EmailEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Email ID' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (AmountEntry.Text == null || AmountEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Amount' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (Convert.ToInt32(AmountEntry.Text.Replace(",", "")) < 5000000)
            {
                infoText.Text = "Loan Amount should be minimum of 50 laksh";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (PanCardEntry.Text == null || PanCardEntry.Text == "")
            {
                infoText.Text = "Incomplete 'PAN Card number' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (PanCardEntry.Text.Length != 10)
            {
                infoText.Text = "Pan Card number should be 10 characters";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (AadharCardEntry.Text == null || AadharCardEntry.Text == "")
            {
                infoText.Text = "Incomplete 'Aadhar Card number' in personal details";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (AadharCardEntry.Text.Length != 12)
            {
                infoText.Text = "Aadhar Card number should be 12 digits";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (App.AadharImageFile.Trim() == "" && App.AadharFrontImagepath.Trim() == "" && App.AadharBackImageFile.Trim() == "" && App.PictureFile.Trim() == "" && App.PanImageFile.Trim() == "")
            {
                infoText.Text = "Upload atleast one image.";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }
            else if (filePath == null)
            {
                infoText.Text = "Please upload bank statemen.";
                infoText.IsVisible = true;
                btnText.IsVisible = false;
                overlay.IsVisible = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ok button click.
        /// Closes the dialog
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args</param>
        public void Button_Clicked(object sender, EventArgs e)
        {
            // Reverses the dialog state set by PersonalDetailsValidation: message hidden, button
            // text shown, overlay hidden.
            infoText.IsVisible = false;
            btnText.IsVisible = true;
            overlay.IsVisible = false;
        }

        /// <summary>
        /// This method uploads file and returns message on Success or token expiry. 
        /// </summary>
        /// <returns>message</returns>
        /// <param name="upload">Upload object</param>
        /// <param name="path">File path</param>
        async Task<string> UploadFile(UploadFileModel upload, String path)
        {
            // The message is reset first, so a missing file returns "" rather than a previous
            // result.
            message = "";
            if (File.Exists(path))
            {
                // Null properties are left out of the metadata JSON, which is saved only after a
                // successful post in the try block.
                var serialisedContent = JsonConvert.SerializeObject(upload, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                var fileDict = new Dictionary<string, string>();

                // The form fields name the document by its bugtype; with Extension ".png" the
                // format field is "fileformat_.png".
                fileDict.Add("type", "applicant_doc");
                fileDict.Add("name", upload.BugType);
                fileDict.Add("fileFormatType", "fileformat_" + upload.Extension);

                try
                {
                    var response = await App.TodoManager.RefreshTokenAsync();

                    // A result of "200" means the token is usable and the upload goes ahead. "440"
                    // triggers another refresh and a retry, whose result is returned. Any other value
                    // shows a credentials alert, resets the main page and stops the submit.
                    if (response == "200")
                    {
                        // The URL is built from the base URL, the user id and the application id;
                        // the file itself is passed to postFile by path.
                        await postFile(App.BaseURL + "rest/mb/secure/" + App.currentUser.user.id + "/applications/"
                                                                             + App.currentUser.application.application_id + "/uploadfile", path, fileDict);
                    }
                    else if (response == "440")
                    {
                        await App.TodoManager.RefreshTokenAsync();
                        // The retry runs UploadFile from the start, so it refreshes the token once
                        // more before posting; its result, including "tokenExpiry", is passed
                        // straight back.
                        return await UploadFile(upload, path);
                    }
                    else
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("Message", "Please check your credentials.", "OK");
                        // After the alert the main page is reset, and Submit_Clicked then returns
                        // without navigating.
                        App.SetMainPage("");
                        return "tokenExpiry";
                    }

                    // Only a posted file reaches this point.
                    message = "success";
                    // The serialized metadata is saved through a platform service to App.files.
                    DependencyService.Get<IAppVersionProvider>().SaveText(App.files, serialisedContent);
                    return message;
                }
                catch (Exception e)
                {
                    // An inner exception whose message is "Token Expired!" refreshes the token and
                    // posts again. Any other exception is shown and stops the submit.
                    if (e.InnerException?.Message == "Token Expired!")
                    {
                        var responses = await App.TodoManager.RefreshTokenAsync();

                        if (responses == "200")
                        {
                            await postFile(App.BaseURL + "rest/mb/secure/" + App.currentUser.user.id + "/applications/"
                                           + App.currentUser.application.application_id + "/uploadfile", path, fileDict);
                            // This path sets "success" without calling SaveText, and the value is
                            // returned by the last line of the method.
                            message = "success";
                        }
                        else if (responses == "440")
                        {
                            await App.TodoManager.RefreshTokenAsync();
                            return await UploadFile(upload, path);
                        }
                        else
                        {
                            overlay.IsVisible = false;
                            await DisplayAlert("Message", "Please check your credentials.", "OK");
                            App.SetMainPage("");
                            return "tokenExpiry";
                        }
                    }
                    else
                    {
                        overlay.IsVisible = false;
                        // The exception text is shown and "tokenExpiry" is returned so
                        // Submit_Clicked stops.
                        await DisplayAlert("Message", e.Message, "OK");
                        return "tokenExpiry";
                    }
                }
            }


            // Reached with "" when the file does not exist, and with "success" from the "Token
            // Expired!" retry.
            return message;
        }

        /// <summary>
        /// Converts the user submitted pdf data to Base64 encoding 
        /// </summary>
        /// <returns>Base64 string</returns>
        async Task<string> ConvertPDFtoBase64()
        {
            byte[] PDFAsBytes = null;

            // Works on a local copy of filePath; when that file does not exist, "tokenExpiry" is
            // returned and Submit_Clicked stops.
            string filepath = filePath;

            if (File.Exists(filepath))
            {
                // The whole file is read into memory; Base64 then grows it by a third, so every 3
                // bytes become 4 characters.
                PDFAsBytes = File.ReadAllBytes(filepath);
                if (PDFAsBytes != null)
                {
                    string fileName = System.IO.Path.GetFileName(filepath);
                    var extension = System.IO.Path.GetExtension(filepath);

                    // The PDF bytes are sent Base64-encoded in the "file" form field, separately
                    // from the path handed to postFile.
                    var contents = Convert.ToBase64String(PDFAsBytes);

                    // The token is refreshed after encoding, so a "440" retry reads and encodes
                    // the file again.
                    var response = await App.TodoManager.RefreshTokenAsync();

                    if (response == "200")
                    {
                        var dict = new Dictionary<string, string>();

                        dict.Add("name", "BANK_STATEMENT");
                        dict.Add("type", "applicant_doc");
                        // With a .pdf file this field is "fileformat_.pdf".
                        dict.Add("file_format_type", "fileformat_" + extension);
                        dict.Add("file", contents);

                        await postFile(App.BaseURL + "rest/mb/secure/" + App.currentUser.user.id + "/applications/"
                                                                             + App.currentUser.application.application_id + "/uploadfile", filepath, dict);
                    }
                    else if (response == "440")
                    {
                        await App.TodoManager.RefreshTokenAsync();
                        return await ConvertPDFtoBase64();
                    }
                    else
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("Message", "Please check your credentials.", "OK");
                        App.SetMainPage("");
                        return "tokenExpiry";
                    }
                    // The parts are joined with commas in the order Submit_Clicked splits them:
                    // content, name, extension, path.
                    return contents + ',' + fileName + ',' + extension + ',' + filepath;
                }
                else
                {
                    return "tokenExpiry";
                }
            }
            return "tokenExpiry";
        }
        #endregion
    }
}
