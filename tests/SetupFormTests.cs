/*
 * Checks the setup window's delayed appearance, its English texts and which browser navigations it
 * lets through. It then reads the localized setup title for two UI languages, one AppDomain per
 * language, passing values in and out through domain data.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class SetupFormTests
{
    [Fact]
    public void WindowShowsAfterTheDelayWithItsTexts()
    {
        // The UI culture is set before the form is built so its texts come out in English.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        using (var form = new SetupForm())
        {
            form.Show();
            // Show does not make the window visible at once; pumping messages for up to 200 rounds
            // of 50 ms, about 10 seconds, gives the delayed reveal time to happen.
            Assert.False(form.Visible);
            for (int i = 0; i < 200 && !form.Visible; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Assert.True(form.Visible);
            Assert.Equal("AldaRix Setup", form.Text);
            Assert.Equal(new[] { "Setup requires an active internet connection. Please check your settings.", "Retry", "Manual Download", "Cancel" },
                new[] { "errorLabel", "retryButton", "manualDownloadButton", "cancelLink" }.Select(name => form.Controls[name].Text));

            // Only the setup page's API is shown in the window; any other address is cancelled.
            MethodInfo navigating = typeof(SetupForm).GetMethod("WebBrowser_Navigating", BindingFlags.NonPublic | BindingFlags.Instance);
            var toApi = new WebBrowserNavigatingEventArgs(new Uri("https://api.aldarix.com/client/setup"), "");
            var away = new WebBrowserNavigatingEventArgs(new Uri("about:blank"), "");
            // The private handler is called by reflection with a null sender, and each call sets
            // Cancel on its own arguments.
            navigating.Invoke(form, new object[] { null, toApi });
            navigating.Invoke(form, new object[] { null, away });
            Assert.Equal(new[] { false, true }, new[] { toApi.Cancel, away.Cancel });
            form.CloseForm();
        }
    }

    [Fact]
    public void UiLanguagePicksItsTableElseEnglish()
    {
        // Spanish has its own table; Italian falls back to English, with the :brand placeholder
        // still unfilled.
        Assert.Equal("Instalación de :brand", SetupTitleIn("es"));
        Assert.Equal(":brand Setup", SetupTitleIn("it"));
    }

    // LocalizedStrings resolves its texts once per AppDomain, so each language reads them in a
    // fresh one.
    private static string SetupTitleIn(string language)
    {
        // The new domain reuses the current setup information so it can load the same assemblies.
        AppDomain domain = AppDomain.CreateDomain(language, null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.SetData("language", language);
            // DoCallBack takes a parameterless static method, so the language goes in and the
            // title comes out through SetData and GetData.
            domain.DoCallBack(ReadSetupTitle);
            return (string)domain.GetData("title");
        }
        finally
        {
            // Unloading in finally drops the domain even when the callback throws.
            AppDomain.Unload(domain);
        }
    }

    private static void ReadSetupTitle()
    {
        CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
        // The UI culture is switched only for the read and restored afterward.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo((string)AppDomain.CurrentDomain.GetData("language"));
        AppDomain.CurrentDomain.SetData("title", LocalizedStrings.BrandSetupKey);
        Thread.CurrentThread.CurrentUICulture = previous;
    }
}
