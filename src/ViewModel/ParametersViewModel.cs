/*
 * Gives a single binding source for both the shared caustics parameters and the preview view
 * model. The parameterless constructor is marked obsolete as an error, so compiled code cannot
 * call it.
 */
using CausticsGeneratorGUI.CausticsGenerator;

namespace CausticsGeneratorGUI.ViewModel
{
    public class ParametersViewModel : ViewModelBase
    {
        public CausticsParameters CausticsParameters { get; }
        public PreviewViewModel PreviewParameters { get; }

        [System.Obsolete("Only for XAML design-time data.", true)]
        public ParametersViewModel()
        {
            CausticsParameters = new CausticsParameters();
            PreviewParameters = new PreviewViewModel();
        }

        public ParametersViewModel(CausticsParameters parameters, PreviewViewModel previewViewModel)
        {
            CausticsParameters = parameters;
            PreviewParameters = previewViewModel;
        }
    }
}
