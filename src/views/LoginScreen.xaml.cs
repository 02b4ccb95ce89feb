/*
 * Runs a login page: it checks the mobile number and password, sends them as JSON to the login
 * endpoint, and opens the dashboard on success. Login_Clicked calls checkValidation first, which
 * fills alertMsg, and calls callLoginService only if no field fails. MobileNumber_TextChanged
 * filters the number as it is typed, so the length check at submit mostly backs it up. A
 * successful response is stored in GeneralConstants.responseRegistration for later screens.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Financial.helpers;
using Financial.models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Financial.views
{
    public partial class LoginScreen : ContentPage
    {
        /// <summary>
        /// Holds the message from the last failed checkValidation call; Login_Clicked reads it
        /// right after that call, so it only matters when checkValidation has just returned true.
        /// </summary>
        private string alertMsg = "";

        public LoginScreen()
        {
            InitializeComponent();
        }

        private void SignUp_Clicked(object sender, EventArgs e)
        {
            var signUpScreen = new SignUpScreen();
            // The call is not awaited, so the handler returns before the sign-up page is shown.
            Navigation.PushAsync(signUpScreen);
        }

        private void Login_Clicked(object sender, EventArgs e)
        {
            // checkValidation returns true when a field fails, not when the input is valid.
            if (checkValidation())
            {
                DisplayAlert("", alertMsg, "OK");
            }
            else
            {
                callLoginService();
            }

        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page is never popped here; whatever
            // subscribes to "closeApp" decides what happens next.
            MessagingCenter.Send<LoginScreen>(this, "closeApp");
            return true;
        }

        private void Eye_Tapped(object sender, EventArgs e)
        {
            // Toggles password masking, and the eye icon follows the new state: eye_enable.png
            // while the text is visible.
            if (PasswordEntry.IsPassword)
            {
                PasswordEntry.IsPassword = false;
                eyeImg.Source = "eye_enable.png";
            }
            else
            {
                PasswordEntry.IsPassword = true;
                eyeImg.Source = "eye_disable.png";
            }
        }

        /// <summary>
        /// Checks fields in order and stops at the first failure, so only one message is set and
        /// only that entry gets focus. For example, "12345" fails the length check and the password
        /// is never checked.
        /// </summary>
        private bool checkValidation()
        {
            var valid = false;
            if (MobileNumberEntry == null || MobileNumberEntry.Text == null || MobileNumberEntry.Text.Trim().Equals(""))
            {
                valid = true;
                alertMsg = "Please enter the Mobile Number field";
                MobileNumberEntry.Focus();
            }
            else if (MobileNumberEntry.Text.Trim().Length != 10)
            {
                // The number is trimmed before counting, so " 9876543210 " passes as 10
                // characters.
                valid = true;
                alertMsg = "Please enter the Mobile Number field";
                MobileNumberEntry.Focus();
            }
            else if (PasswordEntry == null || PasswordEntry.Text == null || PasswordEntry.Text.Equals(""))
            {
                valid = true;
                alertMsg = "Please enter the Password field";
                PasswordEntry.Focus();
            }
            return valid;
        }

        private void MobileNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            string mobileNumber = MobileNumberEntry.Text;
            if (mobileNumber != null && !mobileNumber.Equals(""))
            {
                // Only the last character is checked, on the assumption that each edit appends one
                // character. If its lowercase form is not in GeneralConstants.MobileNumberString,
                // it is dropped.
                string inputStr = mobileNumber[mobileNumber.Length - 1].ToString();
                if (!GeneralConstants.MobileNumberString.Contains((inputStr.ToLower())))
                {
                    mobileNumber = mobileNumber.Remove(mobileNumber.Length - 1);
                    MobileNumberEntry.Text = mobileNumber;
                }
                // Drops just one character per call, but setting Text raises TextChanged again. A
                // pasted 12-character value therefore shrinks to 11 and then to 10.
                if (mobileNumber.Length > 10)
                {
                    mobileNumber = mobileNumber.Remove(mobileNumber.Length - 1);
                    MobileNumberEntry.Text = mobileNumber;
                }
            }
        }

        /// <summary>
        /// async void, so exceptions never reach Login_Clicked; the catch here hides the overlay
        /// and shows the connection message.
        /// </summary>
        public async void callLoginService()
        {
            try
            {
                overlay.IsVisible = true;
                // Login reuses the registration request model, with unused fields sent as empty
                // strings. The inputs are trimmed here, so the password is trimmed too.
                string json = JsonConvert.SerializeObject(new models.RequestRegistration
                {
                    mobileNumber = MobileNumberEntry.Text.Trim(),
                    password = PasswordEntry.Text.Trim(),
                    userName = "",
                    email = "",
                    panNumber = "",
                    otp = "",
                    id = ""
                });

                /*#########################invoke webservice method : CallRestServices ##################################*/
                string strResponse = await App.WebserviceManager.CallRestServices(GeneralConstants.LoginModule, json, GeneralConstants.ContentTypeApplicationJson);

                // Three outcomes count as a connection error: an empty reply, "Failed" and
                // "Exception". Any other text is parsed as JSON.
                if (!strResponse.Equals(""))
                {
                    if (strResponse.Equals("Failed") || strResponse.Equals("Exception"))
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                        return;
                    }
                    else
                    {
                        ResponseRegistration objLogin = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
                        // Throws if Status is missing; the catch then hides the overlay and
                        // shows the connection message.
                        if (objLogin.Status.Equals("OK"))
                        {
                            // On success the overlay is left visible while the dashboard is
                            // pushed. CanApply is passed to the dashboard as well as stored in the
                            // shared response.
                            GeneralConstants.responseRegistration = objLogin;
                            var canApply = objLogin.dataDetails.CanApply;
                            var dashboardScreen = new DashboardScreen(canApply);
                            await Navigation.PushAsync(dashboardScreen);
                        }
                        else
                        {
                            overlay.IsVisible = false;
                            // Shows the server's own message for a non-OK status, or an empty
                            // alert if it sent none.
                            await DisplayAlert("", objLogin.Message ?? "", "OK");
                        }
                    }
                }
                else
                {
                    overlay.IsVisible = false;
                    await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                }
            }
            catch (Exception)
            {
                overlay.IsVisible = false;
                await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
            }
        }
    }
}
