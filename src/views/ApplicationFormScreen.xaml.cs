/*
 * Collects a loan application in a code-built form and posts it as JSON. InitializeComponent
 * creates every control and stores the inputs in fields. The TextChanged handlers trim each
 * keystroke as it is typed. The photo pickers and the PDF picker store Base64 strings in the
 * string fields. Submit runs checkValidation, which stops at the first missing or invalid value.
 * callCreateApplication then copies the fields into a RequestApplicationForm and shows the overlay
 * while the web service call runs.
 */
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
        /// Passed in by the second constructor and sent unchanged as applicationType. The
        /// parameterless constructor leaves it null.
        /// </summary>
        private string type;
        /// <summary>
        /// Written by checkValidation when a check fails and shown by Submit_Clicked. It keeps the
        /// last message until the next failing check overwrites it.
        /// </summary>
        string alertMsg = "";
        /// <summary>
        /// Base64 payloads for the request. They stay null until browseImageFromGallery or
        /// PickAndShowFile fills them, and checkValidation rejects null or empty values.
        /// </summary>
        string pictureImage, panImage, aadharFrontImage, aadharBackImage, pdfFile;

        /// <summary>
        /// Created in InitializeComponent. The handlers and callCreateApplication read them
        /// directly, so they must exist before any event fires.
        /// </summary>
        CustomEntry NameEntry, PincodeEntry, StateEntry, MobileNumberEntry, EmailEntry, AmountEntry, PanCardEntry, AadharCardEntry;
        Editor AddressEntry;
        Image PictureImage, PanImage, AadharFrontImage, AadharBackImage;
        Label infoText;
        Button btnText;
        /// <summary>
        /// Covers the whole root AbsoluteLayout with a grey layer and a spinner. It is hidden at
        /// build time, made visible when a request starts, and hidden again on every exit path of
        /// callCreateApplication.
        /// </summary>
        ContentView overlay;

        public ApplicationFormScreen()
        {
            // Calls the private builder below, which sets Content and assigns all the control
            // fields.
            InitializeComponent();
		}

        public ApplicationFormScreen(string type)
        {
            // Only stored here. The layout does not read it, so its order relative to building the
            // page does not matter.
            this.type = type;
            InitializeComponent();
        }

        //builds the page layout
        private void InitializeComponent()
        {
            BackgroundColor = Color.FromRgb(248, 247, 247);
            NavigationPage.SetHasNavigationBar(this, false);

            var labelColor = Color.FromRgb(37, 37, 37);
            var buttonColor = Color.FromRgb(39, 60, 159);

            T ForPlatform<T>(T iOS, T android)
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return iOS;
                if (Device.RuntimePlatform == Device.Android)
                    return android;
                return default(T);
            }

            Label FieldLabel(string text)
            {
                return new Label
                {
                    FontSize = 14,
                    Text = text,
                    Margin = new Thickness(15, 5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontAttributes = FontAttributes.None,
                    TextColor = labelColor,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
            }

            CustomEntry FieldEntry(bool numeric)
            {
                var entry = new CustomEntry
                {
                    Margin = new Thickness(5, 10, 0, 0),
                    FontSize = 14,
                    HeightRequest = 40,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black
                };
                entry.SetValue(CustomEntry.BorderColorProperty, Color.FromRgb(183, 183, 183));
                if (numeric)
                    entry.Keyboard = Keyboard.Numeric;
                return entry;
            }

            StackLayout Separator()
            {
                return new StackLayout
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 1,
                    BackgroundColor = Color.FromRgb(225, 225, 225)
                };
            }

            Image PickerImage()
            {
                return new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Source = "browse_pic.png"
                };
            }

            AbsoluteLayout ImagePicker(Image image, string caption, EventHandler tapped)
            {
                var picker = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0)
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                picker.GestureRecognizers.Add(tap);
                picker.Children.Add(image);
                picker.Children.Add(new Label
                {
                    FontSize = 12,
                    Text = caption,
                    Margin = new Thickness(0),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.None,
                    TextColor = labelColor,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                });
                return picker;
            }

            #region---Header---
            var backButton = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += Back_Tapped;
            backButton.GestureRecognizers.Add(backTap);
            backButton.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 55,
                WidthRequest = 55,
                Source = "back_icon.png",
                Margin = ForPlatform(new Thickness(5, 10, 25, 10), new Thickness(5, -10, 25, 10))
            });

            var title = new Label
            {
                FontSize = 20,
                Text = "Application Form",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = ForPlatform(new Thickness(0, 10, 0, 0), new Thickness(0, 5, 0, 0))
            };

            var bell = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0)
            };
            bell.Children.Add(new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                WidthRequest = 25,
                Source = "bellIcon.png",
                Margin = ForPlatform(new Thickness(25, 10, 25, 10), new Thickness(25, 5, 25, 10))
            });

            var header = new StackLayout
            {
                BackgroundColor = Color.FromRgb(103, 59, 183),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = ForPlatform(90d, 50d)
            };
            header.Children.Add(backButton);
            header.Children.Add(title);
            header.Children.Add(bell);
            #endregion

            #region---Form fields---
            NameEntry = FieldEntry(false);
            NameEntry.Placeholder = "Type Here";
            NameEntry.PlaceholderColor = Color.FromRgb(205, 206, 210);

            AddressEntry = new Editor
            {
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black
            };

            PincodeEntry = FieldEntry(true);
            PincodeEntry.TextChanged += Pincode_TextChanged;

            StateEntry = FieldEntry(false);

            MobileNumberEntry = FieldEntry(true);
            MobileNumberEntry.TextChanged += MobileNumber_TextChanged;

            EmailEntry = FieldEntry(false);

            AmountEntry = FieldEntry(true);
            AmountEntry.TextChanged += Amount_TextChanged;

            PanCardEntry = FieldEntry(false);
            PanCardEntry.TextChanged += PanCard_TextChanged;

            AadharCardEntry = FieldEntry(true);
            AadharCardEntry.TextChanged += Aadhar_TextChanged;

            PictureImage = PickerImage();
            PanImage = PickerImage();
            AadharFrontImage = PickerImage();
            AadharBackImage = PickerImage();

            var imageRow = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 100,
                Orientation = StackOrientation.Horizontal
            };
            imageRow.Children.Add(ImagePicker(PictureImage, "Picture", Picture_Tapped));
            imageRow.Children.Add(ImagePicker(PanImage, "PAN Card Front Picture", PAN_Tapped));
            imageRow.Children.Add(ImagePicker(AadharFrontImage, "Aadhar Front Picture", AadharFront_Tapped));
            imageRow.Children.Add(ImagePicker(AadharBackImage, "Aadhar back Picture", AadharBack_Tapped));

            infoText = FieldLabel("Bank Statement (Last 6 Months) : ");

            btnText = new Button
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = buttonColor,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 125,
                Text = "Upload (.pdf)",
                HeightRequest = 50,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                CornerRadius = 0
            };
            btnText.Clicked += PdfFile_Clicked;

            var statementRow = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            statementRow.Children.Add(infoText);
            statementRow.Children.Add(btnText);

            var submitButton = new Button
            {
                Margin = new Thickness(20, 10, 20, 10),
                BackgroundColor = buttonColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Submit",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                CornerRadius = 0
            };
            submitButton.Clicked += Submit_Clicked;

            var form = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(form, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(form, AbsoluteLayoutFlags.All);
            form.Children.Add(FieldLabel("Applicant Name : "));
            form.Children.Add(NameEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("Address : "));
            form.Children.Add(AddressEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("Pincode : "));
            form.Children.Add(PincodeEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("State : "));
            form.Children.Add(StateEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("Mobile Number : "));
            form.Children.Add(MobileNumberEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("E - Mail : "));
            form.Children.Add(EmailEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("Loan Amount (Min 50 laksh) : "));
            form.Children.Add(AmountEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("PAN Card Number : "));
            form.Children.Add(PanCardEntry);
            form.Children.Add(Separator());
            form.Children.Add(FieldLabel("Aadhar Card Number : "));
            form.Children.Add(AadharCardEntry);
            form.Children.Add(Separator());
            form.Children.Add(imageRow);
            form.Children.Add(statementRow);
            form.Children.Add(submitButton);
            #endregion

            #region---Page body---
            var card = new Frame
            {
                CornerRadius = 8,
                Margin = new Thickness(0),
                HasShadow = false,
                Opacity = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(card, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(card, AbsoluteLayoutFlags.All);

            var cardLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 20)
            };
            cardLayout.Children.Add(card);
            cardLayout.Children.Add(form);

            var scrollContent = new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            scrollContent.Children.Add(new Image
            {
                Source = "ofg.png",
                Margin = new Thickness(0, 25, 0, 0),
                WidthRequest = 70,
                HeightRequest = 60,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });
            scrollContent.Children.Add(cardLayout);

            var scroll = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = scrollContent
            };

            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentGrid.Children.Add(scroll);

            var mainGrid = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.Children.Add(header);
            Grid.SetRow(contentGrid, 1);
            mainGrid.Children.Add(contentGrid);

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);
            mainLayout.Children.Add(mainGrid);
            #endregion

            #region---Loading overlay---
            overlay = new ContentView
            {
                IsVisible = false,
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10, 0),
                Content = new ActivityIndicator
                {
                    WidthRequest = 110,
                    HeightRequest = 70,
                    IsRunning = true,
                    IsVisible = true,
                    Color = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }
            };
            AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.All);
            #endregion

            var root = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            root.Children.Add(mainLayout);
            root.Children.Add(overlay);

            Content = root;
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the page is removed.
            Navigation.PopAsync();
        }
        /// <summary>
        /// Returns true when validation fails, so callers treat true as "show alertMsg". Fields are
        /// checked in form order and the method returns at the first failure. Text fields get
        /// focus; the four pictures and the PDF only set a message. For example, with the name
        /// filled in and the address blank, it returns true with "Please enter the Address field".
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
            else if (!long.TryParse(AmountEntry.Text.Trim(), out long amount) || amount < 1000000)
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
        void Submit_Clicked(object sender, EventArgs e)
        {
            // The alert is not awaited. On success, callCreateApplication is async void, so this
            // handler returns immediately while the request runs.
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
        /// Only the newest last character is inspected: if it is not in
        /// GeneralConstants.MobileNumberString (lowercased), it is removed. Assigning Text raises
        /// TextChanged again, so the handler re-runs on the shortened value. Typing an 11th
        /// character gives length 11, and one character is dropped to return to 10.
        /// </summary>
        private void MobileNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            String numberStr = MobileNumberEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    MobileNumberEntry.Text = numberStr;
                }
                // Uses numberStr after any earlier removal, so the length limit is applied to the
                // already trimmed value.
                if (numberStr.Length > 10)
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    MobileNumberEntry.Text = numberStr;
                }
            }
        }
        /// <summary>
        /// Same last-character filter as the mobile field, with a maximum length of 6.
        /// </summary>
        private void Pincode_TextChanged(object sender, TextChangedEventArgs e)
        {
            String numberStr = PincodeEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    PincodeEntry.Text = numberStr;
                }
                if (numberStr.Length > 6)
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    PincodeEntry.Text = numberStr;
                }
            }
        }
        /// <summary>
        /// Same last-character filter, with a maximum length of 16.
        /// </summary>
        private void Aadhar_TextChanged(object sender, TextChangedEventArgs e)
        {
            String numberStr = AadharCardEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                String str = numberStr[numberStr.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains(str.ToLower()))
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    AadharCardEntry.Text = numberStr;
                }
                if (numberStr.Length > 16)
                {
                    numberStr = numberStr.Remove(numberStr.Length - 1);
                    AadharCardEntry.Text = numberStr;
                }
            }
        }
        private void PanCard_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Upper-cases the whole text on each change, so typed letters appear in capitals.
            String numberStr = PanCardEntry.Text;
            if (numberStr != null && !numberStr.Equals(""))
            {
                PanCardEntry.Text = numberStr.ToUpper();
            }
        }
        /// <summary>
        /// Same last-character filter with no length limit. The range is enforced later by
        /// long.TryParse in checkValidation.
        /// </summary>
        private void Amount_TextChanged(object sender, TextChangedEventArgs e)
        {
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
        /// Assumes checkValidation has passed: every Text.Trim() here would throw on null, and that
        /// exception would be caught and reported as a connection error. userMobile comes from the
        /// stored registration, separate from the mobile number typed into the form.
        /// </summary>
        public async void callCreateApplication()
        {
            try
            {
                this.overlay.IsVisible = true;
                RequestApplicationForm requestApplicationForm = new RequestApplicationForm();
                requestApplicationForm.userMobile = GeneralConstants.responseRegistration.dataDetails.MobileNumber;
                requestApplicationForm.ApplicationName = NameEntry.Text.Trim();
                requestApplicationForm.Address = AddressEntry.Text.Trim();
                requestApplicationForm.Pincode = PincodeEntry.Text.Trim();
                requestApplicationForm.State = StateEntry.Text.Trim();
                requestApplicationForm.Mobile = MobileNumberEntry.Text.Trim();
                requestApplicationForm.Email = EmailEntry.Text.Trim();
                requestApplicationForm.LoadAmt = AmountEntry.Text.Trim();
                requestApplicationForm.PanCardNum = PanCardEntry.Text.Trim();
                requestApplicationForm.AadharNum = AadharCardEntry.Text.Trim();
                requestApplicationForm.UserImg = pictureImage;
                requestApplicationForm.PanCardImg = panImage;
                requestApplicationForm.AadharFrontImg = aadharFrontImage;
                requestApplicationForm.AadharBackImg = aadharBackImage;
                requestApplicationForm.BankStatementImg = pdfFile;

                requestApplicationForm.applicationType = type;

                string json = JsonConvert.SerializeObject(requestApplicationForm);

                // The code treats an empty string, "Failed" or "Exception" as a transport failure.
                // Any other text is parsed as JSON.
                var strResponse = await App.WebserviceManager.CallRestServices(GeneralConstants.ApplicationModule, json, GeneralConstants.ContentTypeApplicationJson);
               
                if (!strResponse.Equals(""))
                {
                    if (strResponse.Equals("Failed") || strResponse.Equals("Exception"))
                    {
                        this.overlay.IsVisible = false;
                        await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                    }
                    else
                    {
                        // Parsed as ResponseRegistration, and only Status and Message are read. A
                        // body that is not valid JSON throws and lands in the catch below.
                        var responseApplication = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
                        if (responseApplication.Status.Equals("OK"))
                        {
                            this.overlay.IsVisible = false;

                            // Updates the shared registration data so later screens see that this
                            // user can no longer apply. The page is popped only after the alert is
                            // dismissed.
                            GeneralConstants.responseRegistration.dataDetails.CanApply = false;
                            await DisplayAlert("", "Application sent successfully. We will contact you via mobile number.", "OK");
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            this.overlay.IsVisible = false;
                            await DisplayAlert("", responseApplication.Message != null ? responseApplication.Message : "", "OK");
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
                // Every failure, including deserialisation errors and a missing registration
                // object, ends here with the same message. The overlay is hidden first so the
                // alert is not covered.
                this.overlay.IsVisible = false;
                await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
            }
        }

        void Picture_Tapped(object sender, EventArgs e)
        {
            // These tag strings must match the comparisons in browseImageFromGallery. Any other
            // tag would pick a photo but store nothing.
            chooseGalleryOrCamera("Picture");
        }

        void PdfFile_Clicked(object sender, EventArgs e)
        {
            // Opens the document picker; acceptance is decided inside PickAndShowFile.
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

        /// <summary>
        /// Accepts any file whose name ends in "pdf", ignoring case, so "statement.PDF" passes. The
        /// full file bytes are Base64 encoded in memory. A cancelled pick (null) or any exception
        /// shows the same "not pdf" alert and leaves the previous pdfFile untouched.
        /// </summary>
        private async void PickAndShowFile(string[] fileTypes)
        {
            try
            {
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    if (file.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        pdfFile = Convert.ToBase64String(file.DataArray);
                        // Changing the button and label text is the only visible sign that a
                        // statement is already held.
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

        public async void chooseGalleryOrCamera(string type)
        {
            // Choosing Cancel, or dismissing the sheet, returns a value that matches neither
            // branch, so nothing happens.
            var action = await DisplayActionSheet("Choose", "Cancel", null, "Camera", "Photos");

            if (action == "Camera")
            {
                // Both choices go to the same method, which branches on the action text.
                browseImageFromGallery(type, action);
            }
            else if (action == "Photos")
            {
                browseImageFromGallery(type, action);
            }
        }
        /// <summary>
        /// Copies the stream in 16 KB chunks until Read returns 0. A 40 KB stream, for example, is
        /// read as 16, 16 and 8 KB, then 0. The input stream is not disposed here; the caller's
        /// using block does that.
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
        /// Both branches get a MediaFile, read it fully, resize it with bounds of 1024 and 768, and
        /// then store the result twice. It is kept as Base64 for the request and as a preview in
        /// the matching Image. If the user cancels, the file is null and the method returns with
        /// nothing stored.
        /// </summary>
        private async void browseImageFromGallery(String type, String action)
        {
            if (action == "Photos")
            {
                // The check runs before opening the gallery, so an unsupported device gets an
                // alert instead of an exception.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 50
                });

                if (file == null)
                    return;
                byte[] resizedImage;
                // Disposes the MediaFile and its stream once the bytes are resized, so the preview
                // must use the copied byte array and not the file.
                using (file)
                using (var stream = file.GetStream())
                    resizedImage = await ImageResizer.ResizeImage(ReadFully(stream), 1024f, 768f);
                if (type.Equals("Picture"))
                {
                    pictureImage = Convert.ToBase64String(resizedImage);
                    // The lambda returns a new MemoryStream over the same bytes each time the
                    // source loads, so reloading the preview does not read a closed stream.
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
                // Both availability and support must be true; otherwise the method returns after
                // the alert with nothing changed.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }
                // Directory and Name set where Plugin.Media saves the captured photo. Each capture
                // uses the same name.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 50
                });

                if (file == null)
                    return;
                byte[] resizedImage;
                using (file)
                using (var stream = file.GetStream())
                    resizedImage = await ImageResizer.ResizeImage(ReadFully(stream), 1024f, 768f);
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
