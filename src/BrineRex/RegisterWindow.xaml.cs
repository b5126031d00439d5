using BrineRex.Classes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrineRex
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
        /// The license check comes before trial expiry, so a valid license wins even after the
        /// trial ends. Every branch sets all four buttons because each pair shares one spot at the
        /// bottom right.
        /// </summary>
        private void updateUIAsPerLicenseState()
        {
            // Clears the previous success or error text; registerApp shows its message only after
            // this refresh.
            messageLabel.Visibility = Visibility.Hidden;

            if(ValidateLicense.hasExistingValidLicense())
            {
                headlineLabel.Content = "ZalvoLio 5 [Registered]";
                mainMessageTextBlock.Text = "You are using a registered copy of ZalvoLio.\n\nYou can purchase another copy of ZalvoLio from our secure online store.";
                registeredContinueButton.Visibility = Visibility.Visible;
                registerButton.Visibility = Visibility.Collapsed;
                registerNewCodeButton.Visibility = Visibility.Visible;
                continueTrialButton.Visibility = Visibility.Collapsed;
            }
            else if(ValidateLicense.isTrialExpired())
            {
                headlineLabel.Content = "ZalvoLio 5 [Trial Expired]";
                // The trial length of 7 days also appears in the message below; change both
                // together.
                mainMessageTextBlock.Text = String.Format("Your {0} day trial period is over.You can now purchase a copy of ZalvoLio from our secure online store.\n\nIf you continue to use ZalvoLio in trial mode, the exported photos will have watermarks pasted on them.", 7);
                registeredContinueButton.Visibility = Visibility.Collapsed;
                registerButton.Visibility = Visibility.Visible;
                registerNewCodeButton.Visibility = Visibility.Collapsed;
                continueTrialButton.Visibility = Visibility.Visible;
            }
            else
            {
                headlineLabel.Content = "ZalvoLio 5 [Trial]";
                mainMessageTextBlock.Text = String.Format("You are using a trial version of ZalvoLio. After the {0} day trial period is over, the exported photos will have watermarks pasted on them.\n\nIf you'd like to remove the trial limit, just purchase a copy of ZalvoLio from our secure online store.", 7);
                registeredContinueButton.Visibility = Visibility.Collapsed;
                registerButton.Visibility = Visibility.Visible;
                registerNewCodeButton.Visibility = Visibility.Collapsed;
                continueTrialButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Both Register buttons call this. On success the view is refreshed first, because the
        /// refresh hides messageLabel, and only then is the message shown. On failure the entered
        /// code stays for correction.
        /// </summary>
        private void registerApp(object sender, RoutedEventArgs e)
        {
            if (ValidateLicense.validateLicenseAndStore(activationCodeTextBox.Text))
            {
                updateUIAsPerLicenseState();
                activationCodeTextBox.Text = "";
                messageLabel.Content = "Congratulations, you have successfully activated ZalvoLio.";
                messageLabel.Foreground = new SolidColorBrush( Colors.Black );
                messageLabel.Visibility = Visibility.Visible;
            }
            else
            {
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
			// Opens the store page in the default browser.
			System.Diagnostics.Process.Start("http://sites.fastspring.com/zalvolio/product/BuyBrineRex?source=tcwindowsapp&utm_source=winapp&utm_medium=tc5winapp&utm_campaign=tc5winapp_purchasenow");
        }
    }
}
