/*
 * Keeps the user-editable caustics render and output settings and reports edits in three ways:
 * PropertyChanged for data binding, ParameterChanged for most render-affecting edits, and
 * FrameCountChanged for frame-count edits only. Several setters clamp or round their input before
 * storing it. Two nested classes mirror the settings as public fields under the XML roots Caustics
 * and Output. GetData copies values from a live instance, and SetData writes them back through the
 * properties, so the same clamping and events apply on load. Output file names end in a
 * printf-style frame-number suffix.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace CausticsGeneratorGUI.CausticsGenerator
{
    public class CausticsParameters : INotifyPropertyChanged
    {
        public static int FrameNumberDigits = 3;
        /// <summary>
        /// Built once when the type is initialized; with FrameNumberDigits = 3 it is "_%03d", five
        /// characters. Static initializers run in text order, so FrameNumberDigits must stay
        /// declared above this line, and changing it later does not rebuild the suffix.
        /// </summary>
        private static string CStyleNumberFormat = "_%0" + FrameNumberDigits.ToString() + "d"; // Compatible with c++/Boost printf functions


        #region UserParameterSerializer

        /// <summary>
        /// Snapshot of the simulation settings for XML storage; XmlSerializer writes these public
        /// fields, and the initializers are the values kept when a file omits an element.
        /// </summary>
        [Serializable()]
        [System.Xml.Serialization.XmlRootAttribute("Caustics")]
        public class CausticsParameterSerializer
        {
            // Caustics parameters
            public int FrameCount = 16;
            public int Resolution = 128;
            public float Depth = 5.0f;
            public float Intensity = 0.05f;
            public float AmplitudeFilter = 30.0f;
            public float FrequencyFilter = 1.5f;
            public float TimeFilter = 14.0f;

            public Color BackgroundColor = new Color();
            public float BackgroundIntensity = 1.0f;
            public int SpectralSamples = 1;
            public float RefractionSpread = 0.08f;
            public int LightAngle;

            /// <summary>
            /// Copies every simulation setting from the live parameters into this snapshot.
            /// </summary>
            public void GetData(CausticsParameters causticsParameters)
            {
                FrameCount = causticsParameters.FrameCount;
                Resolution = causticsParameters.Resolution;
                Depth = causticsParameters.Depth;
                Intensity = causticsParameters.Intensity;
                AmplitudeFilter = causticsParameters.AmplitudeFilter;
                FrequencyFilter = causticsParameters.FrequencyFilter;
                TimeFilter = causticsParameters.TimeFilter;
                BackgroundColor = causticsParameters.BackgroundColor;
                BackgroundIntensity = causticsParameters.BackgroundIntensity;
                SpectralSamples = causticsParameters.SpectralSamples;
                RefractionSpread = causticsParameters.RefractionSpread;
                LightAngle = causticsParameters.LightAngle;
            }

            /// <summary>
            /// Writes back through the public properties, so a stored Resolution below 8 or
            /// FrameCount below 1 is clamped, and each assignment raises its notifications.
            /// </summary>
            public void SetData(CausticsParameters causticsParameters)
            {
                causticsParameters.FrameCount = FrameCount;
                causticsParameters.Resolution = Resolution;
                causticsParameters.Depth = Depth;
                causticsParameters.Intensity = Intensity;
                causticsParameters.AmplitudeFilter = AmplitudeFilter;
                causticsParameters.FrequencyFilter = FrequencyFilter;
                causticsParameters.TimeFilter = TimeFilter;
                causticsParameters.BackgroundColor = BackgroundColor;
                causticsParameters.BackgroundIntensity = BackgroundIntensity;
                causticsParameters.SpectralSamples = SpectralSamples;
                causticsParameters.RefractionSpread = RefractionSpread;
                causticsParameters.LightAngle = LightAngle;
            }
        }

         /// <summary>
         /// Snapshot of the output settings; Size maps to Width because the image is square.
         /// </summary>
         [Serializable()]
         [System.Xml.Serialization.XmlRootAttribute("Output")]
        public class OutputParameterSerializer
        {
            public int Size = 256;
            public bool SaveAsBmp = true;
            public bool SaveAsTga = false;
            public bool SaveAsHdr = false;
            public bool SaveHeightMap = false;
            public bool SaveNormalMap = false;
            public string OutputFileName = "CausticsRender_%03d";
            public int Antialiasing = 1;
            public int MotionBlur = 1;

            public void GetData(CausticsParameters causticsParameters)
            {
                Size = causticsParameters.Width;
                SaveAsBmp = causticsParameters.SaveAsBmpOutput;
                SaveAsTga = causticsParameters.SaveAsTgaOutput;
                SaveAsHdr = causticsParameters.SaveAsHdrOutput;
                SaveHeightMap = causticsParameters.SaveHeightMapOutput;
                SaveNormalMap = causticsParameters.SaveNormalMapOutput;
                OutputFileName = causticsParameters.OutputFileName;
                Antialiasing = causticsParameters.Antialiasing;
                MotionBlur = causticsParameters.MotionBlur;
             }

            /// <summary>
            /// Assigns through the properties, so a Size below 16 is raised to 16 by the Width
            /// setter.
            /// </summary>
            public void SetData(CausticsParameters causticsParameters)
            {
                causticsParameters.Width = Size;
                causticsParameters.SaveAsBmpOutput = SaveAsBmp;
                causticsParameters.SaveAsTgaOutput = SaveAsTga;
                causticsParameters.SaveAsHdrOutput = SaveAsHdr;
                causticsParameters.SaveHeightMapOutput = SaveHeightMap;
                causticsParameters.SaveNormalMapOutput = SaveNormalMap;
                causticsParameters.OutputFileName = OutputFileName;
                causticsParameters.Antialiasing = Antialiasing;
                causticsParameters.MotionBlur = 1;
            }

        }

        #endregion



        private int width = 256;
        private int frameCount = 16;
        private int resolution = 128;

        private Color backgroundColor = new Color();
        private float backgroundIntensity = 1.0f;

        // Output parameters
        private bool saveAsBmpOutput = true;
        private bool saveAsTgaOutput;
        private bool saveAsHdrOutput;
        private bool saveHeightMapOutput;
        private bool saveNormalMapOutput;
        /// <summary>
        /// Defaults to the user's Pictures folder with the base name CausticsRender followed by the
        /// frame-number suffix, e.g. ...\CausticsRender_%03d.
        /// </summary>
        private string outputFileName =Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "CausticsRender" + CStyleNumberFormat);
        private int antialiasing = 1;
        private int motionBlur = 1;

        // Caustics parameters
        private float depth;
        private float intensity;
        private float amplitudeFilter;
        private float frequencyFilter;
        private float timeFilter;

        private int spectralSamples = 1;

        private float refractionSpread = 0.08f;

        private int lightAngle;


        /// <summary>
        /// Raised by most setters after storing a value; the output file name setters and
        /// SaveAsBmpOutput raise only PropertyChanged.
        /// </summary>
        public delegate void ParameterChangedHandler(CausticsParameters sender);
        public event ParameterChangedHandler ParameterChanged;

        private void OnParameterChanged()
        {
            if (ParameterChanged != null)
                ParameterChanged(this);
        }

        /// <summary>
        /// Raised only by the FrameCount setter, ahead of its PropertyChanged and ParameterChanged
        /// notifications.
        /// </summary>
        public delegate void FrameCountChangedHandler(CausticsParameters sender);
        public event FrameCountChangedHandler FrameCountChanged;

        private void OnFrameCountChanged()
        {
            if (FrameCountChanged != null)
                FrameCountChanged(this);
        }


        public CausticsParameters()
        {
            Reset();
        }

        /// <summary>
        /// Restores only the five simulation filter values and leaves size, output and background
        /// settings untouched. Each assignment goes through its setter, so subscribers receive five
        /// separate ParameterChanged events.
        /// </summary>
        public void Reset()
        {
            Depth = 5.0f;
            Intensity = 0.05f;
            AmplitudeFilter = 30.0f;
            FrequencyFilter = 1.5f;
            TimeFilter = 14.0f;
        }

        #region INotifyPropertyChanged Members


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Properties

        public int Width
        {
            get { return width; }
            // Clamped to at least 16 (10 becomes 16); Height is notified too because it always
            // returns the same value.
            set { width = Math.Max(16, value); NotifyPropertyChanged("Width"); NotifyPropertyChanged("Height"); OnParameterChanged(); }
        }

        public int Height
        {
            // Images are square, so there is no separate height field.
            get { return width; } // Same as width
        }

        public int FrameCount
        {
            get { return frameCount; }
            // Clamped to at least 1, so zero or negative counts become 1.
            set { frameCount = Math.Max(1, value); OnFrameCountChanged(); NotifyPropertyChanged("FrameCount"); OnParameterChanged(); }
        }

        public int Resolution
        {
            get { return resolution; }
            // Clamped to at least 8.
            set { resolution = Math.Max(8, value); NotifyPropertyChanged("Resolution"); OnParameterChanged(); }
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; NotifyPropertyChanged("BackgroundColor"); OnParameterChanged(); }
        }

        public float BackgroundIntensity
        {
            get { return backgroundIntensity; }
            // Rounded to one decimal place, so 1.26 is stored as 1.3.
            set { backgroundIntensity = (float)Math.Round(value, 1); NotifyPropertyChanged("BackgroundIntensity"); OnParameterChanged(); }
        }

        public bool SaveAsBmpOutput
        {
            get { return saveAsBmpOutput; }
            set { saveAsBmpOutput = value; NotifyPropertyChanged("SaveAsBmpOutput"); }
        }

        public bool SaveAsTgaOutput
        {
            get { return saveAsTgaOutput; }
            set { saveAsTgaOutput = value; OnParameterChanged(); NotifyPropertyChanged("SaveAsTgaOutput"); }
        }

        public bool SaveAsHdrOutput
        {
            get { return saveAsHdrOutput; }
            set { saveAsHdrOutput = value; NotifyPropertyChanged("SaveAsHdrOutput"); OnParameterChanged(); }
        }

        public bool SaveHeightMapOutput
        {
            get { return saveHeightMapOutput; }
            set { saveHeightMapOutput = value; OnParameterChanged(); NotifyPropertyChanged("SaveHeightMapOutput"); }
        }

        public bool SaveNormalMapOutput
        {
            get { return saveNormalMapOutput; }
            set { saveNormalMapOutput = value; OnParameterChanged(); NotifyPropertyChanged("SaveNormalMapOutput"); }
        }

        public String OutputFileName
        {
            get { return outputFileName; }
            // Also notifies OutputFileNameStripped, which is derived from this value.
            set { outputFileName = value; NotifyPropertyChanged("OutputFileName"); NotifyPropertyChanged("OutputFileNameStripped"); }
        }

        public String OutputFileNameStripped
        {
            // Cuts off the last five characters, the length of the suffix, expecting the name to
            // end with it: "C:\Pics\water_%03d" gives "C:\Pics\water". A name shorter than the
            // suffix makes Substring throw ArgumentOutOfRangeException.
            get { return outputFileName.Substring(0, outputFileName.Length - CStyleNumberFormat.Length); }
            set
            {
                // Accepts a full path such as a picked file. The directory is kept, the extension
                // is dropped, and everything from the last underscore onward is removed before the
                // suffix is appended. So "C:\Pics\water_001.bmp" becomes "C:\Pics\water_%03d",
                // "C:\Pics\my_sea.bmp" becomes "C:\Pics\my_%03d", and a name with no underscore,
                // such as "sea.bmp", is kept whole as "sea_%03d".
                String filePath = System.IO.Path.GetDirectoryName(value);
                String fileName = System.IO.Path.GetFileNameWithoutExtension(value);

                if (fileName.LastIndexOf("_") > -1) fileName = fileName.Substring(0, fileName.LastIndexOf("_"));
                fileName += CStyleNumberFormat;

                OutputFileName = System.IO.Path.Combine(filePath, fileName);
                NotifyPropertyChanged("OutputFileNameStripped");
            }
        }

        public int Antialiasing
        {
            get { return antialiasing; }
            set { antialiasing = value; OnParameterChanged(); NotifyPropertyChanged("Antialiasing"); }
        }

        public int MotionBlur
        {
            get { return motionBlur; }
            set { motionBlur = value; OnParameterChanged(); NotifyPropertyChanged("MotionBlur"); }
        }

        public float Depth
        {
            get { return depth; }
            set { depth = value; OnParameterChanged(); NotifyPropertyChanged("Depth"); }
        }

        public float Intensity
        {
            get { return intensity; }
            set { intensity = value; OnParameterChanged(); NotifyPropertyChanged("Intensity"); }
        }

        public float AmplitudeFilter
        {
            get { return amplitudeFilter; }
            set { amplitudeFilter = value; OnParameterChanged(); NotifyPropertyChanged("AmplitudeFilter"); }
        }

        public float FrequencyFilter
        {
            get { return frequencyFilter; }
            set { frequencyFilter = value; OnParameterChanged(); NotifyPropertyChanged("FrequencyFilter"); }
        }

        public float TimeFilter
        {
            get { return timeFilter; }
            set { timeFilter = value; OnParameterChanged(); NotifyPropertyChanged("TimeFilter"); }
        }

        public int SpectralSamples
        {
            get { return spectralSamples; }
            set { spectralSamples = value; OnParameterChanged(); NotifyPropertyChanged("SpectralSamples"); NotifyPropertyChanged("SpectralSamplesIndex"); }
        }

        public bool IsSpectralRenderingEnabled
        {
            // Fixed at false whatever SpectralSamples holds.
            get { return false; }
        }

        public int SpectralSamplesIndex
        {
            get
            {
                // Puts the sample count into one of seven indices: 2 or less (zero and negatives
                // included) gives 0, 3 gives 1, 4–5 give 2, 6–10 give 3, 11–20 give 4, 21–40 give
                // 5, and anything above 40 gives 6.
                if (spectralSamples <= 2)
                    return 0;
                else if (spectralSamples == 3)
                    return 1;
                else if (spectralSamples <= 5)
                    return 2;
                else if (spectralSamples <= 10)
                    return 3;
                else if (spectralSamples <= 20)
                    return 4;
                else if (spectralSamples <= 40)
                    return 5;
                else
                    return 6;
            }
            set 
            {
                // Maps each index to 1, 3, 5, 10, 20, 40 or 80. Each value falls in the range its
                // index came from, so reading the index back gives the same index. Any index
                // outside 0–5, negatives included, selects 80, and a count such as 4 reads as
                // index 2 and becomes 5 if that index is written back.
                if (value == 0)
                {
                    SpectralSamples = 1;
                }
                else if (value == 1)
                {
                    SpectralSamples = 3;
                }
                else if (value == 2)
                {
                    SpectralSamples = 5;
                }
                else if (value == 3)
                {
                    SpectralSamples = 10;
                }
                else if (value == 4)
                {
                    SpectralSamples = 20;
                }
                else if (value == 5)
                {
                    SpectralSamples = 40;
                }
                else
                {
                    SpectralSamples = 80;
                }

                // SpectralSamplesIndex is also notified inside the SpectralSamples setter, so
                // listeners receive it twice.
                NotifyPropertyChanged("SpectralSamplesIndex");
            }
        }

        public float RefractionSpread
        {
            get { return refractionSpread; }
            set { refractionSpread = value; OnParameterChanged(); NotifyPropertyChanged("RefractionSpread"); }
        }

        public int LightAngle
        {
            get { return lightAngle; }
            set { lightAngle = value; OnParameterChanged(); NotifyPropertyChanged("LightAngle"); }
        }

        #endregion


        private class SaveAsBmpOutputValidationRule : ValidationRule
        {
            public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
            {
                bool saveAsBmpOutput = (bool)value;

                return ValidationResult.ValidResult;
            }
        }
    }

}
