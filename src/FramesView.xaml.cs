/*
 * Shows a list of animation frames and republishes the list's selection as SelectionChanged,
 * carrying the selected AnimationFrame.
 */
using System.Windows;
using System.Windows.Controls;

namespace CausticsGeneratorGUI
{
    /// <summary>
    /// Interaction logic for FramesView.xaml
    /// </summary>
    public partial class FramesView : UserControl
    {
        public delegate void SelectionChangedHandler(CausticsGenerator.AnimationFrame frame);
        public event SelectionChangedHandler SelectionChanged;

        private void OnSelectionChanged(CausticsGenerator.AnimationFrame frame)
        {
            if(SelectionChanged != null)
            {
                SelectionChanged(frame);
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CausticsGenerator.AnimationFrame frame = (sender as ListBox).SelectedItem as CausticsGenerator.AnimationFrame;
            // A cleared selection, or an item that is not an AnimationFrame, raises nothing, so
            // handlers never receive null.
            if (frame != null)
            {
                OnSelectionChanged(frame);
            }
        }

        public FramesView()
        {
            InitializeComponent();
        }
    }
}
