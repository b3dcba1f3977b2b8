/*
 * Shows the preview view model's current frame in a WPF control. The control creates its own
 * PreviewViewModel, makes it the data context and, on each FrameChanged, loads the frame's first
 * file into previewImage. Scale sets the previewScale transform on both axes. A mouse wheel turn
 * is passed on to the ZoomPreviewCommand resource, so the zoom is handled wherever that command is
 * bound. IsPlaying and IsStopped only read the view model's state.
 */
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CausticsGeneratorGUI.CausticsGenerator;
using CausticsGeneratorGUI.ViewModel;

namespace CausticsGeneratorGUI
{
    /// <summary>
    /// Interaction logic for PreviewView.xaml
    /// </summary>
    public partial class PreviewView : UserControl
    {
        /// <summary>
        /// Created with the control and never replaced, so the FrameChanged handler attached in the
        /// constructor stays on this one instance.
        /// </summary>
        public PreviewViewModel ViewModel { get; } = new PreviewViewModel();

        private float scale = 1f;

        public float Scale
        {
            get { return scale; }
            set
            {
                // The same factor goes to both axes so the preview zooms without distortion; 2
                // doubles width and height.
                scale = value;
                previewScale.ScaleX = scale;
                previewScale.ScaleY = scale;
            }
        }

        public bool IsPlaying
        {
            get { return ViewModel.IsPlaying; }
        }

        public bool IsStopped
        {
            get { return !ViewModel.IsPlaying; }
        }

        public PreviewView()
        {
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in XAML resolve against
            // ViewModel.
            this.DataContext = ViewModel;
            ViewModel.FrameChanged += ViewModel_FrameChanged;
        }

        public void StopPlaying()
        {
            ViewModel.IsPlaying = false;
        }

        private void ViewModel_FrameChanged(AnimationFrame frame)
        {
            // With no files the image is cleared. Only the first name is shown when a frame has
            // several, such as a .bmp and a .tga.
            if (frame.FileNames.Count == 0)
            {
                previewImage.Source = null;
                return;
            }
            // Read from a stream, not a Uri: a Uri would be served from WPF's image cache after the
            // renderer writes the same file again.
            using (FileStream stream = File.OpenRead(frame.FileNames[0]))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block closes the file and the file is not left locked.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                previewImage.Source = image;
            }
        }

        private void PreviewView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // FindResource throws if the resource is missing. The wheel arguments are the command
            // parameter, so the handler can read Delta.
            RoutedUICommand zoomCommand = (RoutedUICommand)FindResource("ZoomPreviewCommand");
            zoomCommand.Execute(e, this);
        }
    }
}
