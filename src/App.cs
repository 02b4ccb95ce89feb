/*
 * Builds the app's root, a navigation stack that opens on the splash screen, plus one static
 * web-service manager over RestService.
 */
using Financial.views;
using Xamarin.Forms;

namespace Financial
{
    public class App : Application
    {
        public static BaseWebServiceManager WebserviceManager = new BaseWebServiceManager(new RestService());

        public App()
        {
            MainPage = new NavigationPage(new SplashScreen());
        }
    }
}
