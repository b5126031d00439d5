/*
 * Registration dialog that picks one of three states (registered, trial expired, trial) from
 * Registration and shows matching text and buttons. The state is read on load and again after a
 * code is accepted, so the view follows the stored license. Entered codes go to Registration for
 * checking and storage, and a label below reports success or failure. The store button opens a web
 * page, and the other buttons only close the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Collage
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            updateUIAsPerLicenseState();
        }

        /// <summary>
        /// Hides any earlier result message, then fills the headline, text and buttons; registered
        /// wins, so IsTrialExpired is consulted only when GetSettings returns
        /// FontSizeOption.Size25.
        /// </summary>
        private void updateUIAsPerLicenseState()
        {
            messageLabel.Visibility = Visibility.Hidden;

            // Any value other than FontSizeOption.Size25 takes the registered branch.
            if(Registration.GetSettings() != FontSizeOption.Size25)
            {
                headlineLabel.Content = "ZalvoLio [Registered]";
                mainMessageTextBlock.Text = "You are using a registered copy of ZalvoLio.\n\nYou can purchase another copy of ZalvoLio from our secure online store.";
                registeredContinueButton.Visibility = Visibility.Visible;
                registerButton.Visibility = Visibility.Collapsed;
                registerNewCodeButton.Visibility = Visibility.Visible;
                continueTrialButton.Visibility = Visibility.Collapsed;
            }
            else if(Registration.IsTrialExpired())
            {
                headlineLabel.Content = "ZalvoLio [Trial Expired]";
                // The 30 fills the day count in the message, giving "Your 30 day trial period is
                // over."
                mainMessageTextBlock.Text = String.Format("Your {0} day trial period is over.You can now purchase a copy of ZalvoLio from our secure online store.\n\nIf you continue to use ZalvoLio in trial mode, the exported photos will have watermarks pasted on them.", 30);
                registeredContinueButton.Visibility = Visibility.Collapsed;
                registerButton.Visibility = Visibility.Visible;
                registerNewCodeButton.Visibility = Visibility.Collapsed;
                continueTrialButton.Visibility = Visibility.Visible;
            }
            else
            {
                headlineLabel.Content = "ZalvoLio [Trial]";
                mainMessageTextBlock.Text = String.Format("You are using a trial version of ZalvoLio. After the {0} day trial period is over, the exported photos will have watermarks pasted on them.\n\nIf you'd like to remove the trial limit, just purchase a copy of ZalvoLio from our secure online store.", 30);
                registeredContinueButton.Visibility = Visibility.Collapsed;
                registerButton.Visibility = Visibility.Visible;
                registerNewCodeButton.Visibility = Visibility.Collapsed;
                continueTrialButton.Visibility = Visibility.Visible;
            }
        }

        private void registerApp(object sender, RoutedEventArgs e)
        {
            // On success the layout is refreshed first, because that call hides messageLabel; the
            // label is made visible only afterwards.
            if (Registration.ValidateAndStoreRegCode(activationCodeTextBox.Text))
            {
                updateUIAsPerLicenseState();
                activationCodeTextBox.Text = "";
                messageLabel.Content = "Congratulations, you have successfully activated ZalvoLio.";
                messageLabel.Foreground = new SolidColorBrush( Colors.Black );
                messageLabel.Visibility = Visibility.Visible;
            }
            else
            {
                // A rejected code leaves the typed text and the license view as they were.
                messageLabel.Content = "The activation code that you have entered is invalid.";
                messageLabel.Foreground = new SolidColorBrush(Colors.Red);
                messageLabel.Visibility = Visibility.Visible;
            }
        }

        private void trial(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void continueUsingLicensed(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void goToWebStore(object sender, RoutedEventArgs e)
        {
			// Hands the store link to Process.Start; this window stays open.
			System.Diagnostics.Process.Start("https://www.photo-store.example/buy-windows.html?utm_source=winapp");
        }
    }
}
