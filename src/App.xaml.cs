using System.Windows;

namespace CausticsGeneratorGUI
{
    public partial class App : Application
    {
    }
}
