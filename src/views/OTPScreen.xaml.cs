/*
 * Sends the stored registration details and the code the user typed back to the server for
 * checking. The page parses a registration response from JSON when it is built, and Submit first
 * rejects a blank entry before any network call. A reply with status OK is saved in
 * GeneralConstants and opens the dashboard. Any other status shows the server's message, and an
 * empty reply, "Failed", "Exception" or any thrown exception shows the same connection alert. The
 * overlay is hidden on every path that stays on this page.
 */
using System;
using Financial.helpers;
using Financial.models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Financial.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPScreen : ContentPage
    {
        /// <summary>
        /// Set by checkValidation and shown by Submit_Clicked when validation fails.
        /// </summary>
        string alertMsg = "";
        /// <summary>
        /// Read on every submit attempt to rebuild the request, so it must stay unchanged until the
        /// code is accepted.
        /// </summary>
        ResponseRegistration responseRegistration;

        public OTPScreen(String strResponse)
        {
            InitializeComponent();
            // strResponse must be the JSON of a registration response whose dataDetails are
            // filled, since callOTPService reads them.
            this.responseRegistration = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
        }

        void Submit_Clicked(object sender, EventArgs e)
        {
            // checkValidation returns true when there is an error, so the alert branch is the
            // failing case.
            if (checkValidation())
            {
                DisplayAlert("", alertMsg, "OK");
            }
            else
            {
                // The server checks the code the user typed and answers "Invalid OTP." itself.
                callOTPService();
            }
        }

        private bool checkValidation()
        {
            bool error = false;
            // Text made only of spaces, such as "   ", trims to "" and counts as empty.
            if (OTPEntry == null || OTPEntry.Text == null || OTPEntry.Text.Trim().Equals(""))
            {
                error = true;
                alertMsg = "Please enter the OTP field";
                OTPEntry.Focus();
                return error;
            }
            return error;
        }

        public async void callOTPService()
        {
            try
            {
                // The overlay is left visible on success because the dashboard is pushed over this
                // page.
                overlay.IsVisible = true;

                string Otp = OTPEntry.Text.Trim();

                RequestRegistration requestRegistration = new RequestRegistration()
                {
                    userName = responseRegistration.dataDetails.UserName,
                    mobileNumber = responseRegistration.dataDetails.MobileNumber,
                    email = responseRegistration.dataDetails.Email,
                    panNumber = responseRegistration.dataDetails.PanNumber,
                    password = responseRegistration.dataDetails.Password,
                    otp = Otp,
                    id = responseRegistration.dataDetails.Id
                    };

                String value = JsonConvert.SerializeObject(requestRegistration);

                // The reply is a plain string; "Failed" and "Exception" are treated as transport
                // errors rather than JSON.
                String strResponse = await App.WebserviceManager.CallRestServices(GeneralConstants.OTPModule, value, GeneralConstants.ContentTypeApplicationJson);

                if (!strResponse.Equals(""))
                {
                    if (strResponse.Equals("Failed") || strResponse.Equals("Exception"))
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");

                    }
                    else
                    {
                        // Read into a local, so a refused code keeps the registration details
                        // for the next try.
                        ResponseRegistration response = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
                        // An exact, case-sensitive match, so "ok" is treated as a refusal.
                        if (response.Status.Equals("OK"))
                        {
                            GeneralConstants.responseRegistration = response;
                            var dashboard = new DashboardScreen();
                            await Navigation.PushAsync(dashboard);
                        }
                        else
                        {
                            overlay.IsVisible = false;
                            // Falls back to an empty message when the server sends none.
                            await DisplayAlert("", response.Message??"", "OK");
                        }
                    }
                }
                else
                {
                    overlay.IsVisible = false;
                    await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                }
            }
            catch (Exception e)
            {
                // Parse errors and missing fields also end here, with the same connection message.
                overlay.IsVisible = false;
                await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
            }
        }
    }

}
