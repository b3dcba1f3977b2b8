/*
 * Coordinates caustics rendering for the main window by wiring the renderer, its parameters and
 * the preview view model together. Initialize must run before anything else, since it sets
 * PreviewViewModel and subscribes every handler that reads it. Render requests put 1-based frame
 * numbers into batchRenderFrames. BeginBatchRender starts as many of them as the process limit
 * allows, and each RenderCompleted callback calls it again, so the queue drains one completion at
 * a time. Parameter changes clamp several options and, with auto-render on, restart a single-frame
 * render. Projects are read and written as XML through the nested ProjectSerializer, which copies
 * state to and from the parameters and the preview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using CausticsGeneratorGUI.CausticsGenerator;

namespace CausticsGeneratorGUI.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {
        #region Delegates
        public event RefreshFramesViewHandler RefreshFramesView;

        private void OnRefreshFramesView()
        {
            // With no subscribers nothing is raised; ShowNotInThisVersionMessage uses the same
            // null check.
            if (RefreshFramesView != null)
            {
                RefreshFramesView();
            }
        }

        public event ShowNotInThisVersionMessageHandler ShowNotInThisVersionMessage;

        private void OnShowNotInThisVersionMessage()
        {
            if (ShowNotInThisVersionMessage != null)
            {
                ShowNotInThisVersionMessage();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The three flags are constants, and only IsFreeVersion returns true.
        /// </summary>
        public bool IsProVersion
        {
            get { return false; }
        }

        public bool IsLiteVersion
        {
            get { return false; }
        }

        public bool IsFreeVersion
        {
            get { return true; }
        }


        /// <summary>
        /// Set by OpenProject once the file has opened, and by SaveProject after writing; it is
        /// empty before either runs.
        /// </summary>
        public string CurrentProjectFile = "";
        /// <summary>
        /// A single renderer lives as long as the view model, and its Parameters object is the one
        /// that the handlers, FrameStorage.Initialize and ProjectSerializer all read and write.
        /// </summary>
        public Renderer CausticsRenderer { get; } = new Renderer();
        AnimationFrame selectedFrameListItem = null;

        /// <summary>
        /// A change is notified only when the reference differs; previewView_FrameIncrement sets
        /// this to null on each playback step.
        /// </summary>
        public AnimationFrame SelectedFrameListItem
        {
            get { return selectedFrameListItem; }
            set
            {
                if (selectedFrameListItem != value)
                {
                    selectedFrameListItem = value;
                    NotifyPropertyChanged("SelectedFrameListItem");
                }
            }
        }

        int selectedFrameNumber = 1;

        /// <summary>
        /// This number is 1-based while FrameStorage is indexed from 0, so frame 3 is
        /// FrameStorage[2]; the setter raises no change notification.
        /// </summary>
        public int SelectedFrameNumber
        {
            get { return selectedFrameNumber; }
            set
            {
                selectedFrameNumber = value;
            }
        }

        FrameStorage frameStorage = new FrameStorage();

        public FrameStorage FrameStorage
        {
            get { return frameStorage; }
        }

        // Only for "Free" version
        int maxRenderProcesses = 4;

        /// <summary>
        /// The getter returns 1 whatever was assigned, so BeginBatchRender never runs more than one
        /// render process at a time, even for an animation.
        /// </summary>
        public int MaxRenderProcesses
        {
            get
            {
                return 1;
            }
            set
            {
                maxRenderProcesses = value;
            }
        }

        /// <summary>
        /// True only while a RenderAnimation batch is active; it makes BeginBatchRender read
        /// MaxRenderProcesses instead of 1, and it blocks the restart in
        /// PreviewViewModel_AutoRenderChanged.
        /// </summary>
        bool IsRenderingAnimation;
        string serialNumber;

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
                NotifyPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Assigned in Initialize and null before it, yet the parameter, completion and selection
        /// handlers all dereference it.
        /// </summary>
        public PreviewViewModel PreviewViewModel;
        #endregion

        #region Main Commands
        public void Initialize(PreviewViewModel previewViewModel)
        {
            PreviewViewModel = previewViewModel;

            // PreviewViewModel is assigned first because this direct call may select frame 1
            // through it. Calling the handler before subscribing sizes FrameStorage to the current
            // FrameCount, so the frame read below exists.
            CausticsParameters_FrameCountChanged(CausticsRenderer.Parameters);
            CausticsRenderer.Parameters.FrameCountChanged += CausticsParameters_FrameCountChanged;
            CausticsRenderer.Parameters.ParameterChanged += CausticsParameters_ParameterChanged;

            CausticsRenderer.InvalidSerial += causticsRenderer_InvalidSerial;
            CausticsRenderer.Error += causticsRenderer_Error;
            CausticsRenderer.RenderBegun += causticsRenderer_RenderBegun;
            CausticsRenderer.RenderCompleted += CausticsRenderer_RenderCompleted;
            CausticsRenderer.RenderProgress += CausticsRenderer_RenderProgress;

            // SelectedFrameNumber starts at 1, so the preview shows FrameStorage[0].
            previewViewModel.Frame = frameStorage[selectedFrameNumber - 1];
            previewViewModel.FrameIncrement += previewView_FrameIncrement;
            previewViewModel.PropertyChanged += previewView_PropertyChanged;
            previewViewModel.AutoRenderChanged += PreviewViewModel_AutoRenderChanged;

            MaxRenderProcesses = Environment.ProcessorCount;

            // Load project if one was passed as a parameter
            if (Environment.GetCommandLineArgs().Length == 2)
            {
                string filename = Environment.GetCommandLineArgs()[1];
                if (File.Exists(filename))
                {
                    OpenProject(filename);
                }
            }

            // Runs after any project load, so the frames are set up from the parameters that load
            // applied.
            FrameStorage.Initialize(CausticsRenderer.Parameters);
        }

        /// <summary>
        /// Only the selected frame is queued, and clearing IsRenderingAnimation makes
        /// BeginBatchRender start it with a limit of one process. Its validity and file names are
        /// reset right away, before the render begins.
        /// </summary>
        public void RenderFrame()
        {
            IsRenderingAnimation = false;
            batchRenderFrames.Enqueue(SelectedFrameNumber);
            FrameStorage[SelectedFrameNumber - 1].IsValid = false;
            FrameStorage[SelectedFrameNumber - 1].FileNames = new List<string>();

            BeginBatchRender();
        }

        /// <summary>
        /// Every frame is invalidated first, then frame numbers 1 to Count are queued in order;
        /// with 10 frames the queue holds 1 through 10, and BeginBatchRender takes frame 1 first.
        /// </summary>
        public void RenderAnimation()
        {
            IsRenderingAnimation = true;
            foreach (AnimationFrame frame in FrameStorage)
            {
                frame.IsValid = false;
                frame.FileNames = new List<string>();
            }

            for (int frameNr = 0; frameNr < frameStorage.Count; frameNr++)
            {
                batchRenderFrames.Enqueue(frameNr + 1);
            }

            BeginBatchRender();
        }

        /// <summary>
        /// The queue is emptied before cancelling so BeginBatchRender has nothing left to start;
        /// CancelRendering is then called for every frame's FrameNr, whether that frame is
        /// rendering or not.
        /// </summary>
        public void StopRendering()
        {
            batchRenderFrames.Clear();
            for (int renderFrameIndex = 0; renderFrameIndex < frameStorage.Count; renderFrameIndex++)
            {
                CausticsRenderer.CancelRendering(frameStorage[renderFrameIndex].FrameNr);
            }
            IsRenderingAnimation = false;
        }

        public void BeginBatchRender()
        {
            // The queued flags are set before the dequeue loop, so they describe the queue as it
            // stood when the call began; a frame that is already rendering is never flagged as
            // queued.
            int maxProcesses;
            if (IsRenderingAnimation)
                maxProcesses = MaxRenderProcesses;
            else
                maxProcesses = 1;

            foreach (AnimationFrame frame in FrameStorage)
            {
                if (batchRenderFrames.Contains(frame.FrameNr) && !frame.IsRendering)
                {
                    frame.IsQueued = true;
                }
                else
                {
                    frame.IsQueued = false;
                }
            }

            // Only free slots are filled. With 1 process allowed and 0 in progress, one frame is
            // dequeued; with 1 already in progress, the loop body never runs. An empty queue
            // simply leaves the slot idle.
            for (int renderIndex = CausticsRenderer.RenderThreadsInProgressCount; renderIndex < maxProcesses; renderIndex++)
            {
                if (batchRenderFrames.Count > 0)
                {
                    int frameNr = batchRenderFrames.Dequeue();
                    CausticsRenderer.BeginRenderFrame(frameNr);
                }
            }
        }

        public void OpenProject(string filename)
        {
            // Rendering is stopped and the queue emptied before any state is replaced.
            StopRendering();

            // Open the project
            FileStream fileStream;
            try
            {
                // If the file cannot be opened, a message is shown and the method returns, and
                // nothing changes beyond the stop above.
                fileStream = new FileStream(filename, FileMode.Open);
            }
            catch (Exception)
            {
                // Couldn't open the project file
                SystemAbstraction.ShowMessageBox("The file '" + filename + "' cannot be opened.", "Caustics Generator",
                    SystemAbstraction.MessageBoxButton.OK, SystemAbstraction.MessageBoxImage.Stop);
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(ProjectSerializer));
            // DTD processing is prohibited, so a document that carries a DTD is rejected by the
            // reader rather than processed.
            XmlReader reader = new XmlTextReader(fileStream) { DtdProcessing = DtdProcessing.Prohibit };
            bool isProject;
            try
            {
                // CanDeserialize checks that the root element is CausticsGenerator, the name
                // XmlRoot gives ProjectSerializer; input that is not XML throws instead and is
                // treated as not a project.
                isProject = serializer.CanDeserialize(reader);
            }
            catch (XmlException)
            {
                // Not XML at all
                isProject = false;
            }
            if (isProject)
            {
                try
                {
                    // Malformed content surfaces as InvalidOperationException. SetData then pushes
                    // the values into the parameters and the preview; a true AutoRender reaches
                    // PreviewViewModel_AutoRenderChanged and starts a render of the selected
                    // frame.
                    ProjectSerializer project = (ProjectSerializer)serializer.Deserialize(reader);
                    project.SetData(this);
                }
                catch (InvalidOperationException)
                {
                    // A project root whose content is malformed
                    isProject = false;
                }
            }
            if (!isProject)
            {
                // Not a valid save file
                SystemAbstraction.ShowMessageBox("The file '" + filename + "' is not a valid Caustics Generator.", "Caustics Generator",
                    SystemAbstraction.MessageBoxButton.OK, SystemAbstraction.MessageBoxImage.Stop);
            }

            fileStream.Close();

            CurrentProjectFile = filename;
            // Whether or not the file held a valid project, the frame storage is rebuilt from the
            // parameters and frame 1 is selected.
            FrameStorage.Initialize(CausticsRenderer.Parameters);

            FramesView_SelectionChanged(FrameStorage[0]);
        }

        /// <summary>
        /// Runs the same checks as OpenProject but on an in-memory string, with no message, no stop
        /// of rendering and no frame reset. True means SetData ran; false covers non-XML input, a
        /// wrong root element and malformed content.
        /// </summary>
        public bool LoadProjectData(string data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProjectSerializer));
            XmlReader reader = new XmlTextReader(new StringReader(data)) { DtdProcessing = DtdProcessing.Prohibit };
            try
            {
                if (serializer.CanDeserialize(reader))
                {
                    ProjectSerializer project = (ProjectSerializer)serializer.Deserialize(reader);
                    project.SetData(this);
                    return true;
                }
            }
            catch (XmlException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            // Not a valid save file
            return false;
        }

        // Makes the text returned compatible with UTF-8 XML files
        private sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// StringWriter reports UTF-16 by default, and XmlSerializer writes the writer's
            /// Encoding into the XML declaration, so the saved text declares utf-8 to match the
            /// UTF-8 StreamWriter in SaveProject.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;
        }

        /// <summary>
        /// Any existing file is overwritten because append is false, and the path is recorded only
        /// after the write has succeeded.
        /// </summary>
        public void SaveProject(string filename)
        {
            StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8);
            writer.Write(GetSaveProjectData());
            writer.Close();

            CurrentProjectFile = filename;
        }

        /// <summary>
        /// Snapshots the parameters and preview settings into a new ProjectSerializer and returns
        /// its XML text; LoadProjectData and OpenProject accept the same text back.
        /// </summary>
        public string GetSaveProjectData()
        {
            ProjectSerializer project = new ProjectSerializer();
            project.GetData(this);

            XmlSerializer serializer = new XmlSerializer(typeof(ProjectSerializer));
            using (var sww = new Utf8StringWriter())
            {
                serializer.Serialize(sww, project);
                return sww.ToString();
            }
        }
        #endregion

        #region Main Events
        /// <summary>
        /// The frames view is refreshed both before and after the count change. A selected frame
        /// that no longer exists gives way to frame 1.
        /// </summary>
        private void CausticsParameters_FrameCountChanged(CausticsParameters parameters)
        {
            OnRefreshFramesView();
            FrameStorage.SetFrameCount(parameters.FrameCount);
            // Example: with frame 8 selected and FrameCount cut to 5, 8 > 5, so frame 1 is
            // selected.
            if (SelectedFrameNumber > FrameStorage.Count)
                FramesView_SelectionChanged(FrameStorage[0]);
            OnRefreshFramesView();
        }

        private void CausticsParameters_ParameterChanged(CausticsParameters parameters)
        {
            // With auto-render on, any parameter change cancels all work and re-queues just the
            // selected frame.
            if (PreviewViewModel.AutoRender)
            {
                StopRendering();

                RenderFrame();
            }

            // Each of these output flags is reset to false and ShowNotInThisVersionMessage raised.
            // The checks are independent, so a single change can raise several messages.
            if (parameters.SaveHeightMapOutput)
            {
                parameters.SaveHeightMapOutput = false;
                OnShowNotInThisVersionMessage();
            }

            if (parameters.SaveNormalMapOutput)
            {
                parameters.SaveNormalMapOutput = false;
                OnShowNotInThisVersionMessage();
            }

            if (parameters.SaveAsTgaOutput)
            {
                parameters.SaveAsTgaOutput = false;
                OnShowNotInThisVersionMessage();
            }

            if (parameters.SaveAsHdrOutput)
            {
                parameters.SaveAsHdrOutput = false;
                OnShowNotInThisVersionMessage();
            }

            // Values above the caps are cut back: SpectralSamples of 4 becomes 1 and MotionBlur of
            // 3 becomes 1, each with the message, while Width of 1024 becomes 512 without one.
            if (parameters.SpectralSamples > 1)
            {
                parameters.SpectralSamples = 1;
                OnShowNotInThisVersionMessage();
            }

            if (parameters.Width > 512)
            {
                parameters.Width = 512;
            }

            if (parameters.MotionBlur > 1)
            {
                parameters.MotionBlur = 1;
                OnShowNotInThisVersionMessage();
            }
        }

        /// <summary>
        /// Every queued and running frame is cancelled before the message appears.
        /// </summary>
        private void causticsRenderer_InvalidSerial(object sender)
        {
            StopRendering();

            SystemAbstraction.ShowMessageBox("The entered serial number is not valid!" + "\n" + "\n" +
                "Try again and verify that you have entered the serial number correctly.",
                "Caustics Generator",
            SystemAbstraction.MessageBoxButton.OK, SystemAbstraction.MessageBoxImage.Stop);
        }

        private void causticsRenderer_Error(object sender, Process process, string message)
        {
            SystemAbstraction.ShowMessageBox(message, "Caustics Generator",
            SystemAbstraction.MessageBoxButton.OK, SystemAbstraction.MessageBoxImage.Error);
        }

        /// <summary>
        /// Stores the renderer's frame object in FrameStorage as its render starts.
        /// </summary>
        private void causticsRenderer_RenderBegun(AnimationFrame frame)
        {
            FrameStorage.SetFrame(frame);
        }

        private void CausticsRenderer_RenderCompleted(AnimationFrame frame)
        {
            // The frame is marked 100 percent before it is stored, so the stored copy reads as
            // complete; the preview takes it only when it is the selected frame.
            frame.PercentComplete = 100;
            FrameStorage.SetFrame(frame);
            if (SelectedFrameNumber == frame.FrameNr)
                PreviewViewModel.Frame = frame;

            // Starting the next queued frame here is what moves a batch forward, because each
            // completion frees a slot and then fills it.
            BeginBatchRender();

            // The animation flag is cleared only once the queue is empty and no frame is still
            // queued or rendering, so with several processes it stays set until the last one
            // completes.
            if (batchRenderFrames.Count == 0)
                if (!FrameStorage.Any(x => x.IsQueued || x.IsRendering))
                {
                    IsRenderingAnimation = false;
                }
        }

        private void CausticsRenderer_RenderProgress(AnimationFrame frame, float percent)
        {
            FrameStorage.SetFrame(frame);
            frame.PercentComplete = percent;
        }

        /// <summary>
        /// Selecting a frame stops playback and takes SelectedFrameNumber from the frame's FrameNr,
        /// so the two stay in step.
        /// </summary>
        public void FramesView_SelectionChanged(AnimationFrame frame)
        {
            PreviewViewModel.IsPlaying = false;
            PreviewViewModel.Frame = frame;
            SelectedFrameNumber = PreviewViewModel.Frame.FrameNr;
        }

        /// <summary>
        /// Advances playback by one frame with wraparound: with 10 frames, frame 10 goes to 1 and
        /// frame 4 goes to 5.
        /// </summary>
        private void previewView_FrameIncrement()
        {
            if (SelectedFrameNumber + 1 > frameStorage.Count)
                SelectedFrameNumber = 1;
            else
                SelectedFrameNumber++;
            PreviewViewModel.Frame = frameStorage[selectedFrameNumber - 1];
            SelectedFrameListItem = null;
        }

        /// <summary>
        /// The message is raised only when ShowAsTiled itself changed and is now true; the value is
        /// not reset here.
        /// </summary>
        private void previewView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PreviewViewModel.ShowAsTiled)
            {
                if (e.PropertyName == "ShowAsTiled")
                {
                    OnShowNotInThisVersionMessage();
                }
            }
        }

        private void PreviewViewModel_AutoRenderChanged(bool isAutoRender)
        {
            // Turning auto-render on during an animation render is ignored; otherwise it restarts
            // with just the selected frame, and turning it off stops nothing.
            if (isAutoRender && !IsRenderingAnimation)
            {
                StopRendering();
                RenderFrame();
            }
        }
        #endregion

        #region Batch Rendering
        /// <summary>
        /// Holds pending 1-based frame numbers, first in, first out. RenderFrame and
        /// RenderAnimation fill it, BeginBatchRender drains it and StopRendering empties it.
        /// </summary>
        Queue<int> batchRenderFrames = new Queue<int>();
        #endregion

        #region Save Helpers

        /// <summary>
        /// The root element is CausticsGenerator, with Caustics, Output and Preview child elements
        /// taken from its public fields; OpenProject and LoadProjectData both check for that root.
        /// </summary>
        [Serializable]
        [XmlRoot("CausticsGenerator")]
        public class ProjectSerializer
        {
            public CausticsParameters.CausticsParameterSerializer Caustics = new CausticsParameters.CausticsParameterSerializer();
            public CausticsParameters.OutputParameterSerializer Output = new CausticsParameters.OutputParameterSerializer();
            public PreviewViewModel.PreviewSerializer Preview = new PreviewViewModel.PreviewSerializer();

            public void GetData(MainWindowViewModel mainWindowViewModel)
            {            
                Caustics.GetData(mainWindowViewModel.CausticsRenderer.Parameters);
                Output.GetData(mainWindowViewModel.CausticsRenderer.Parameters);
                Preview.GetData(mainWindowViewModel.PreviewViewModel);
            }

            public void SetData(MainWindowViewModel mainWindowViewModel)
            {
                // Preview is applied after both parameter groups, so a render started by its
                // AutoRender setter uses the parameters just loaded.
                Caustics.SetData(mainWindowViewModel.CausticsRenderer.Parameters);
                Output.SetData(mainWindowViewModel.CausticsRenderer.Parameters);
                Preview.SetData(mainWindowViewModel.PreviewViewModel);
            }

        }

        public delegate void RefreshFramesViewHandler();

        public delegate void ShowNotInThisVersionMessageHandler();

        #endregion
    }
}
