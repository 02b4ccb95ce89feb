using System;
using Financial.helpers;
using Financial.models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Financial.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationFormScreen : ContentPage
    {
        /// <summary>
        /// Application type passed in by the opening screen and sent unchanged as applicationType;
        /// null when the parameterless constructor is used.
        /// </summary>
        private string type;
        string alertMsg = "";
        /// <summary>
        /// Base64 payloads of the chosen attachments, copied into the request as they are.
        /// </summary>
        string pictureImage, panImage, aadharFrontImage, aadharBackImage, pdfFile;
        public ApplicationFormScreen()
        {
            InitializeComponent();
		}

        public ApplicationFormScreen(string type)
        {
            this.type = type;
            InitializeComponent();
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Returns true when a check fails, leaving the message in alertMsg for the caller to show.
        /// Checks run in form order and stop at the first failure, so the user fixes one field at a
        /// time; text fields come before attachments.
        /// </summary>
        private bool checkValidation()
        {
            bool isError = false;
            if (NameEntry == null || NameEntry.Text == null || NameEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Name field";
                NameEntry.Focus();
                return isError;
            }
            else if (AddressEntry == null || AddressEntry.Text == null || AddressEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Address field";
                AddressEntry.Focus();
                return isError;
            }
            else if (PincodeEntry == null || PincodeEntry.Text == null || PincodeEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Pincode field";
                PincodeEntry.Focus();
                return isError;
            }
            else if (StateEntry == null || StateEntry.Text == null || StateEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the State field";
                StateEntry?.Focus();
                return isError;
            }
            else if (MobileNumberEntry == null || MobileNumberEntry.Text == null || MobileNumberEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Mobile Number field";
                MobileNumberEntry.Focus();
                return isError;
            }
            else if (MobileNumberEntry.Text.Trim().Length != 10)
            {
                isError = true;
                alertMsg = "Please enter the Mobile Number field";
                MobileNumberEntry.Focus();
                return isError;
            }
            else if (EmailEntry == null || EmailEntry.Text == null || EmailEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the EmailId field";
                EmailEntry.Focus();
                return isError;
            }
            else if (!GeneralConstants.IsValid(EmailEntry.Text))
            {
                isError = true;
                alertMsg = "Please enter valid EmailId";
                EmailEntry.Focus();
                return isError;
            }
            else if (AmountEntry == null || AmountEntry.Text == null || AmountEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Amount field";
                AmountEntry.Focus();
                return isError;
            }
            else if (long.Parse(AmountEntry.Text.Trim()) < 1000000)
            {
                isError = true;
                alertMsg = "Please enter the Amount more than 1000000";
                AmountEntry.Focus();
                return isError;
            }
            else if (PanCardEntry == null || PanCardEntry.Text == null || PanCardEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Pan Card field";
                PanCardEntry.Focus();
                return isError;
            }
            else if (AadharCardEntry == null || AadharCardEntry.Text == null || AadharCardEntry.Text.Trim().Equals(""))
            {
                isError = true;
                alertMsg = "Please enter the Aadhar Card field";
                AadharCardEntry?.Focus();
                return isError;
            }
            else if (pictureImage == null || pictureImage.Equals(""))
            {
                isError = true;
                alertMsg = "Please select the Profile picture";
                return isError;
            }
            else if (panImage == null || panImage.Equals(""))
            {
                isError = true;
                alertMsg = "Please select the Pan front picture";
                return isError;
            }
            else if (aadharFrontImage == null || aadharFrontImage.Equals(""))
            {
                isError = true;
                alertMsg = "Please select the Aadhar front picture";
                return isError;
            }
            else if (aadharBackImage == null || aadharBackImage.Equals(""))
            {
                isError = true;
                alertMsg = "Please select the Aadhar back picture";
                return isError;
            }
            else if (pdfFile == null || pdfFile.Equals(""))
            {
                isError = true;
                alertMsg = "Please select the PDF file";
                return isError;
            }
            return isError;
        }
        /// <summary>
        /// Validation must pass before anything is sent; on failure only the first error message is
        /// shown.
        /// </summary>
        void Submit_Clicked(object sender, EventArgs e)
        {
            if (checkValidation())
            {
                DisplayAlert("", alertMsg, "OK");
            }
            else
            {
                callCreateApplication();
            }
        }
        /// <summary>
        /// Checks only the last character, which covers typing one character at a time. Assigning
        /// Text raises TextChanged again, so this handler re-enters with the shortened text.
        /// </summary>
        private void MobileNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            String numberStr = MobileNumberEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    MobileNumberEntry.Text = numberStr;
                }
                // Caps the entry at 10 characters by dropping the newest one, e.g. an 11th digit
                // typed is removed.
                if (numberStr.Length > 10)
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    MobileNumberEntry.Text = numberStr;
                }
            }
        }
        private void Pincode_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            String numberStr = PincodeEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    PincodeEntry.Text = numberStr;
                }
                // Caps the pincode at 6 characters.
                if (numberStr.Length > 6)
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    PincodeEntry.Text = numberStr;
                }
            }
        }
        private void Aadhar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            String numberStr = AadharCardEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    AadharCardEntry.Text = numberStr;
                }
                // Caps the Aadhar entry at 16 characters.
                if (numberStr.Length > 16)
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    AadharCardEntry.Text = numberStr;
                }
            }
        }
        /// <summary>
        /// Assigning the upper-cased text raises TextChanged again; on that pass the text is
        /// already upper case, so assigning it changes nothing and the handler stops re-entering.
        /// </summary>
        private void PanCard_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            String numberStr = PanCardEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                PanCardEntry.Text = numberStr.ToUpper();
            }
        }
        /// <summary>
        /// Filters non-digit characters the same way as the other numeric fields but sets no length
        /// cap; the minimum is enforced only on submit.
        /// </summary>
        private void Amount_TextChanged(object sender, TextChangedEventArgs e)
        {
            var oldText = e.OldTextValue;
            var newText = e.NewTextValue;
            String numberStr = AmountEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    AmountEntry.Text = numberStr;
                }
            }
        }
        /// <summary>
        /// Shows the overlay for the whole request; every branch below, including the catch, hides
        /// it again, so a new exit path must also set overlay.IsVisible to false or the form stays
        /// blocked.
        /// </summary>
        public async void callCreateApplication()
        {
            try
            {
                this.overlay.IsVisible = true;
                string str = "";

                RequestApplicationForm requestIndi = new RequestApplicationForm();
                // Reads the signed-in user's number from the shared registration response, so that
                // response must be loaded before this screen submits.
                requestIndi.userMobile = GeneralConstants.responseRegistration.dataDetails.MobileNumber;
                requestIndi.ApplicationName = NameEntry.Text.Trim();
                requestIndi.Address = AddressEntry.Text.Trim();
                requestIndi.Pincode = PincodeEntry.Text.Trim();
                requestIndi.State = StateEntry.Text.Trim();
                requestIndi.Mobile = MobileNumberEntry.Text.Trim();
                requestIndi.Email = EmailEntry.Text.Trim();
                requestIndi.LoadAmt = AmountEntry.Text.Trim();
                requestIndi.PanCardNum = PanCardEntry.Text.Trim();
                requestIndi.AadharNum = AadharCardEntry.Text.Trim();
                requestIndi.UserImg = pictureImage;
                requestIndi.PanCardImg = panImage;
                requestIndi.AadharFrontImg = aadharFrontImage;
                requestIndi.AadharBackImg = aadharBackImage;
                requestIndi.BankStatementImg = pdfFile;

                requestIndi.applicationType = type;

                str = JsonConvert.SerializeObject(requestIndi);

                var strResponse = await App.WebserviceManager.CallRestServices(GeneralConstants.ApplicationModule, str, GeneralConstants.ContentTypeApplicationJson);
               
                // The service manager's result is read as a string: an empty string or the
                // literals "Failed" and "Exception" mean the request did not complete, and
                // anything else is parsed as a ResponseRegistration JSON body.
                if (!strResponse.Equals(""))
                {
                    if (strResponse.Equals("Failed") || strResponse.Equals("Exception"))
                    {
                        this.overlay.IsVisible = false;
                        await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                    }
                    else
                    {
                        var ResponsePerson = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
                        if (ResponsePerson.Status.Equals("OK"))
                        {
                            this.overlay.IsVisible = false;

                            // Clears the shared registration flag after a successful submission,
                            // so other screens that read CanApply see that this user has already
                            // applied.
                            GeneralConstants.responseRegistration.dataDetails.CanApply = false;
                            await DisplayAlert("", "Application sent successfully. We will contact you via mobile number.", "OK");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            this.overlay.IsVisible = false;
                            await DisplayAlert("", ResponsePerson.Message != null ? ResponsePerson.Message : "", "OK");
                        }
                    }
                }
                else
                {
                    this.overlay.IsVisible = false;
                    await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                }
            }
            catch (Exception e)
            {
                this.overlay.IsVisible = false;
            }
        }

        void Picture_Tapped(object sender, EventArgs e)
        {
            chooseGalleryOrCamera("Picture");
        }

        void PdfFile_Clicked(object sender, EventArgs e)
        {
            PickAndShowFile(null);
        }

        void PAN_Tapped(object sender, EventArgs e)
        {
            chooseGalleryOrCamera("Pan");
        }

        void AadharFront_Tapped(object sender, EventArgs e)
        {
            chooseGalleryOrCamera("AadharFront");
        }

        void AadharBack_Tapped(object sender, EventArgs e)
        {
            chooseGalleryOrCamera("AadharBack");
        }

        private async void PickAndShowFile(string[] fileTypes)
        {
            try
            {
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    // Accepts the file by its name ending only; the content is not inspected. A
                    // name ending in "pdf" with no dot also passes.
                    if (file.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        // Stores the whole file as Base64, which adds about a third in size, e.g.
                        // a 3 MB PDF becomes about 4 MB of text.
                        pdfFile = Convert.ToBase64String(file.DataArray);
                        btnText.Text = "Upload Again";
                        infoText.Text = "Bank Statement (Last 6 Months) Uploaded : ";
                    }
                    else
                    {
                        await DisplayAlert("File Not Supported", "Selected file is not pdf.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("File Not Supported", "Selected file is not pdf.", "OK");
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("File Not Supported", "Selected file is not pdf.", "OK");
            }
        }

        /// <summary>
        /// Both choices go to the same method; the action text picks the source there, so the
        /// strings "Camera" and "Photos" must match in both places. Cancel or dismissing the sheet
        /// does nothing.
        /// </summary>
        public async void chooseGalleryOrCamera(string type)
        {
            var action = await DisplayActionSheet("Choose", "Cancel", null, "Camera", "Photos");

            if (action == "Camera")
            {
                browseImageFromGallery(type, action);
            }
            else if (action == "Photos")
            {
                browseImageFromGallery(type, action);
            }
        }
        /// <summary>
        /// Copies the stream to the end in 16 KB (16384-byte) chunks and returns all bytes; an
        /// empty stream gives an empty array.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// The type string chooses which field and preview receive the image; it must be one of
        /// "Picture", "Pan", "AadharFront" or "AadharBack", otherwise the image is read and resized
        /// but stored nowhere.
        /// </summary>
        private async void browseImageFromGallery(String type, String action)
        {
            if (action == "Photos")
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }
                // Asks the media plugin for a picture scaled to 50 percent before it is resized
                // again below.
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 50
                });

                if (file == null)
                    return;
                // Resizes the image to fit within 1024 by 768 before encoding, keeping the upload
                // size bounded.
                var img = await ImageResizer.ResizeImage(ReadFully(file.GetStream()), 1024f, 768f);
                byte[] resizedImage = img;
                if (type.Equals("Picture"))
                {
                    pictureImage = Convert.ToBase64String(resizedImage);
                    // The factory makes a new MemoryStream on each call, so the image source can
                    // read the bytes again whenever it reloads.
                    PictureImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
                else if (type.Equals("Pan"))
                {
                    panImage = Convert.ToBase64String(resizedImage);
                    PanImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
                else if (type.Equals("AadharFront"))
                {
                    aadharFrontImage = Convert.ToBase64String(resizedImage);
                    AadharFrontImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
                else if (type.Equals("AadharBack"))
                {
                    aadharBackImage = Convert.ToBase64String(resizedImage);
                    AadharBackImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
            }
            else if (action == "Camera")
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }
                // The photo is saved under the same directory and name each time.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 50
                });

                if (file == null)
                    return;
                var img = await ImageResizer.ResizeImage(ReadFully(file.GetStream()), 1024f, 768f);
                byte[] resizedImage = img;
                if (type.Equals("Picture"))
                {
                    pictureImage = Convert.ToBase64String(resizedImage);
                    PictureImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
                else if (type.Equals("Pan"))
                {
                    panImage = Convert.ToBase64String(resizedImage);
                    PanImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
                else if (type.Equals("AadharFront"))
                {
                    aadharFrontImage = Convert.ToBase64String(resizedImage);
                    AadharFrontImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
                else if (type.Equals("AadharBack"))
                {
                    aadharBackImage = Convert.ToBase64String(resizedImage);
                    AadharBackImage.Source = ImageSource.FromStream(() => new MemoryStream(resizedImage));
                }
            }
        }
    }
}
