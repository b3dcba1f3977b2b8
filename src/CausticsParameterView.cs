/*
 * Code-behind for a parameter panel that fills some text boxes from user actions and pushes each
 * new value through the box's data binding. A save dialog picks the output path. Two buttons step
 * the background intensity up or down by 0.1. Each handler writes the box's Text, then calls
 * UpdateSource and UpdateTarget, so the bound source takes the value and the box then shows what
 * the source holds.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CausticsGeneratorGUI
{
    /// <summary>
    /// Interaction logic for CausticsParameterView.xaml
    /// </summary>
    public partial class CausticsParameterView : UserControl
    {
        public CausticsParameterView()
        {
            InitializeComponent();
            // The motion blur selector starts disabled here, whatever the markup sets.
            this.motionBlurComboBox.IsEnabled = false;
        }

        private void SelectOutputButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.RestoreDirectory = true;
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves the path
            // unchanged.
            if (saveFileDialog.ShowDialog() == true)
            {
                this.outputTextBox.Text = saveFileDialog.FileName;
                var bindingExpression = this.outputTextBox.GetBindingExpression(TextBox.TextProperty);
                bindingExpression.UpdateSource();
                bindingExpression.UpdateTarget();
            }
        }

        private void IncreaseBackgroundIntensityButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new NumberFormatInfo is culture-independent and reads "." as the decimal
                // point, so the parse does not depend on the UI culture.
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo() { CurrencyDecimalSeparator = "." };
                float backgroundIntensity = float.Parse(this.backgroundIntensity.Text, numberFormatInfo);
                backgroundIntensity += 0.1f;
                this.backgroundIntensity.Text = backgroundIntensity.ToString(CultureInfo.InvariantCulture);
                var bindingExpression = this.backgroundIntensity.GetBindingExpression(TextBox.TextProperty);
                bindingExpression.UpdateSource();
                bindingExpression.UpdateTarget();
            }
            catch (Exception)
            {
            }
        }

        private void DecreaseBackgroundIntensityButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo() { CurrencyDecimalSeparator = "." };
                float backgroundIntensity = float.Parse(this.backgroundIntensity.Text, numberFormatInfo);
                // The result is clamped at zero, so 0.05 becomes 0 and not -0.05.
                backgroundIntensity = Math.Max(0, backgroundIntensity - 0.1f);
                this.backgroundIntensity.Text = backgroundIntensity.ToString(CultureInfo.InvariantCulture);
                var bindingExpression = this.backgroundIntensity.GetBindingExpression(TextBox.TextProperty);
                bindingExpression.UpdateSource();
                bindingExpression.UpdateTarget();
            }
            catch (Exception)
            {
            }
        }
    }
}
