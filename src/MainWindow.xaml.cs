/*
 * Main application window that wires WPF commands, button clicks and renderer events to a
 * MainWindowViewModel and to overlay panels that are shown or hidden through their Visibility. The
 * constructor binds the view model to the child views and subscribes to its events. Command
 * handlers either act on the preview view directly or forward to the view model. When the renderer
 * asks for a serial number, the request process is stored here and later handed back to the
 * renderer with the number the user typed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using CausticsGeneratorGUI.CausticsGenerator;
using CausticsGeneratorGUI.ViewModel;

namespace CausticsGeneratorGUI
{
    public partial class MainWindow : Window
    {
        private const string ProjectFileFilter = "Caustics Generator Project (*.cst)|*.cst|All Files|*.*";

        /// <summary>
        /// Set when the renderer raises AskForSerial and read by EnterSerialButton_Click; it stays
        /// null if the button is clicked before any request arrives.
        /// </summary>
        private Process askForSerialProcess;

        private MainWindowViewModel ViewModel = new MainWindowViewModel();

        public MainWindow()
        {
            // InitializeComponent must run first, because every later line uses named elements
            // such as previewView and framesView that it creates.
            InitializeComponent();
            this.DataContext = this.ViewModel;
            SystemAbstraction.Initialize();
            this.ViewModel.Initialize(previewView.ViewModel);
            this.ViewModel.RefreshFramesView += RefreshFramesView;
            this.ViewModel.ShowNotInThisVersionMessage += ShowNotInThisVersionMessage;
            // The license panel starts visible and covers the window until
            // LicenseAgreementButton_Click hides it.
            licenseDialog.Visibility = Visibility.Visible;
            aboutDialog.Visibility = Visibility.Hidden;
            Closing += MainWindow_Closing;
            this.ViewModel.CausticsRenderer.AskForSerial += causticsRenderer_AskForSerial;
            // The window's handler stops preview playback and then calls the view model's
            // selection handler itself, and the next line also subscribes that view model handler
            // directly.
            framesView.SelectionChanged += FramesView_SelectionChanged;
            framesView.SelectionChanged += this.ViewModel.FramesView_SelectionChanged;
            contentGrid.DataContext = this.ViewModel;
            enterSerialDialog.DataContext = this.ViewModel;
            parameterView.DataContext = new ParametersViewModel(this.ViewModel.CausticsRenderer.Parameters, previewView.ViewModel);
            framesView.DataContext = this.ViewModel;
            this.ViewModel.FrameStorage.FrameChanged += FrameStorage_FrameChanged;
        }

        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.CausticsRenderer.Parameters.Reset();
        }

        private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Play_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowNotInThisVersionMessage();
        }

        private void Play_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Play and StopPlay are enabled by opposite preview states, so at most one of them
            // should be active whenever IsStopped and IsPlaying are complementary.
            e.CanExecute = previewView.IsStopped;
        }

        private void StopPlay_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            previewView.StopPlaying();
        }

        private void StopPlay_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = previewView.IsPlaying;
        }

        private void ZoomPreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command carries a MouseWheelEventArgs when it is triggered by the wheel, and any
            // other parameter or none resets the zoom.
            MouseWheelEventArgs wheelArgs = e.Parameter as MouseWheelEventArgs;
            if (wheelArgs != null)
            {
                // Each notch multiplies or divides the scale by 1.2, so two notches up go 1 to 1.2
                // to 1.44. A Delta of exactly 0 takes the zoom-out branch.
                if (wheelArgs.Delta > 0)
                {
                    previewView.Scale *= 1.2f;
                }
                else
                {
                    previewView.Scale /= 1.2f;
                }
            }
            else
            {
                previewView.Scale = 1f;
            }
        }

        private void ZoomPreview_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void RenderFrame_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Any queued or running work is stopped before a new render is started.
            this.ViewModel.StopRendering();
            this.ViewModel.RenderFrame();
        }

        private void RenderFrame_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void RenderAnimation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.StopRendering();
            this.ViewModel.RenderAnimation();
        }

        private void RenderAnimation_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void StopRendering_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.StopRendering();
        }

        private void StopRendering_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while at least one stored frame is queued or rendering, so an empty
            // frame storage leaves it disabled. FrameStorage_FrameChanged re-triggers this check.
            e.CanExecute = this.ViewModel.FrameStorage.Any(x => x.IsQueued || x.IsRendering);
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Open();
        }

        private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save();
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ShowNotInThisVersionMessage()
        {
            ShowFeatureNotSupportedDialog();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // The renderer is disposed as the window starts closing. This handler never sets
            // e.Cancel, so it does not block the close.
            this.ViewModel.CausticsRenderer.Dispose();
        }

        private void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = "Open Project";
            dialog.Filter = ProjectFileFilter;
            // The dialog is pre-filled with the current project path.
            dialog.FileName = this.ViewModel.CurrentProjectFile;
            // ShowDialog returns a nullable bool, so a cancelled dialog or a null result both skip
            // opening the project.
            if (dialog.ShowDialog(this) == true)
            {
                this.ViewModel.OpenProject(dialog.FileName);
            }
        }

        private void Save()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.RestoreDirectory = true;
            dialog.Title = "Save Project";
            dialog.Filter = ProjectFileFilter;
            dialog.FileName = this.ViewModel.CurrentProjectFile;
            if (dialog.ShowDialog(this) == true)
            {
                this.ViewModel.SaveProject(dialog.FileName);
            }
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            aboutDialog.Visibility = Visibility.Visible;
        }

        private void AboutCloseButton_Click(object sender, RoutedEventArgs e)
        {
            aboutDialog.Visibility = Visibility.Hidden;
        }

        private void WebLinkButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = "http://www.vendor.example" });
        }

        private void WebLinkBuyButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = "http://www.vendor.example/caustics" });
        }

        private void causticsRenderer_AskForSerial(object sender, Process process)
        {
            // The renderer can raise AskForSerial off the UI thread. In that case the handler
            // re-invokes itself synchronously through the Dispatcher, so the controls are only
            // touched on the UI thread.
            if (this.Dispatcher.CheckAccess())
            {
                enterSerialDialog.Visibility = Visibility.Visible;
                serialTextBox.Focus();
                askForSerialProcess = process;
            }
            else
            {
                this.Dispatcher.Invoke(new Action<object, Process>(causticsRenderer_AskForSerial), this, process);
            }
        }

        private void EnterSerialButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the number bound to the view model together with the process stored by the
            // last AskForSerial request.
            this.ViewModel.CausticsRenderer.SendSerialNumber(askForSerialProcess, this.ViewModel.SerialNumber);
            enterSerialDialog.Visibility = Visibility.Hidden;
        }

        private void ShowFeatureNotSupportedDialog()
        {
            featureNotSupportedDialog.Visibility = Visibility.Visible;
        }

        private void FeatureNotSupportedCloseButton_Click(object sender, RoutedEventArgs e)
        {
            featureNotSupportedDialog.Visibility = Visibility.Hidden;
        }

        private void LicenseAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            licenseDialog.Visibility = Visibility.Hidden;
        }

        private void RefreshFramesView()
        {
            // Setting DataContext to the same object raises no change, so it is cleared first to
            // make every binding in framesView re-evaluate against the view model.
            framesView.DataContext = null;
            framesView.DataContext = this.ViewModel;
        }

        private void FramesView_SelectionChanged(AnimationFrame frame)
        {
            previewView.StopPlaying();
            this.ViewModel.FramesView_SelectionChanged(frame);
        }

        private void FrameStorage_FrameChanged(AnimationFrame frame)
        {
            // Asks WPF to re-query every command's CanExecute, so StopRendering and the others
            // update when a frame's state changes rather than waiting for the next input event.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
