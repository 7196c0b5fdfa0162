/*
 * Drives FFDShowAPI and MediaAPI against FFDShowDecoder objects addressed through their window
 * handle, then checks the decoder's own state or a second API object to see what was really
 * written. Each test gets a new class instance, so the constructor gives it its own decoder, a
 * unique temporary folder for the decoder's source file, and an FFDShowAPI bound to that decoder.
 * Dispose tears all three down. Settings kept outside a decoder, such as audio presets, bookmarks
 * and the default audio device, are checked by reading them back through a fresh API object.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using FFDShowStandIn;
using MediaAPI;
using MediaAPI.FFDShowAPI;
using Microsoft.Win32;
using Xunit;
using DataId = MediaAPI.FFDShowAPI.FFDShowConstants.FFDShowDataId;

namespace MediaControl.Tests
{
    /// <summary>
    /// MediaAPI and FFDShowAPI against in-process ffdshow stand-in decoders.
    /// </summary>
    public class MediaAPITests : IDisposable
    {
        private readonly FFDShowDecoder decoder = new FFDShowDecoder();
        /// <summary>
        /// A GUID in the folder name keeps runs apart, and Dispose deletes the folder recursively
        /// along with every file a test wrote into it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "MediaAPITests" + Guid.NewGuid().ToString("N"));
        private readonly FFDShowAPI ffdshow;

        public MediaAPITests()
        {
            Directory.CreateDirectory(folder);
            // The source file name sets the base name that subtitle files are matched against and
            // the title that partial lookups find; the file itself is never created.
            decoder.SourceFile = Path.Combine(folder, "Some Movie.avi");
            // The API reaches this decoder only through its window handle narrowed to int.
            ffdshow = new FFDShowAPI(decoder.Handle.ToInt32());
        }

        public void Dispose()
        {
            decoder.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StreamsAreListedAndSwitched()
        {
            decoder.AudioStreams.Add(new FFDShowStream { Id = 5, Name = "Director & crew", Language = "English", Enabled = true });
            decoder.AudioStreams.Add(new FFDShowStream { Id = 2, Name = "Main", Language = "French" });
            decoder.SubtitleStreams.Add(new FFDShowStream { Id = 7, Name = "Forced", Language = "German" });

            var audio = ffdshow.AudioStreams;
            // Keys come back ordered by stream id, 2 then 5, although the decoder lists 5 first.
            Assert.Equal(new[] { 2, 5 }, audio.Keys.ToArray());
            Assert.Equal("Director & crew", audio[5].name);
            Assert.Equal("French", audio[2].languageName);
            Assert.True(audio[5].enabled);
            Assert.False(audio[2].enabled);
            Assert.Equal("Forced", ffdshow.SubtitleStreams[7].name);

            // Selecting stream 2 is expected to enable it and disable 5, leaving one enabled audio
            // stream.
            ffdshow.AudioStream = 2;
            Assert.True(ffdshow.AudioStreams[2].enabled);
            Assert.False(ffdshow.AudioStreams[5].enabled);
        }

        [Fact]
        public void ParametersAreWrittenAndRead()
        {
            ffdshow.setIntParam(DataId.IDFF_autoCropMethod, 3);
            ffdshow.AudioDelay = 120;
            ffdshow.CropHorizontal = 8;
            ffdshow.DoSharpen = true;
            // This slot is set on the decoder directly, so the DoPictureProperties read below
            // shows that the getter reads the decoder's slot.
            decoder.IntParams[205] = 1;

            Assert.Equal(3, ffdshow.getIntParam(DataId.IDFF_autoCropMethod));
            Assert.Equal(120, decoder.IntParams[1801]);
            // One CropHorizontal assignment is expected to write the same value into two slots.
            Assert.Equal(new[] { 8, 8 }, new[] { decoder.IntParams[715], decoder.IntParams[716] });
            Assert.Equal(1, decoder.IntParams[401]);
            Assert.True(ffdshow.DoPictureProperties);
            Assert.False(ffdshow.DoNoiseReduction);
        }

        [Fact]
        public void PlaybackIsControlled()
        {
            // Raw decoder state 2 is expected to read as PlayState.Run.
            decoder.State = 2;
            decoder.Position = 40;
            Assert.Equal(PlayState.Run, ffdshow.getState());
            ffdshow.pauseVideo();
            Assert.Equal(PlayState.Pause, ffdshow.getState());

            // A MediaAPI built on the same handle sees the same decoder, so its time reads and
            // writes go to decoder.Position.
            var media = new MediaAPI.MediaAPI(decoder.Handle.ToInt32());
            Assert.True(media.load());
            Assert.Equal(40, media.getCurrentTime());
            media.setCurrentTime(95);
            Assert.Equal(95, decoder.Position);
            media.enableROTRegistration();
            Assert.True(decoder.InRunningObjectTable);
            media.releaseROTRegistration();
            Assert.False(decoder.InRunningObjectTable);
        }

        [Fact]
        public void PresetsAreListedAndChanged()
        {
            decoder.Presets.AddRange(new[] { "default", "movie" });
            Assert.Equal(new[] { "default", "movie" }, ffdshow.getPresetList());
            ffdshow.ActivePreset = "movie";
            Assert.Equal("movie", decoder.ActivePreset);
            Assert.Equal("movie", ffdshow.ActivePreset);

            string preset = "test" + Guid.NewGuid().ToString("N");
            // Audio presets are listed from registry subkeys under the current user, so creating
            // one makes the static list include it; the finally block removes it even when an
            // assertion fails.
            Registry.CurrentUser.CreateSubKey(@"Software\GNU\ffdshow_audio\" + preset).Close();
            try
            {
                Assert.Contains(preset, FFDShowAPI.AudioPresets);
                ffdshow.ActiveAudioPreset = preset;
                // An FFDShowAPI with handle 0 reads the same active audio preset, so the choice is
                // persisted rather than held by the decoder.
                Assert.Equal(preset, new FFDShowAPI(0).ActiveAudioPreset);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKey(@"Software\GNU\ffdshow_audio\" + preset);
            }
        }

        [Fact]
        public void SubtitleFilesAreListedAndChosenByName()
        {
            foreach (string name in new[] { "Some Movie.srt", "Some Movie.en.ass", "Other.srt" })
                File.WriteAllText(Path.Combine(folder, name), "");

            // Only names starting with the movie's base name are listed, so Other.srt is left out,
            // and .en.ass sorts before .srt.
            Assert.Equal(new[] { "Some Movie.en.ass", "Some Movie.srt" }, ffdshow.SubtitleFiles.Select(Path.GetFileName));
            // A bare file name is accepted and resolved to the full path in the movie's folder.
            ffdshow.CurrentSubtitles = "Some Movie.srt";
            Assert.Equal(Path.Combine(folder, "Some Movie.srt"), ffdshow.CurrentSubtitles);
        }

        [Fact]
        public void BookmarksAreSetListedPersistedAndDeleted()
        {
            // A lower-case partial title still finds the decoder whose source is Some Movie.avi,
            // so the match ignores case.
            var media = new MediaAPI.MediaAPI("some movie", FileNameMode.Partial);
            Assert.True(media.load());
            string file = media.getFileName();
            Assert.Equal(decoder.SourceFile, file);

            string image = media.setBookmark(90);
            media.setBookmark(600);
            Assert.True(File.Exists(image));
            // A fresh MediaAPI reads bookmarks from storage: each file maps to a list of
            // "seconds;image path" entries in the order they were set.
            var stored = new MediaAPI.MediaAPI(false, false).Bookmarks;
            Assert.Equal("90;" + image, ((ArrayList)stored[file])[0]);
            Assert.Equal(2, ((ArrayList)stored[file]).Count);

            media.deleteBookmarks(file);
            // Deleting removes both the stored entry and the image file that setBookmark wrote.
            Assert.False(File.Exists(image));
            Assert.False(new MediaAPI.MediaAPI(false, false).Bookmarks.ContainsKey(file));
        }

        [Fact]
        public void NoMatchingInstanceLeavesFFDShowInactive()
        {
            // This decoder has its own source file, and the class's own decoder is still running,
            // so both instances are listed.
            var other = new FFDShowDecoder { SourceFile = "/videos/Beta.mkv" };
            var closed = new FFDShowAPI(other.Handle.ToInt32());
            Assert.Contains(FFDShowAPI.getFFDShowInstances(), i => i.handle == closed.FFDShowInstanceHandle && i.fileName == "/videos/Beta.mkv");
            Assert.True(closed.checkFFDShowStillActive());
            other.Dispose();
            // Once the decoder is disposed its handle no longer answers, so the instance reads as
            // gone.
            Assert.False(closed.checkFFDShowStillActive());

            // No running decoder's file contains this title, so load fails and the API keeps an
            // FFDShowAPI with handle 0.
            var media = new MediaAPI.MediaAPI("no such title", FileNameMode.Partial);
            Assert.False(media.load());
            Assert.False(media.isFFDShowActive);
            Assert.Equal(0, media.FFDShow.FFDShowInstanceHandle);
            Assert.Null(media.getFileName());
        }

        [Fact]
        public void GraphsWithoutRunningObjectTableGetNoFFDShow()
        {
            // With no graph in the running object table, nothing is added and the count is 0.
            Assert.Equal(0, MediaAPI.MediaAPI.addFFDShowToGraphs());
        }

        [Fact]
        public void DefaultAudioDeviceIsKept()
        {
            var media = new MediaAPI.MediaAPI(false, false);
            Assert.Equal(media.AudioDevices.Count, media.AudioDevicesDescription.Count);
            int previous = media.DefaultAudioDevice;
            // The setting is persisted, because a fresh instance reads 2; the previous value is
            // written back afterwards so the machine's setting ends as it began.
            media.DefaultAudioDevice = 2;
            Assert.Equal(2, new MediaAPI.MediaAPI(false, false).DefaultAudioDevice);
            media.DefaultAudioDevice = previous;
        }
    }
}
