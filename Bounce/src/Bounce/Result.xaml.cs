/*
 * Shows the score passed in the result query parameter and keeps the best score in isolated
 * storage settings under the key result. The trial notice is visible only in trial mode. Both Play
 * again and Back leave this page by navigating forward, to the game and the menu.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Bounce
{
    public partial class Result : PhoneApplicationPage
    {
        IsolatedStorageSettings iso= IsolatedStorageSettings.ApplicationSettings;
        public Result()
        {
            InitializeComponent();
            if (App.IsTrial)
                Trial.Visibility = Visibility.Visible;
            else
                Trial.Visibility = Visibility.Collapsed;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            string result = "";
            NavigationContext.QueryString.TryGetValue("result", out result);
            tbResult.Text = result;
            int value = int.Parse(result);
            // A stored score larger than the new one is kept. If the stored value is not an int,
            // the cast throws and the entry is removed, leaving no saved score until the next
            // result.
            if (iso.Contains("result"))
            {
                try
                {
                    int highScore = (int)iso["result"];
                    if (highScore < value)
                        iso["result"] = value;
                }
                catch
                {
                    iso.Remove("result");
                }
            }
            else
                iso["result"] = value;
            base.OnNavigatedTo(e);
        }
       

        private void btnPlayAgain_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/GamePage.xaml", UriKind.Relative));
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            base.OnBackKeyPress(e);
        }

    }
}
