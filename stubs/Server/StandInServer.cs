// Stand-in for the app's REST server, which can't be had here: a small working replacement on loopback
// that keeps users and applications in memory. It serves the modules GeneralConstants names, reads the
// requests the app sends and answers in the shape the app reads. The OTP it makes is printed, as the
// SMS would carry it, and never sent in a reply. Start: dotnet run --project stubs/Server [-- port],
// port 5080 by default.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Financial.helpers;
using Financial.models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Server
{
    public class StandInServer
    {
        class User
        {
            public DataDetails Details;
            public string Otp;
            public bool Verified;
        }

        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly List<RequestApplicationForm> applications = new List<RequestApplicationForm>();
        readonly TextWriter log;

        StandInServer(TextWriter log)
        {
            this.log = log;
        }

        public static void Main(string[] args)
        {
            var url = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "5080");
            var app = Start(url, Console.Out);
            Console.WriteLine("server: listening on " + url);
            app.WaitForShutdown();
        }

        /// <summary>Starts a server on url (port 0 takes a free one: read app.Urls), logging to log.</summary>
        public static WebApplication Start(string url, TextWriter log)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.Urls.Add(url);
            var server = new StandInServer(log);
            server.Map<RequestRegistration>(app, GeneralConstants.RegistrationModule, server.Register);
            server.Map<RequestRegistration>(app, GeneralConstants.OTPModule, server.VerifyOtp);
            server.Map<RequestRegistration>(app, GeneralConstants.LoginModule, server.Login);
            server.Map<RequestApplicationForm>(app, GeneralConstants.ApplicationModule, server.Apply);
            app.StartAsync().Wait();
            return app;
        }

        void Map<T>(WebApplication app, string module, Func<T, ResponseRegistration> handle)
        {
            app.MapPost("/" + module, async (HttpRequest request) =>
            {
                var body = await new StreamReader(request.Body).ReadToEndAsync();
                ResponseRegistration response;
                lock (users)
                    response = handle(JsonConvert.DeserializeObject<T>(body));
                return Results.Content(JsonConvert.SerializeObject(response), "application/json");
            });
        }

        static ResponseRegistration Answer(string status, string message, DataDetails details = null)
        {
            return new ResponseRegistration { Status = status, Message = message, dataDetails = details };
        }

        ResponseRegistration Register(RequestRegistration request)
        {
            if (users.TryGetValue(request.mobileNumber, out var user))
            {
                if (user.Verified)
                    return Answer("Exists", "This mobile number is already registered. Please login.");
                log.WriteLine($"server: OTP for {user.Details.MobileNumber} is {user.Otp}");
                return Answer("OtpPending", "Please verify the OTP sent to your mobile number.", user.Details);
            }
            user = new User
            {
                Details = new DataDetails
                {
                    Id = (users.Count + 1).ToString(),
                    UserName = request.userName,
                    MobileNumber = request.mobileNumber,
                    Email = request.email,
                    PanNumber = request.panNumber,
                    Password = request.password,
                    CanApply = true
                },
                Otp = RandomNumberGenerator.GetInt32(1000000).ToString("D6")
            };
            users[request.mobileNumber] = user;
            log.WriteLine($"server: OTP for {user.Details.MobileNumber} is {user.Otp}");
            return Answer("OK", "OTP sent to your mobile number.", user.Details);
        }

        ResponseRegistration VerifyOtp(RequestRegistration request)
        {
            var user = users.Values.FirstOrDefault(u => u.Details.Id == request.id);
            if (user == null || user.Otp != request.otp)
                return Answer("Invalid", "Invalid OTP.");
            user.Verified = true;
            return Answer("OK", "Mobile number verified.", user.Details);
        }

        ResponseRegistration Login(RequestRegistration request)
        {
            if (request.mobileNumber == null || !users.TryGetValue(request.mobileNumber, out var user)
                || user.Details.Password != request.password)
                return Answer("Invalid", "Invalid mobile number or password.");
            if (!user.Verified)
                return Answer("OtpPending", "Please sign up again and verify the OTP sent to your mobile number.");
            return Answer("OK", "Logged in.", user.Details);
        }

        ResponseRegistration Apply(RequestApplicationForm request)
        {
            if (request.userMobile == null || !users.TryGetValue(request.userMobile, out var user) || !user.Verified)
                return Answer("Invalid", "Please login to apply.");
            if (!user.Details.CanApply)
                return Answer("Applied", "Already Applied.");
            applications.Add(request);
            user.Details.CanApply = false;
            log.WriteLine($"server: {request.applicationType} application from {request.userMobile} stored");
            return Answer("OK", "Application received.");
        }
    }
}
