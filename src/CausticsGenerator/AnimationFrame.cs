/*
 * Holds the observable state of one animation frame: its number, render progress, rendering,
 * queued and valid flags, and the files it produced. Each setter raises PropertyChanged so bound
 * views update. Setters also notify the computed properties that depend on them: IsUnavailable
 * follows IsValid and IsRendering, and FileNamesText follows FileNames. Copy moves another frame's
 * state through the setters, so every notification fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace CausticsGeneratorGUI.CausticsGenerator
{
    public class AnimationFrame : INotifyPropertyChanged
    {

        /// <summary>
        /// Raises PropertyChanged with the given property name; with no subscribers the null check
        /// makes it do nothing.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private int frameNr = 1;
        public int FrameNr
        {
            get { return frameNr; }
            set { frameNr = value; NotifyPropertyChanged("FrameNr"); }
        }

        private float renderProgress = -10;
        public float RenderProgress
        {
            get { return renderProgress; }
            set { renderProgress = value; NotifyPropertyChanged("RenderProgress"); }
        }

        private bool isRendering;
        public bool IsRendering
        {
            get { return isRendering; }
            // Any assignment also clears IsQueued and notifies IsUnavailable, which is derived
            // from this flag.
            set { isRendering = value; NotifyPropertyChanged("IsRendering"); NotifyPropertyChanged("IsUnavailable"); IsQueued = false;}
        }

        private List<String> fileNames = new List<String>();
        public List<String> FileNames
        {
            get { return fileNames; }
            // Only FileNamesText is notified here; adding to or removing from the existing list in
            // place raises nothing.
            set { fileNames = value; NotifyPropertyChanged("FileNamesText"); }
        }
        public String FileNamesText
        {
            // Joins the file names without their directories, one per line: ["C:\r\a.bmp",
            // "C:\r\a.tga"] gives "a.bmp\na.tga", and an empty list gives "".
            get
            {
                String names = "";
                foreach (String name in FileNames)
                {
                    if (names.Length != 0) names += "\n";
                    names += System.IO.Path.GetFileName(name);
                }
                return names;
            }
        }



        private bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; NotifyPropertyChanged("IsValid"); NotifyPropertyChanged("IsUnavailable"); }
        }
        
        private float percentComplete;
        public float PercentComplete
        {
            get { return percentComplete; }
            set { percentComplete = value; NotifyPropertyChanged("PercentComplete"); }
        }
     
        public bool IsUnavailable
        {
            get { return !IsValid && !IsRendering; }
        }

        private bool isQueued;
        public bool IsQueued
        {
            get { return isQueued;  }
            set { isQueued = value; NotifyPropertyChanged("IsQueued"); }
        }

        public void Copy(AnimationFrame otherFrame)
        {
            FrameNr = otherFrame.FrameNr;
            RenderProgress = otherFrame.RenderProgress;
            IsRendering = otherFrame.IsRendering;
            // The list reference is shared with otherFrame, not duplicated.
            FileNames = otherFrame.FileNames;
            IsValid = otherFrame.IsValid;
            PercentComplete = otherFrame.PercentComplete;
            // IsQueued is assigned after IsRendering because the IsRendering setter resets it to
            // false; in the other order the copied queue state would be lost.
            IsQueued = otherFrame.IsQueued;
        }

    }
}
