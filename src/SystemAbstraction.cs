/*
 * Wraps WPF threading and message boxes behind static calls, and defines two routed commands.
 * Initialize creates one DispatcherObject whose Dispatcher belongs to the thread that calls it. So
 * Initialize must run on the UI thread before RunOnUiThread is used, which then runs a handler on
 * that thread. ShowMessageBox maps its own button and icon enums onto the WPF ones and reports
 * whether OK was chosen.
 */
using System;

using System.Windows;
using System.Windows.Threading;

namespace CausticsGeneratorGUI
{
    internal class SystemAbstraction: DispatcherObject
    {
        private static SystemAbstraction instance;

        public static void Initialize()
        {
            instance = new SystemAbstraction();
        }

        public static void RunOnUiThread(EventHandler e)
        {
            instance.RunOnUiThreadImpl(e);            
        }

        private void RunOnUiThreadImpl(EventHandler e)
        {
                 
            // From another thread, Invoke blocks until the handler has finished on the dispatcher
            // thread. On that thread, the handler is called directly. Both paths pass this object
            // as sender and null as the event args.
            if (!Dispatcher.CheckAccess() )
            {
                Dispatcher.Invoke(e, new object[] { this, null });
            }
            else
            {
                e(this, null);
            }
        }

        public enum MessageBoxButton
        {
            OK = 0,
            OKCancel = 1
        }

        public enum MessageBoxImage
        {
            Stop = 0,
            Error = 1
        }


        public static Boolean ShowMessageBox(String message, String title,    
            MessageBoxButton buttons, MessageBoxImage image)
        {
                System.Windows.MessageBoxButton translatedButtons = System.Windows.MessageBoxButton.OK;
                // Hand is the fallback icon and is also the icon that Stop maps to.
                System.Windows.MessageBoxImage translatedImage = System.Windows.MessageBoxImage.Hand;
 
                if (buttons == MessageBoxButton.OK)
                {
                    translatedButtons = System.Windows.MessageBoxButton.OK;
                }
                if (buttons == MessageBoxButton.OKCancel)
                {
                    translatedButtons = System.Windows.MessageBoxButton.OKCancel;
                }

                if (image == MessageBoxImage.Stop)
                {
                    translatedImage = System.Windows.MessageBoxImage.Hand;
                }
                if (image == MessageBoxImage.Error)
                {
                    translatedImage = System.Windows.MessageBoxImage.Error;
                }
                MessageBoxResult result = MessageBox.Show(message, title, translatedButtons, translatedImage);
                // Any result other than OK, such as Cancel, returns false.
                if (result == MessageBoxResult.OK)
                {
                    return true;
                }

                return false;
            
        }    
        
    }



    /// <summary>
    /// Both commands are single shared instances, with a display text, a command name and this
    /// class as owner type.
    /// </summary>
    public static class CausticsGeneratorCommands
    {
        public static readonly System.Windows.Input.RoutedUICommand RenderAnimation 
            = new System.Windows.Input.RoutedUICommand(
                "Render the whole animation sequence",
                "RenderAnimation", 
                typeof(CausticsGeneratorCommands));

        public static readonly System.Windows.Input.RoutedUICommand RenderFrame
        = new System.Windows.Input.RoutedUICommand(
            "Render currently selected frame",
            "RenderFrame",
            typeof(CausticsGeneratorCommands));
    }



}
