/*
 * These tests check PreviewViewModel. Settings should round-trip through XmlSerializer by way of
 * the nested PreviewSerializer, whose GetData copies from a model and whose SetData copies back.
 * Playback events should fire only on real changes, and setting Frame should announce the new
 * frame to the view and to bindings.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CausticsGeneratorGUI.CausticsGenerator;
using CausticsGeneratorGUI.ViewModel;
using Xunit;

namespace CausticsGeneratorGUI.Tests
{
    public class PreviewViewModelTests
    {
        [Fact]
        public void PreviewSettingsSaveAndLoad()
        {
            // ShowAsTiled is set here but expected to come back false, so the tiled setting is not
            // carried through the serialized data.
            PreviewViewModel saved = new PreviewViewModel { AutoRender = true, FramesPerSecond = 12, ShowAsTiled = true };
            PreviewViewModel.PreviewSerializer serializer = new PreviewViewModel.PreviewSerializer();
            serializer.GetData(saved);
            XmlSerializer xml = new XmlSerializer(typeof(PreviewViewModel.PreviewSerializer));
            StringWriter text = new StringWriter();
            xml.Serialize(text, serializer);

            // The loaded model starts tiled, so the ShowAsImage assertion shows that SetData
            // switches it back.
            PreviewViewModel loaded = new PreviewViewModel { ShowAsTiled = true };
            List<bool> autoRenderChanges = new List<bool>();
            // SetData turning AutoRender on is expected to raise AutoRenderChanged exactly once,
            // with true.
            loaded.AutoRenderChanged += isAutoRender => autoRenderChanges.Add(isAutoRender);
            ((PreviewViewModel.PreviewSerializer)xml.Deserialize(new StringReader(text.ToString()))).SetData(loaded);

            Assert.True(loaded.AutoRender);
            Assert.Equal(12, loaded.FramesPerSecond);
            Assert.False(loaded.ShowAsTiled);
            Assert.True(loaded.ShowAsImage);
            Assert.Equal(new[] { true }, autoRenderChanges);
        }

        [Fact]
        public void StoppingPlaybackRaisesOnlyOnAChange()
        {
            PreviewViewModel preview = new PreviewViewModel();
            List<bool> changes = new List<bool>();
            preview.IsPlayingChanged += isPlaying => changes.Add(isPlaying);

            // A fresh model is not playing, so setting false is no change and raises nothing.
            preview.IsPlaying = false;
            Assert.Empty(changes);

            preview.IsPlaying = true;
            preview.IsPlaying = false;
            // A repeated false is no change, so only two events are expected: true, then false.
            preview.IsPlaying = false;
            Assert.Equal(new[] { true, false }, changes);
        }

        [Fact]
        public void NewFrameIsAnnouncedForThePreview()
        {
            PreviewViewModel preview = new PreviewViewModel();
            List<AnimationFrame> shown = new List<AnimationFrame>();
            List<string> announced = new List<string>();
            preview.FrameChanged += frame => shown.Add(frame);
            preview.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);

            AnimationFrame frame = new AnimationFrame { FrameNr = 5 };
            preview.Frame = frame;

            Assert.Equal(new[] { frame }, shown);
            // FrameNr is taken from the assigned frame and announced for bindings.
            Assert.Equal(5, preview.FrameNr);
            Assert.Contains("FrameNr", announced);
        }
    }
}
