using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Financial.helpers;
using Financial.models;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using SkiaSharp;

namespace Financial.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly WebApplication Server;

        public ServerFixture()
        {
            // The log is wrapped as synchronized because server request threads write to it while
            // tests read it.
            Server = global::Server.StandInServer.Start("http://127.0.0.1:0", TextWriter.Synchronized(Log));
        }

        public void Dispose() => Server.StopAsync().Wait();
    }

    /// <summary>The jobs that talk to the server, through App on the phone stand-in and the server stand-in.</summary>
    public class ServerJobTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public ServerJobTests(ServerFixture server)
        {
            this.server = server;
            // Runs for each test, so the static BASEURL is reset here after NoServer_CannotConnect
            // has repointed it.
            GeneralConstants.BASEURL = server.Server.Urls.First() + "/";
        }

        [Fact]
        public void SignUp_ThenTheOtpTheServerSentOpensTheDashboard()
        {
            using (var phone = new PhoneSession())
            {
                // Fills every sign-up field, then waits for the OTP page.
                phone.Expect("page: OTPScreen", "tap Sign Up", "type NameEntry Asha", "type MobileNumberEntry 9000000001", "type EmailEntry asha@example.com",
                    "type PanCardEntry abcde1234f", "type PasswordEntry secret", "type ConfirmPasswordEntry secret", "tap Sign Up");
                var otp = SentOtp("9000000001");
                // Changes only the first digit, so the code always differs from the real one:
                // "123456" becomes "223456", and "734561" becomes "134561".
                var wrong = (otp[0] == '1' ? "2" : "1") + otp.Substring(1);
                Assert.Equal("alert: Invalid OTP.", phone.Expect("alert:", "type OTPEntry " + wrong, "tap Submit"));
                phone.Expect("page: DashboardScreen", "type OTPEntry " + otp, "tap Submit");
                // The app keeps the verified registration in static GeneralConstants, which the
                // test reads directly.
                Assert.Equal("9000000001", GeneralConstants.responseRegistration.dataDetails.MobileNumber);
                Assert.True(GeneralConstants.responseRegistration.dataDetails.CanApply);
            }
        }

        [Fact]
        public void Login_ShowsTheServersMessageOrOpensTheDashboard()
        {
            // Creates the account through RestService first, so that only login goes through the
            // phone.
            SignedUp("9000000002");
            using (var phone = new PhoneSession())
            {
                // A wrong password must show the server's message as an alert. The next step then
                // logs in with the right one.
                Assert.Equal("alert: Invalid mobile number or password.", phone.Expect("alert:", "type MobileNumberEntry 9000000002", "type PasswordEntry wrong", "tap Login"));
                phone.Expect("page: DashboardScreen", "type PasswordEntry secret", "tap Login");
            }
        }

        [Fact]
        public void Apply_SendsTheWholeFormOnce()
        {
            SignedUp("9000000003");
            // Builds a 1600x1200 JPEG whose path is handed to the app in place of a camera shot.
            var picture = TestFiles.Picture(1600, 1200, SKEncodedImageFormat.Jpeg);
            using (var phone = new PhoneSession())
            {
                phone.Expect("page: DashboardScreen", "type MobileNumberEntry 9000000003", "type PasswordEntry secret", "tap Login");
                phone.Expect("page: ApplicationFormScreen", "tap Apply 3", "type NameEntry Asha Rao", "type AddressEntry 1 Main Road", "type PincodeEntry 560001",
                    "type StateEntry Karnataka", "type MobileNumberEntry 9000000003", "type EmailEntry asha@example.com", "type AmountEntry 2500000",
                    "type PanCardEntry abcde1234f", "type AadharCardEntry 1234567812345678");
                // For each picture tile, the test taps it, chooses Camera, waits for the pick
                // prompt, and then sends the file path as the answer.
                foreach (var tile in new[] { "Picture", "PAN Card Front Picture", "Aadhar Front Picture", "Aadhar back Picture" })
                {
                    phone.Expect("pick:", "tap " + tile, "Camera");
                    phone.Send(picture);
                }
                phone.Expect("pick:", "tap Upload (.pdf)");
                // The PDF holds only a header line; its content is not checked here.
                phone.Send(TestFiles.File("bank.pdf", "%PDF-1.4"));
                Assert.Equal("alert: Application sent successfully. We will contact you via mobile number.", phone.Expect("alert:", "tap Submit"));
                phone.WaitFor("page: DashboardScreen");
                // Storage is confirmed through the server's log, not through the app.
                Assert.Contains("PROPERTY application from 9000000003 stored", server.Log.ToString());
                // A second application from the same user must be refused.
                Assert.Equal("alert: Already Applied.", phone.Expect("alert:", "tap Apply 1"));
            }
        }

        [Fact]
        public void NoServer_CannotConnect()
        {
            // Binding port 0 and stopping right away yields a loopback port with nothing listening
            // on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            GeneralConstants.BASEURL = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            using (var phone = new PhoneSession())
                Assert.Equal("alert: Cannot connect to the server. Please try again", phone.Expect("alert:", "type MobileNumberEntry 9000000004", "type PasswordEntry secret", "tap Login"));
        }

        /// <summary>The OTP the server sent to mobile, as the SMS carries it: the app's replies never hold it.</summary>
        string SentOtp(string mobile) => Regex.Match(server.Log.ToString(), $@"OTP for {mobile} is (\d{{6}})").Groups[1].Value;

        /// <summary>A user signed up and verified with password "secret", through the app's own client.</summary>
        void SignedUp(string mobile)
        {
            // Registers, takes the Id from the response, sets that Id and the logged OTP on the
            // same request object, and sends it to the OTP module. The "OK" check confirms that
            // verification succeeded. The .Result calls block until each request completes.
            var rest = new RestService();
            var json = GeneralConstants.ContentTypeApplicationJson;
            var request = new RequestRegistration { userName = "Asha", mobileNumber = mobile, email = "asha@example.com", panNumber = "ABCDE1234F", password = "secret" };
            var details = JsonConvert.DeserializeObject<ResponseRegistration>(rest.CallRestServices(GeneralConstants.RegistrationModule, JsonConvert.SerializeObject(request), json).Result).dataDetails;
            request.id = details.Id;
            request.otp = SentOtp(mobile);
            Assert.Contains("\"OK\"", rest.CallRestServices(GeneralConstants.OTPModule, JsonConvert.SerializeObject(request), json).Result);
        }
    }
}
