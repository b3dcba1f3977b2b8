/*
 * These xUnit tests pin the contract between FrameStorage and AnimationFrame. SetFrameCount should
 * build frames numbered from 1 at index FrameNr - 1. SetFrame should copy renderer state onto the
 * stored frame, keep listening to the object it was given and count frames that are rendering.
 * AnimationFrame should derive FileNamesText and IsUnavailable from its other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CausticsGeneratorGUI.CausticsGenerator;
using Xunit;

namespace CausticsGeneratorGUI.Tests
{
    public class FrameStorageTests
    {
        [Fact]
        public void FrameListFollowsTheFrameCount()
        {
            FrameStorage storage = new FrameStorage();
            List<int> changed = new List<int>();
            // Records every FrameChanged, so the test can check that building three frames
            // announces frames 1, 2 and 3 in order.
            storage.FrameChanged += frame => changed.Add(frame.FrameNr);

            storage.SetFrameCount(3);

            Assert.Equal(new[] { 1, 2, 3 }, storage.Select(frame => frame.FrameNr));
            Assert.Equal(new[] { 1, 2, 3 }, changed);

            // Index 1 holds frame number 2. Setting the same count again is expected to keep
            // existing frames, not rebuild them.
            storage[1].IsValid = true;
            storage.SetFrameCount(3);
            Assert.True(storage[1].IsValid);

            storage.SetFrameCount(0);
            Assert.Empty(storage);
        }

        [Fact]
        public void RendererFrameStateReachesTheStoredFrame()
        {
            FrameStorage storage = new FrameStorage();
            storage.SetFrameCount(3);
            storage[1].IsQueued = true;
            List<AnimationFrame> changed = new List<AnimationFrame>();
            storage.FrameChanged += frame => changed.Add(frame);

            // This is a separate object from the stored frame. Its state is expected to be copied
            // onto storage[1], with IsQueued cleared because it is rendering, the folder dropped
            // from the file name, RenderCount raised to 1, and the given object announced.
            AnimationFrame rendered = new AnimationFrame { FrameNr = 2, IsQueued = true, IsRendering = true, PercentComplete = 40 };
            rendered.FileNames.Add("out/CausticsRender_002.bmp");
            storage.SetFrame(rendered);

            Assert.True(storage[1].IsRendering);
            Assert.False(storage[1].IsQueued);
            Assert.Equal(40, storage[1].PercentComplete);
            Assert.Equal("CausticsRender_002.bmp", storage[1].FileNamesText);
            Assert.Equal(1, storage.RenderCount);
            Assert.Same(rendered, changed[changed.Count - 1]);

            changed.Clear();
            // After SetFrame, a change on the passed-in object is still expected to raise exactly
            // one FrameChanged with that object.
            rendered.PercentComplete = 80;
            Assert.Equal(new[] { rendered }, changed);
        }

        [Fact]
        public void QueuedStateSurvivesTheCopy()
        {
            FrameStorage storage = new FrameStorage();
            storage.SetFrameCount(1);

            // A frame that is only queued, not rendering, is expected to leave RenderCount at 0.
            storage.SetFrame(new AnimationFrame { FrameNr = 1, IsQueued = true });

            Assert.True(storage[0].IsQueued);
            Assert.Equal(0, storage.RenderCount);
        }

        [Fact]
        public void FrameOutsideTheStorageThrows()
        {
            FrameStorage storage = new FrameStorage();
            storage.SetFrameCount(2);

            // FrameNr 3 maps to index 2, one past the two stored frames.
            Assert.ThrowsAny<ArgumentOutOfRangeException>(() => storage.SetFrame(new AnimationFrame { FrameNr = 3 }));
        }

        [Fact]
        public void FileNamesTextListsNamesWithoutFolders()
        {
            AnimationFrame frame = new AnimationFrame();
            // With no file names the text is empty, not null.
            Assert.Equal("", frame.FileNamesText);

            List<string> announced = new List<string>();
            frame.PropertyChanged += (sender, e) => announced.Add(e.PropertyName);
            frame.FileNames = new List<string> { "renders/water_001.bmp", "renders/water_001.tga" };

            // Names are joined with a newline and stripped of their folders.
            Assert.Equal("water_001.bmp\nwater_001.tga", frame.FileNamesText);
            Assert.Contains("FileNamesText", announced);
        }

        [Fact]
        public void UnavailableOnlyWhenNeitherValidNorRendering()
        {
            AnimationFrame frame = new AnimationFrame();
            // A new frame is neither valid nor rendering, so it counts as unavailable.
            Assert.True(frame.IsUnavailable);
            frame.IsRendering = true;
            Assert.False(frame.IsUnavailable);
            frame.IsRendering = false;
            frame.IsValid = true;
            Assert.False(frame.IsUnavailable);
        }
    }
}
