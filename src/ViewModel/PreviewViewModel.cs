/*
 * Holds the preview panel's state: the frame shown, auto-render, tiled display, playback speed and
 * play state. Setters raise PropertyChanged for binding and plain delegate events for listeners.
 * MainWindowViewModel subscribes to FrameIncrement, AutoRenderChanged and PropertyChanged.
 * PreviewSerializer copies the saved subset to and from project XML.
 */
using System;
using System.Windows;
using CausticsGeneratorGUI.CausticsGenerator;
using CausticsGeneratorGUI.ViewModel;
using System.Xml.Serialization;

namespace CausticsGeneratorGUI.ViewModel
{
    public class PreviewViewModel : ViewModelBase
    {
        #region Events
        public event AutoRenderChangedHandler AutoRenderChanged;

        public void OnAutoRenderChanged(bool isAutoRender)
        {
            AutoRenderChanged?.Invoke(isAutoRender);
        }

        public event FrameChangedHandler FrameChanged;

        private void OnFrameChanged(AnimationFrame frame)
        {
            FrameChanged?.Invoke(frame);
        }

        public event FramesPerSecondChangedHandler FramesPerSecondChanged;

        private void OnFramesPerSecondChanged(int framesPerSecond)
        {
            FramesPerSecondChanged?.Invoke(framesPerSecond);
        }

        public event FrameIncrementHandler FrameIncrement;

        /// <summary>
        /// Raises FrameIncrement; MainWindowViewModel answers by advancing SelectedFrameNumber with
        /// wraparound and setting Frame.
        /// </summary>
        public void OnFrameIncrement()
        {
            FrameIncrement?.Invoke();
        }

        public event IsPlayingChangedHandler IsPlayingChanged;

        public void OnIsPlayingChanged(bool isPlaying)
        {
            IsPlayingChanged?.Invoke(isPlaying);
        }
        #endregion

        #region Properties
        bool autoRender;

        public bool AutoRender
        {
            get { return autoRender; }
            // Every assignment notifies and raises AutoRenderChanged, even when the value is
            // unchanged, so setting true again can restart a render.
            set
            {
                autoRender = value;
                NotifyPropertyChanged("AutoRender");
                OnAutoRenderChanged(autoRender);
            }
        }

        /// <summary>
        /// Starts as a new AnimationFrame so FrameNr can be read before any frame is assigned.
        /// </summary>
        AnimationFrame frame = new AnimationFrame();

        public AnimationFrame Frame
        {
            get { return frame; }
            // The setter notifies FrameNr rather than Frame, since FrameNr reads through this
            // field, and then raises FrameChanged with the new frame.
            set
            {
                frame = value;
                NotifyPropertyChanged("FrameNr");
                OnFrameChanged(frame);
            }
        }

        public int FrameNr
        {
            get
            {
                return frame.FrameNr;
            }
        }

        /// <summary>
        /// Always the inverse of ShowAsTiled, so it has no field of its own and is notified from
        /// ShowAsTiled's setter.
        /// </summary>
        public bool ShowAsImage
        {
            get { return !ShowAsTiled; }
        }

        bool showAsTiled;

        public bool ShowAsTiled
        {
            get { return showAsTiled; }
            set
            {
                showAsTiled = value;
                NotifyPropertyChanged("ShowAsImage");
                NotifyPropertyChanged("ShowAsTiled");            
            }
        }

        int framesPerSecond = 25;

        public int FramesPerSecond
        {
            get
            {
                return framesPerSecond;
            }
            // FramesPerSecondChanged fires before PropertyChanged, on every set.
            set
            {
                framesPerSecond = value;
                OnFramesPerSecondChanged(framesPerSecond);
                NotifyPropertyChanged("FramesPerSecond");
            }
        }

        bool isPlaying = false;

        public bool IsPlaying
        {
            get { return isPlaying; }
            // Only a real change raises IsPlayingChanged and PropertyChanged, so
            // FramesView_SelectionChanged setting false on a stopped preview raises nothing.
            set
            {
                if (isPlaying != value)
                {
                    isPlaying = value;
                    OnIsPlayingChanged(isPlaying);
                    NotifyPropertyChanged("IsPlaying");
                }
            }
        }
        #endregion

        #region Delegates
        public delegate void AutoRenderChangedHandler(bool isAutoRender);
        public delegate void FrameChangedHandler(AnimationFrame frame);
        public delegate void FrameIncrementHandler();
        public delegate void FramesPerSecondChangedHandler(int framesPerSecond);

        public delegate void IsPlayingChangedHandler(bool isPlaying);
        #endregion

        [Serializable]
        [XmlRoot("Preview")]
        public class PreviewSerializer
        {
            public bool ShowAsTiled;
            public bool AutoRender;
            /// <summary>
            /// Defaults to 25 like the view model, so a project file without this element loads 25.
            /// </summary>
            public int FramesPerSecond = 25;

            public void GetData(PreviewViewModel previewViewModel)
            {
                ShowAsTiled = previewViewModel.ShowAsTiled;
                AutoRender = previewViewModel.AutoRender;
                FramesPerSecond = previewViewModel.FramesPerSecond;
            }

            /// <summary>
            /// ShowAsTiled is forced off whatever the file holds. AutoRender is applied before
            /// FramesPerSecond, and its setter raises AutoRenderChanged, which can start a render.
            /// </summary>
            public void SetData(PreviewViewModel previewViewModel)
            {
                previewViewModel.ShowAsTiled = false; // Disable this feature for non-pro version
                previewViewModel.AutoRender = AutoRender;
                previewViewModel.FramesPerSecond = FramesPerSecond;
            }
        }
    }
}
