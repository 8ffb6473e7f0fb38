/*
 * Each test builds its audio files in a private temporary folder that the constructor creates and
 * Dispose deletes. xUnit makes a new instance for each test, so files never carry over between
 * tests. WAV files are written byte by byte and FLAC files through the encoder service. The tag,
 * decoder, analysis and storage services then read them back, and every Status is asserted before
 * the outputs are used.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Audio;
using Zalsabex.Broker.Music;
using Zalsabex.Media;
using Xunit;

namespace Zalsabex.Tests.Media
{
    /// <summary>
    /// The media library's jobs through Zalsabex.Media's services and the scanner's reader, on
    /// files made here: a WAV tone written byte by byte, a FLAC made by the FLAC encoder and
    /// tagged by UpdateTags.
    /// </summary>
    public class MediaNativeTests : IDisposable
    {
        /// <summary>
        /// All files here use this rate, so dividing a frame count by it gives seconds: 66150
        /// frames is 1.5 s.
        /// </summary>
        const int Rate = 44100;
        /// <summary>
        /// A new GUID per instance keeps tests running in parallel from sharing a folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "medianative-" + Guid.NewGuid().ToString("N"));

        public MediaNativeTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        // 16-bit stereo: a sine of the given amplitude on the left, silence on the right.
        static short Sample(int i, double amplitude)
        {
            // A 440 Hz sine scaled to 16-bit full scale. Amplitude 0.5 peaks near 16384, about
            // 6.02 dB below full scale, which the analysis test expects.
            return (short)Math.Round(amplitude * 32767 * Math.Sin(2 * Math.PI * 440 * i / Rate));
        }

        /// <summary>
        /// Writes a 44-byte PCM header followed by interleaved stereo frames; BinaryWriter writes
        /// the integers little-endian, as WAV needs.
        /// </summary>
        string MakeWav(string name, int frames, double amplitude)
        {
            var path = Path.Combine(_dir, name);
            using var w = new BinaryWriter(File.Create(path));
            // The RIFF size counts everything after this field: 36 header bytes plus 4 bytes a
            // frame, so 44100 frames give 176436.
            w.Write("RIFF"u8.ToArray()); w.Write(36 + frames * 4); w.Write("WAVE"u8.ToArray());
            w.Write("fmt "u8.ToArray()); w.Write(16); w.Write((short)1); w.Write((short)2);
            // The byte rate is the sample rate times 4 bytes a frame, and the block align is 4:
            // two channels of 2 bytes each.
            w.Write(Rate); w.Write(Rate * 4); w.Write((short)4); w.Write((short)16);
            w.Write("data"u8.ToArray()); w.Write(frames * 4);
            // A left sample, then a zero right sample, giving the silence the tests expect on
            // channel 1.
            for (int i = 0; i < frames; i++) { w.Write(Sample(i, amplitude)); w.Write((short)0); }
            return path;
        }

        /// <summary>
        /// Encodes a FLAC of the given length, with the 0.5 tone on the left channel.
        /// </summary>
        string MakeFlac(string name, int frames)
        {
            var path = Path.Combine(_dir, name);
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.AudioCompressionService.CreateFileEncoder(path, EncodeFormat.Flac, new StreamFormat(2, 16, Rate), frames, out var encoder));
            using (encoder)
            {
                var buf = new int[frames * 2];
                for (int i = 0; i < frames; i++)
                    buf[i * 2] = Sample(i, 0.5) << 16;
                Assert.Equal(Status.Success, encoder.Write(buf, frames));
                // Finish follows the single Write of all frames and comes before using disposes
                // the encoder.
                Assert.Equal(Status.Success, encoder.Finish());
            }
            return path;
        }

        /// <summary>
        /// The "3/12" track number is read back as TrackNumber 3 and TrackCount 12.
        /// </summary>
        static Tags AlbumTags(string title)
        {
            var tags = new Tags();
            tags.Add("title", title);
            tags.Add("artist", "Ada Example");
            tags.Add("album", "Small Tones");
            tags.Add("tracknumber", "3/12");
            return tags;
        }

        [Fact]
        public void ScannerReadsATaggedFlacsFormatDurationAndTags()
        {
            var path = MakeFlac("tone.flac", Rate * 3 / 2);
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(path, AlbumTags("First Tone"), null, false, null));

            var result = new LibraryPhase2FileReader().Read(path, new FileInfo(path).Length, "flac", "tone.flac");

            // A null Skipped means the reader accepted the file; 66150 frames at 44100 Hz give
            // 1500 ms.
            Assert.Null(result.Skipped);
            Assert.Equal(1500, result.Record.DurationMs);
            Assert.Equal(Rate, result.Record.SampleRate);
            Assert.Equal(16, result.Record.BitsPerSample);
            Assert.Equal(2, result.Record.Channels);
            // A 16-byte MD5 of the PCM and a 20-byte audio signature.
            Assert.Equal(16, result.Record.PcmMd5.Length);
            Assert.Equal(20, result.Record.AudioSignature.Length);

            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out var tags));
            Assert.Equal("First Tone", tags.Title);
            Assert.Equal("Ada Example", tags.Artist);
            Assert.Equal("Small Tones", tags.Album);
            Assert.Equal(3, tags.TrackNumber);
            Assert.Equal(12, tags.TrackCount);
        }

        [Fact]
        public void RetaggingKeepsTheAudioSignatureAndChangesTheFileSignature()
        {
            var path = MakeFlac("retag.flac", Rate / 2);
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(path, AlbumTags("Before"), null, false, null));
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out var before));
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(path, AlbumTags("After, with a longer title"), null, false, null));
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out var after));

            // The samples are untouched, so the audio signature stays the same, while the changed
            // tag bytes change the file signature.
            Assert.Equal(before.AudioSignature, after.AudioSignature);
            Assert.NotEqual(before.FileSignature, after.FileSignature);
        }

        [Fact]
        public void EmbeddedCoverIsListedInTheTagsAndComesBackWhole()
        {
            var path = MakeFlac("cover.flac", Rate / 4);
            // A small PNG to embed as the cover; only its bytes matter, and they must come back
            // unchanged.
            var image = new Meltelio.Bitmap(2, 2, 3);
            image.FillRGB(10, 20, 30);
            var png = new MemoryStream();
            image.Save(png, Meltelio.ImageFormat.Png);
            var bytes = png.ToArray();
            // The PNG bytes are copied into a ByteBuffer, the form in which UpdateTags takes a
            // cover.
            var cover = Base.ByteBuffer.Get(bytes.Length);
            Array.Copy(bytes, cover.Data, bytes.Length);
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(path, AlbumTags("Covered"), cover, false, null));

            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out var tags));
            Assert.Equal(Zalsabex.Media.ImageFormat.Png, tags.CoverFormat);
            // The tags give the cover's format and byte size without returning the image itself.
            Assert.Equal(bytes.Length, tags.CoverSize);
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.GetCover(path, out var back));
            // Only the first back.Length bytes are compared, which leaves any extra room in Data
            // out of the check.
            Assert.Equal(bytes, back.Data.Take(back.Length).ToArray());
        }

        [Fact]
        public void DecoderReadsAWavToneAsTheFileHoldsIt()
        {
            // One second of tone at half amplitude.
            var path = MakeWav("tone.wav", Rate, 0.5);

            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(path, out var info));
            Assert.Equal(FileFormat.Wav, info.Format);
            // FrameCount is nullable; for this WAV it is known and equals one second, 44100
            // frames.
            Assert.Equal((Rate, 16, 2, (long?)Rate), (info.SampleRate, info.BitsPerSample, info.Channels, info.FrameCount));

            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder(path, 0, out var decoder));
            using (decoder)
            {
                var buf = new int[2 * 100];
                // 100 frames fill the 200 ints, left and right interleaved.
                Assert.Equal(Status.Success, decoder.Read(buf, 100, out var n));
                Assert.Equal(100, n);
                // top-justified 32-bit samples, as DspHelper.RepackFrom32 takes them
                Assert.Equal(Enumerable.Range(0, 100).Select(i => Sample(i, 0.5) << 16), Enumerable.Range(0, 100).Select(i => buf[i * 2]));
                Assert.All(Enumerable.Range(0, 100), i => Assert.Equal(0, buf[i * 2 + 1]));
            }
        }

        [Fact]
        public void AnalysisMeasuresAWavTone()
        {
            // Two seconds of tone, 88200 frames.
            var path = MakeWav("analyze.wav", Rate * 2, 0.5);

            // The cancel callback answers false, so the analysis runs to the end.
            var status = Zalsabex.Media.ServiceManager.AudioExtractionService.Analyze(path, false, () => false, out var lengthms, out var noisestartms, out var noiseendms,
                out _, out var loudness, out _, out var truepeak, out var samplepeak, out var waveform, out _, out var frames,
                out var slices, out var mels, out var spectrogram, true, 100);

            Assert.Equal(Status.Success, status);
            Assert.Equal(2000, lengthms);
            Assert.Equal(Rate * 2L, frames);
            // The tone fills the file from the first sample to the last, so the non-silent span
            // runs from about 0 to 2000 ms.
            Assert.InRange(noisestartms, 0, 1);
            Assert.InRange(noiseendms, 1999, 2000);
            // Channel 0 peaks near 20·log10(0.5) ≈ -6.02 dB, and the silent right channel reads
            // below -100.
            Assert.InRange(samplepeak[0], -6.1, -6.0);
            Assert.True(samplepeak[1] < -100);
            // The true peak also counts peaks between samples, so it may sit slightly above the
            // sample peak; hence the wider range.
            Assert.InRange(truepeak[0], -6.1, -5.9);
            Assert.InRange(loudness, -10, -8);
            Assert.Equal(100, waveform.Length);
            // The tone's level never changes, so every waveform point lies in one narrow band.
            Assert.All(waveform, b => Assert.InRange(b, 125, 129));
            // The spectrogram holds slices × mels values, so its length follows from the two
            // counts.
            Assert.Equal(slices * mels, spectrogram.Length);
            Assert.True(slices > 0);
        }

        [Fact]
        public void AnalysisStopsWhenCanceled()
        {
            var path = MakeWav("cancel.wav", Rate, 0.5);

            // A cancel callback that answers true stops the analysis, which then reports Canceled;
            // its outputs are discarded.
            var status = Zalsabex.Media.ServiceManager.AudioExtractionService.Analyze(path, false, () => true, out _, out _, out _,
                out _, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);

            Assert.Equal(Status.Canceled, status);
        }

        [Fact]
        public void FolderScanListsTaggedAudioAndSkipsWhatIsNoAudio()
        {
            var flac = MakeFlac("tone.flac", Rate / 2);
            Assert.Equal(Status.Success, Zalsabex.Media.ServiceManager.TagExtractionService.UpdateTags(flac, AlbumTags("Scanned Tone"), null, false, null));
            MakeWav("tone.wav", Rate / 2, 0.25);
            // One text file with an audio extension and one with another extension.
            File.WriteAllText(Path.Combine(_dir, "notes.mp3"), "these are notes, not music\n");
            File.WriteAllText(Path.Combine(_dir, "readme.txt"), "not a media file\n");

            // the scan keeps its file cache under the application's data folder, as the server's does
            if (AppEnvironment.AppName == null)
                AppEnvironment.SetApplicationName("ZalsabexTests", "Zalsabex Tests");
            // Scan callbacks may run on other threads, so found is a concurrent map keyed by file
            // name.
            var found = new System.Collections.Concurrent.ConcurrentDictionary<string, Zalsabex.Storage.MediaFile>();
            var storage = new Zalsabex.Storage.DirectoryStorage(new Zalsabex.Storage.DirectoryStorageConfig { UniqueId = Guid.NewGuid(), DisplayName = "music", LocationOnDisk = _dir },
                null, _ => { }, new Zalsabex.Storage.DirectoryWatcher(_dir, true), () => { });
            // group.Get delivers the files of each reported group; the other callbacks are ignored
            // here.
            var client = storage.BeginChangeDetection(new Zalsabex.Storage.ExistingMediaFile[0],
                (sender, group) => group.Get(files => { foreach (var f in files) found[Path.GetFileName(f.UserVisiblePath)] = f; }),
                (sender, keys) => { }, (sender, changes) => { });
            try
            {
                // Polls every 50 ms until three files are reported or 30 seconds pass.
                var until = DateTime.UtcNow.AddSeconds(30);
                while (found.Count < 3 && DateTime.UtcNow < until)
                    System.Threading.Thread.Sleep(50);
            }
            finally
            {
                // Detection ends even if the wait throws, so the scan stops before Dispose deletes
                // the folder.
                client.EndChangeDetection();
            }

            // readme.txt is not reported, while notes.mp3 is listed as a skipped file.
            Assert.Equal(new[] { "notes.mp3", "tone.flac", "tone.wav" }, found.Keys.OrderBy(k => k));
            Assert.Equal(Zalsabex.Storage.MediaFileType.Audio_Flac, found["tone.flac"].Type);
            Assert.Equal("Scanned Tone", found["tone.flac"].Tags.First("title"));
            Assert.Equal("Ada Example", found["tone.flac"].Tags.First("artist"));
            Assert.Equal("flac", found["tone.flac"].Tags.First("format"));
            // 22050 is Rate / 2 frames, half a second.
            Assert.Equal("22050", found["tone.flac"].Tags.First("framecount"));
            Assert.Equal(Zalsabex.Storage.MediaFileType.Audio_Wav, found["tone.wav"].Type);
            Assert.Equal(Zalsabex.Storage.MediaFileType.Skipped_File, found["notes.mp3"].Type);
            // The fake mp3 stays in the results with the reason it was skipped.
            Assert.Equal("audio_stream_format_not_supported", found["notes.mp3"].Tags.First("skipped_reason"));
        }

        [Fact]
        public void DeletingTheLastFileOfTheFolderKeepsTheFolder()
        {
            // The content is no audio; only the name is used, to build the key.
            File.WriteAllText(Path.Combine(_dir, "only.flac"), "x");
            if (AppEnvironment.AppName == null)
                AppEnvironment.SetApplicationName("ZalsabexTests", "Zalsabex Tests");
            using var storage = new Zalsabex.Storage.DirectoryStorage(new Zalsabex.Storage.DirectoryStorageConfig { UniqueId = Guid.NewGuid(), DisplayName = "music", LocationOnDisk = _dir },
                null, _ => { }, new Zalsabex.Storage.DirectoryWatcher(_dir, true), () => { });

            Assert.Equal(new[] { Zalsabex.Storage.DeleteStatus.Deleted }, storage.Delete(new[] { Zalsabex.Storage.StorageUtils.MakeNormalFileKey("only.flac") }));
            // The storage root survives the loss of its last file, and Dispose needs it there to
            // delete it.
            Assert.True(Directory.Exists(_dir));
        }

        [Fact]
        public void FileThatIsNoAudioIsUnsupported()
        {
            var path = Path.Combine(_dir, "notes.mp3");
            File.WriteAllText(path, "these are notes, not music\n");

            // A text file named .mp3 is refused by both services, and each out value is left null.
            Assert.Equal(Status.UnsupportedFormat, Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(path, out var info));
            Assert.Null(info);
            Assert.Equal(Status.UnsupportedFormat, Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out var tags));
            Assert.Null(tags);
        }
    }
}
