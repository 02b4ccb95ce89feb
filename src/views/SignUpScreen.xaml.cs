/*
 * Drives a sign-up page. It checks the entered name, mobile number, email, PAN card and passwords
 * in a fixed order. Only when every check passes does it serialize them into a registration
 * request and send it through the app's web service manager. A reply with status OK or OtpPending
 * opens the OTP screen, and any other outcome shows an alert. Text-change handlers keep the mobile
 * number to allowed characters and at most 10 long, and upper-case the PAN card, while eye taps
 * toggle password masking.
 */
using System;
using Financial.helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Financial.views
{
    
	public partial class SignUpScreen : ContentPage
	{
		/// <summary>
		/// Holds the message of the first failed check in checkValidation; SignUp_Clicked shows it
		/// right after a true result.
		/// </summary>
		string alertMsg = "";
		public SignUpScreen ()
		{
			InitializeComponent ();
		}

		private void Login_Clicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		/// <summary>
		/// checkValidation returns true when a field fails, so true shows the alert and false sends
		/// the request.
		/// </summary>
		private void SignUp_Clicked(object sender, EventArgs e)
		{
			if (checkValidation()) {
				DisplayAlert("", alertMsg,"OK");
			}
			else
				callCreateUserService();
		}


		/// <summary>
		/// Checks fields top to bottom and stops at the first failure, setting alertMsg and
		/// focusing that entry; returns true on failure and false when all pass. Name, mobile,
		/// email and PAN text is trimmed before the empty test, but password text is not.
		/// </summary>
		private bool checkValidation() {
		
			bool isValid = false;
			if (NameEntry == null)
			{
				isValid = true;
				alertMsg = "Please enter the Name field";
				NameEntry.Focus();
			}
			else if (NameEntry.Text == null || NameEntry.Text.Trim().Equals(""))
			{
				isValid = true;
				alertMsg = "Please enter the Name field";
				NameEntry.Focus();
			}
			else if (MobileNumberEntry == null)
			{
				isValid = true;
				alertMsg = "Please enter the Mobile Number field";
				MobileNumberEntry.Focus();
			}
			else if (MobileNumberEntry.Text == null || MobileNumberEntry.Text.Trim().Equals(""))
			{
				isValid = true;
				alertMsg = "Please enter the Mobile Number field";
				MobileNumberEntry.Focus();
			}
			else if (MobileNumberEntry.Text.Trim().Length != 10)
			{
				isValid = true;
				alertMsg = "Please enter the Mobile Number field";
				MobileNumberEntry.Focus();
			}
			else if (EmailEntry == null)
			{
				isValid = true;
				alertMsg = "Please enter the EmailId field";
				EmailEntry.Focus();
			}
			else if (EmailEntry.Text == null || EmailEntry.Text.Trim().Equals(""))
			{
				isValid = true;
				alertMsg = "Please enter the EmailId field";
				EmailEntry.Focus();
			}
			else if (!GeneralConstants.IsValid(EmailEntry.Text))
			{
				isValid = true;
				alertMsg = "Please enter valid EmailId";
				EmailEntry.Focus();
			}
			else if (PanCardEntry == null)
			{
				isValid = true;
				alertMsg = "Please enter the Pan Card field";
				PanCardEntry.Focus();
			}
			else if (PanCardEntry.Text == null || PanCardEntry.Text.Trim().Equals(""))
			{
				isValid = true;
				alertMsg = "Please enter the Pan Card field";
				PanCardEntry.Focus();
			}
			else if (PasswordEntry == null)
			{
				isValid = true;
				alertMsg = "Please enter the Password field";
				PasswordEntry.Focus();
			}
			else if (PasswordEntry.Text == null || (PasswordEntry.Text.Equals("")))
			{
				isValid = true;
				alertMsg = "Please enter the Password field";
				PasswordEntry.Focus();
			}
			else if (ConfirmPasswordEntry == null)
			{
				isValid = true;
				alertMsg = "Please enter the Confirm Password field";
				ConfirmPasswordEntry.Focus();
			}
			else if (ConfirmPasswordEntry.Text == null || ConfirmPasswordEntry.Text.Equals(""))
			{
				isValid = true;
				alertMsg = "Please enter the Confirm Password field";
				ConfirmPasswordEntry.Focus();
			}
			else if (!PasswordEntry.Text.Equals(ConfirmPasswordEntry.Text))
			{
				isValid = true;
				alertMsg = "Entered Password and Confirm Passwords are missmatched.";
				ConfirmPasswordEntry.Focus();
			}
			return isValid;
		}

		/// <summary>
		/// Inspects only the last character: if it is not in MobileNumberString (compared
		/// lower-cased), it is dropped. A text then longer than 10 loses its last character, so an
		/// 11th digit is undone. Assigning Text raises this handler again with the shortened text.
		/// </summary>
		private void MobileNumber_TextChanged(object sender, TextChangedEventArgs e)
		{
			string NewText = MobileNumberEntry.Text;
			if (NewText != null && !NewText.Equals(""))
			{
				string lastChar = NewText[NewText.Length - 1].ToString();
				if (!(GeneralConstants.MobileNumberString.Contains(lastChar.ToLower())))
				{
					NewText = NewText.Remove(NewText.Length - 1);
					MobileNumberEntry.Text = NewText;
				}

				if (NewText.Length > 10)
				{
					NewText = NewText.Remove(NewText.Length - 1);
					MobileNumberEntry.Text = NewText;
				}
			}
		}

		/// <summary>
		/// Assigning Text raises this handler again, and that second pass sets the same upper-case
		/// text.
		/// </summary>
		private void PanCard_TextChanged(object sender, TextChangedEventArgs e)
		{
			string NewText = PanCardEntry.Text;
			if (NewText != null && !NewText.Equals(""))
			{
				PanCardEntry.Text = NewText.ToUpper();
			}
		}

		// to create new user

		public async void callCreateUserService()
		{
			try
			{
				// Shows the overlay while the request runs; each failure path below hides it
				// before its alert.
				overlay.IsVisible = true;
				string name = NameEntry.Text.Trim();
				string mobileNumber = MobileNumberEntry.Text.Trim();
				string email = EmailEntry.Text.Trim();
				string panCard = PanCardEntry.Text.Trim();
				string password = PasswordEntry.Text.Trim();
				var jsonText = Newtonsoft.Json.JsonConvert.SerializeObject(new models.RequestRegistration { userName = name, mobileNumber = mobileNumber, email = email, panNumber = panCard, password = password, otp = "", id = "" });
				var strResponse = await App.WebserviceManager.CallRestServices(GeneralConstants.RegistrationModule, jsonText, GeneralConstants.ContentTypeApplicationJson);
				// The service reply is text: empty, "Failed" or "Exception" count as a connection
				// failure, and anything else is parsed as a ResponseRegistration.
				if (!(strResponse.Equals("")))
				{
					if (strResponse.Equals("Failed") || strResponse.Equals("Exception"))
					{
						overlay.IsVisible = false;
						await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
					}
					else
					{
						models.ResponseRegistration responseRegistration = Newtonsoft.Json.JsonConvert.DeserializeObject<models.ResponseRegistration>(strResponse);
						if (responseRegistration.Status.Equals("OK") || responseRegistration.Status.Equals("OtpPending"))
						{
							// The OTP screen receives the raw reply text, not the parsed object.
							var otpScreen = new OTPScreen(strResponse);
							await Navigation.PushAsync(otpScreen);
						}
						else
						{
							overlay.IsVisible = false;
							await DisplayAlert("", responseRegistration.Message ?? "", "OK");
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

		/// <summary>
		/// Flips masking on the password entry and sets the eye icon to match; EyeConfirm_Tapped
		/// does the same for the confirm entry.
		/// </summary>
		private void Eye_Tapped(object sender, EventArgs e)
		{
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

		private void EyeConfirm_Tapped(object sender, EventArgs e)
		{
			if (ConfirmPasswordEntry.IsPassword)
			{
				ConfirmPasswordEntry.IsPassword = false;
				eyeConfirmImg.Source = "eye_enable.png";
			}
			else
			{
				ConfirmPasswordEntry.IsPassword = true;
				eyeConfirmImg.Source = "eye_disable.png";
			}
		}
	}
}
