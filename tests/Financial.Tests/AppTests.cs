/*
 * Runs the app's screens without a device through PhoneSession, sending the Phone host's text
 * commands (type, tap, back, show) and checking the lines it prints (page:, alert:, pick:,
 * choose:, app closed). Each test opens its own session in a using block. Tests that push a screen
 * themselves wait for that screen's page line before typing into it. The dashboard and form tests
 * set GeneralConstants.responseRegistration first: that static user outlives any session, and the
 * dashboard reads CanApply from it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Financial.helpers;
using Financial.models;
using Financial.views;
using SkiaSharp;
using Xamarin.Forms;

namespace Financial.Tests
{
    /// <summary>The jobs that need no server, through App on the phone stand-in.</summary>
    public class AppTests
    {
        [Fact]
        public void Start_SplashTurnsForThreeSecondsThenLogin()
        {
            // The clock spans the session's start, so the 2.9 s lower bound holds only if the
            // start waits out the splash; 15 s is the upper limit.
            var clock = Stopwatch.StartNew();
            using (var phone = new PhoneSession())
            {
                Assert.InRange(clock.Elapsed.TotalSeconds, 2.9, 15);
                // NavigationStack[0] is the SplashScreen that App creates, still at the bottom of
                // the stack; its loadingImg must have finished at a Rotation of 360.
                Assert.Equal(360, phone.OnMain(page => ((Image)page.Navigation.NavigationStack[0].FindByName("loadingImg")).Rotation));
            }
        }

        [Fact]
        public void Login_ChecksFieldsAndBackClosesTheApp()
        {
            using (var phone = new PhoneSession())
            {
                Assert.Equal("alert: Please enter the Mobile Number field", phone.Expect("alert:", "tap Login"));
                // Five digits still give the missing-field alert, so the number's length is
                // checked, not only whether it is empty.
                Assert.Equal("alert: Please enter the Mobile Number field", phone.Expect("alert:", "type MobileNumberEntry 98765", "tap Login"));
                Assert.Equal("alert: Please enter the Password field", phone.Expect("alert:", "type MobileNumberEntry 9876543210", "tap Login"));
                // Back on the login page must end the app rather than pop a page.
                phone.Expect("app closed", "back");
            }
        }

        [Fact]
        public void SignUp_ReportsTheFirstFailingFieldAndLoginGoesBack()
        {
            using (var phone = new PhoneSession())
            {
                // The login page and the sign-up page both have a Sign Up button: on login it
                // opens SignUpScreen, and from here on it submits the form.
                phone.Expect("page: SignUpScreen", "tap Sign Up");
                Assert.Equal("alert: Please enter the Name field", phone.Expect("alert:", "tap Sign Up"));
                Assert.Equal("alert: Please enter the Mobile Number field", phone.Expect("alert:", "type NameEntry Asha", "tap Sign Up"));
                // Nine digits fail the same way as an empty field; ten digits pass on to the email
                // check.
                Assert.Equal("alert: Please enter the Mobile Number field", phone.Expect("alert:", "type MobileNumberEntry 987654321", "tap Sign Up"));
                Assert.Equal("alert: Please enter the EmailId field", phone.Expect("alert:", "type MobileNumberEntry 9876543210", "tap Sign Up"));
                // asha@example has no dot after the @, and GeneralConstants.IsValid would reject
                // it as well, so the message changes to the validity one.
                Assert.Equal("alert: Please enter valid EmailId", phone.Expect("alert:", "type EmailEntry asha@example", "tap Sign Up"));
                Assert.Equal("alert: Please enter the Pan Card field", phone.Expect("alert:", "type EmailEntry asha@example.com", "tap Sign Up"));
                Assert.Equal("alert: Please enter the Password field", phone.Expect("alert:", "type PanCardEntry ABCDE1234F", "tap Sign Up"));
                Assert.Equal("alert: Please enter the Confirm Password field", phone.Expect("alert:", "type PasswordEntry secret", "tap Sign Up"));
                // secret and secreT differ only in case, so the passwords must be compared
                // case-sensitively.
                Assert.Equal("alert: Entered Password and Confirm Passwords are missmatched.", phone.Expect("alert:", "type ConfirmPasswordEntry secreT", "tap Sign Up"));
                phone.Expect("page: LoginScreen", "tap Login");
            }
        }

        [Fact]
        public void Otp_AsksForTheCode()
        {
            using (var phone = new PhoneSession())
            {
                // The screen is built from a JSON reply carrying only Status and dataDetails.Id,
                // the smallest shape it is given here.
                phone.Push(() => new OTPScreen("{\"Status\":\"OK\",\"dataDetails\":{\"Id\":\"1\"}}"));
                phone.WaitFor("page: OTPScreen");
                // The OTP typed is blank, spaces at most, and Submit must still report the field
                // as missing.
                Assert.Equal("alert: Please enter the OTP field", phone.Expect("alert:", "type OTPEntry  ", "tap Submit"));
            }
        }

        [Fact]
        public void EyeIcons_ShowAndHideThePasswords()
        {
            using (var phone = new PhoneSession())
            {
                // eyeImg is tapped by its field name, and each tap flips PasswordEntry between
                // hidden and shown.
                phone.Send("tap eyeImg");
                Assert.False(phone.Field<Entry>("PasswordEntry").IsPassword);
                phone.Send("tap eyeImg");
                Assert.True(phone.Field<Entry>("PasswordEntry").IsPassword);
                // Field reads from the page on top, so these asserts look at the sign-up page,
                // whose password stays hidden while only the confirm field is revealed.
                phone.Expect("page: SignUpScreen", "tap Sign Up", "tap eyeConfirmImg");
                Assert.True(phone.Field<Entry>("PasswordEntry").IsPassword);
                Assert.False(phone.Field<Entry>("ConfirmPasswordEntry").IsPassword);
                Assert.Equal("eye_enable.png", ((FileImageSource)phone.Field<Image>("eyeConfirmImg").Source).File);
            }
        }

        [Fact]
        public void Dashboard_OpensTheFormOfEachKindWhileTheUserCanApply()
        {
            GeneralConstants.responseRegistration = new ResponseRegistration { Status = "OK", dataDetails = new DataDetails { CanApply = true } };
            using (var phone = new PhoneSession())
            {
                // Pushing the dashboard directly skips login, which is why responseRegistration is
                // set above.
                phone.Push(() => new DashboardScreen(true));
                phone.WaitFor("page: DashboardScreen");
                // Each Apply button must open the form with its own kind, read back from the
                // form's private type field.
                foreach (var (button, type) in new[] { ("Apply 1", "PERSONAL"), ("Apply 2", "BUSINESS"), ("Apply 3", "PROPERTY") })
                {
                    phone.Expect("page: ApplicationFormScreen", "tap " + button);
                    Assert.Equal(type, phone.Field<string>("type"));
                    // back_icon.png is tapped through the file of the image inside a tappable
                    // view.
                    phone.Expect("page: DashboardScreen", "tap back_icon.png");
                }
                // Flipping the flag on the shared static object changes the next tap, so the
                // dashboard must read CanApply when tapped, not when built.
                GeneralConstants.responseRegistration.dataDetails.CanApply = false;
                Assert.Equal("alert: Already Applied.", phone.Expect("alert:", "tap Apply 2"));
                phone.Expect("app closed", "back");
            }
        }

        [Fact]
        public void Form_FiltersWhatIsTyped()
        {
            using (var phone = new PhoneSession())
            {
                // On the login page the trailing x is dropped, leaving only the digits that
                // MobileNumberString allows.
                Assert.Equal("MobileNumberEntry: 987654321", phone.Expect("MobileNumberEntry:", "type MobileNumberEntry 987654321x", "show MobileNumberEntry"));
                phone.Expect("page: SignUpScreen", "tap Sign Up");
                // Eleven digits are cut to ten, and the PAN on the next line is upper-cased.
                Assert.Equal("MobileNumberEntry: 9876543210", phone.Expect("MobileNumberEntry:", "type MobileNumberEntry 98765432101", "show MobileNumberEntry"));
                Assert.Equal("PanCardEntry: ABCDE1234F", phone.Expect("PanCardEntry:", "type PanCardEntry abcde1234f", "show PanCardEntry"));
                phone.Push(() => new ApplicationFormScreen("PERSONAL"));
                phone.WaitFor("page: ApplicationFormScreen");
                // 5600012 is cut to six digits, 17 Aadhar digits are cut to 16, and the trailing
                // dot of 200000. is dropped.
                Assert.Equal("PincodeEntry: 560001", phone.Expect("PincodeEntry:", "type PincodeEntry 5600012", "show PincodeEntry"));
                Assert.Equal("AadharCardEntry: 1234567812345678", phone.Expect("AadharCardEntry:", "type AadharCardEntry 12345678123456789", "show AadharCardEntry"));
                Assert.Equal("AmountEntry: 200000", phone.Expect("AmountEntry:", "type AmountEntry 200000.", "show AmountEntry"));
                Assert.Equal("PanCardEntry: ABCDE1234F", phone.Expect("PanCardEntry:", "type PanCardEntry abcde1234f", "show PanCardEntry"));
            }
        }

        [Fact]
        public void Form_ReportsTheFirstFailingFieldInFormOrder()
        {
            GeneralConstants.responseRegistration = new ResponseRegistration { Status = "OK", dataDetails = new DataDetails { CanApply = true } };
            using (var phone = new PhoneSession())
            {
                phone.Push(() => new ApplicationFormScreen("PERSONAL"));
                phone.WaitFor("page: ApplicationFormScreen");
                // Each step adds one more valid field, so each Submit must name the next empty or
                // bad field in form order. The first command is empty, which Phone ignores, so the
                // first Submit sees a blank form.
                var steps = new[]
                {
                    ("", "Please enter the Name field"),
                    ("type NameEntry Asha", "Please enter the Address field"),
                    ("type AddressEntry 1 Main Road", "Please enter the Pincode field"),
                    ("type PincodeEntry 560001", "Please enter the State field"),
                    ("type StateEntry Karnataka", "Please enter the Mobile Number field"),
                    ("type MobileNumberEntry 98765", "Please enter the Mobile Number field"),
                    ("type MobileNumberEntry 9876543210", "Please enter the EmailId field"),
                    ("type EmailEntry asha.example.com", "Please enter valid EmailId"),
                    ("type EmailEntry asha@example.com", "Please enter the Amount field"),
                    ("type AmountEntry 999999", "Please enter the Amount more than 1000000"),
                    ("type AmountEntry 20,00,000", "Please enter the Amount more than 1000000"),
                    ("type AmountEntry 1000000", "Please enter the Pan Card field"),
                    ("type PanCardEntry ABCDE1234F", "Please enter the Aadhar Card field"),
                    ("type AadharCardEntry 1234567812345678", "Please select the Profile picture"),
                };
                foreach (var (command, message) in steps)
                    Assert.Equal("alert: " + message, phone.Expect("alert:", command, "tap Submit"));
                var picture = TestFiles.Picture(64, 48);
                // Each tile opens the action sheet; answering Photos brings the pick: prompt, and
                // the picture's path answers it. Four pictures in tile order are needed before the
                // PDF.
                foreach (var (tile, message) in new[] { ("Picture", "Please select the Pan front picture"), ("PAN Card Front Picture", "Please select the Aadhar front picture"),
                    ("Aadhar Front Picture", "Please select the Aadhar back picture"), ("Aadhar back Picture", "Please select the PDF file") })
                {
                    phone.Expect("pick:", "tap " + tile, "Photos");
                    Assert.Equal("alert: " + message, phone.Expect("alert:", picture, "tap Submit"));
                }
            }
        }

        [Fact]
        public void Form_PicturesByCameraAndPhotosAreResizedToFitAndShown()
        {
            using (var phone = new PhoneSession())
            {
                phone.Push(() => new ApplicationFormScreen("PERSONAL"));
                phone.WaitFor("page: ApplicationFormScreen");
                // The camera path is taken for one tile and the gallery path for another, so both
                // feed the same resize.
                phone.Expect("pick:", "tap Picture", "Photos");
                phone.Send(TestFiles.Picture(2048, 1024));
                phone.Expect("pick:", "tap Aadhar back Picture", "Camera");
                phone.Send(TestFiles.Picture(800, 1200, SKEncodedImageFormat.Jpeg));
                // Answering Cancel on the sheet means no pick: prompt, so that tile keeps its
                // placeholder and its field stays null.
                phone.Expect("choose: Camera, Photos, Cancel", "tap PAN Card Front Picture");
                phone.Send("Cancel");
                // Both sizes agree with ImageResizer fitting within 1024 by 768: 2048x1024 scales
                // by min(1024/2048, 768/1024) = 0.5 to 1024x512, and 800x1200 by min(1024/800,
                // 768/1200) = 0.64 to 512x768.
                Assert.Equal((1024, 512), Shown(phone.Field<Image>("PictureImage")));
                Assert.Equal((512, 768), Shown(phone.Field<Image>("AadharBackImage")));
                Assert.Equal("browse_pic.png", ((FileImageSource)phone.Field<Image>("PanImage").Source).File);
                // Only the tile that got a picture holds its data in the private string.
                Assert.NotNull(phone.Field<string>("pictureImage"));
                Assert.Null(phone.Field<string>("panImage"));
            }
        }

        [Fact]
        public void Form_BankStatementMustBeAPdf()
        {
            using (var phone = new PhoneSession())
            {
                phone.Push(() => new ApplicationFormScreen("PERSONAL"));
                phone.WaitFor("page: ApplicationFormScreen");
                // The bank statement goes straight to the file browser, with no Camera/Photos
                // sheet first.
                phone.Expect("pick:", "tap Upload (.pdf)");
                // A file whose name does not end in .pdf is refused, and the button keeps its
                // first text.
                Assert.Equal("alert: Selected file is not pdf.", phone.Expect("alert:", TestFiles.File("statement.txt", "text")));
                Assert.Equal("btnText: Upload (.pdf)", phone.Expect("btnText:", "show btnText"));
                phone.Expect("pick:", "tap btnText");
                phone.Send(TestFiles.File("statement.pdf", "%PDF-1.4"));
                Assert.Equal("btnText: Upload Again", phone.Expect("btnText:", "show btnText"));
                // pdfFile must hold the Base64 of the file's exact bytes.
                Assert.Equal(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4")), phone.Field<string>("pdfFile"));
            }
        }

        /// <summary>
        /// Decodes the image the page shows to read its pixel size; this assumes a
        /// StreamImageSource and blocks on the stream.
        /// </summary>
        static (int, int) Shown(Image image)
        {
            using (var stream = ((StreamImageSource)image.Source).Stream(CancellationToken.None).Result)
            using (var bitmap = SKBitmap.Decode(stream))
                return (bitmap.Width, bitmap.Height);
        }
    }
}
