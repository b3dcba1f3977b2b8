/*
 * Holds one AnimationFrame per frame number, in order, and relays changes to frames through the
 * FrameChanged event. SetFrameCount builds the list, SetFrame copies results into an existing
 * slot, and Initialize finds the output files already on disk for each frame. RenderCount reports
 * how many frames are currently rendering.
 */
using System.Collections.ObjectModel;
using System.IO;

namespace CausticsGeneratorGUI
{
    public class FrameStorage : ObservableCollection<CausticsGenerator.AnimationFrame>
    {
        public delegate void FrameChangedHandler(CausticsGenerator.AnimationFrame frame);
        public event FrameChangedHandler FrameChanged;

        private void OnFrameChanged(CausticsGenerator.AnimationFrame frame)
        {
            if(FrameChanged != null)
            {
                FrameChanged(frame);
            }
        }

        public void SetFrame(CausticsGenerator.AnimationFrame frame)
        {
            // Frame numbers are 1-based, so FrameNr must lie between 1 and Count. The handler is
            // attached to the passed-in frame rather than the stored item, and each call adds
            // another one.
            this.Items[frame.FrameNr - 1].Copy(frame);
            frame.PropertyChanged +=
                (sender, e) =>
                {
                    OnFrameChanged(frame);
                };
            OnFrameChanged(frame);
        }

        public void SetFrameCount(int count)
        {
            // Frames are rebuilt only when the count differs, so an unchanged count keeps the
            // existing frames and their state. Editing Items directly raises no CollectionChanged,
            // so listeners learn of the new frames through FrameChanged.
            if (this.Items.Count != count)
            {
                this.Items.Clear();
                for (int f = 1; f <= count; f++)
                {
                    CausticsGenerator.AnimationFrame frame = new CausticsGenerator.AnimationFrame();
                    frame.FrameNr = f;
                    this.Items.Add(frame);
                    frame.PropertyChanged +=
                        (sender, e) =>
                        {
                            // The frame variable is declared inside the loop, so each closure
                            // reports its own frame.
                            OnFrameChanged(frame);
                        };
                    OnFrameChanged(frame);
                }
            }
        }

        public int RenderCount
        {
            get
            {
                int count = 0;
                foreach (CausticsGenerator.AnimationFrame frame in this.Items)
                {
                    if (frame.IsRendering)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        internal void Initialize(CausticsGenerator.CausticsParameters parameters)
        {
            foreach(CausticsGenerator.AnimationFrame frame in this.Items)
            {
                frame.FileNames.Clear();
                // The base name is the stripped output name plus the frame number padded with
                // zeros to FrameNumberDigits digits; for example, frame 7 with four digits gives
                // _0007.
                string framename = parameters.OutputFileNameStripped + "_" + frame.FrameNr.ToString("D" + CausticsGenerator.CausticsParameters.FrameNumberDigits);

                // Every enabled output type whose file exists is listed, in the order bmp, tga,
                // exr, height map, normal map, and a single match marks the frame valid.
                if (parameters.SaveAsBmpOutput && File.Exists(framename + ".bmp"))
                {
                    frame.FileNames.Add(framename + ".bmp");
                    frame.IsValid = true;
                }
                if (parameters.SaveAsTgaOutput && File.Exists(framename + ".tga"))
                {
                    frame.FileNames.Add(framename + ".tga");
                    frame.IsValid = true;
                }
                if (parameters.SaveAsHdrOutput && File.Exists(framename + ".exr"))
                {
                    frame.FileNames.Add(framename + ".exr");
                    frame.IsValid = true;
                }
                if (parameters.SaveHeightMapOutput && File.Exists(framename + "_height.bmp"))
                {
                    frame.FileNames.Add(framename + "_height.bmp");
                    frame.IsValid = true;
                }
                if (parameters.SaveNormalMapOutput && File.Exists(framename + "_normals.bmp"))
                {
                    frame.FileNames.Add(framename + "_normals.bmp");
                    frame.IsValid = true;
                }
            }
        }
    }
}
