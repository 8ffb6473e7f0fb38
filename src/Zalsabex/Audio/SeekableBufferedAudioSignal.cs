using System;

namespace Zalsabex.Audio
{
    /// <summary>
    /// A buffered signal over a seekable backing (a file or a track of a service): the buffer holds
    /// bufferms of audio and is refilled once it drops below lowfraction of that. With
    /// startbuffering false the reader starts at the first read, which then does not wait for the
    /// prebuffer. FillPercent reports the prebuffer's progress.
    /// </summary>
    public class SeekableBufferedAudioSignal : BufferedAudioSignal
    {
        public event Action<int> FillPercent;

        public SeekableBufferedAudioSignal(string tag, IAudioSignal backing, int bufferms, double lowfraction, bool startbuffering)
            : base(tag, backing, (int)(bufferms * lowfraction), bufferms, startbuffering)
        {
        }

        public override bool CanSeek => true;

        public override void Seek(long whichframe)
        {
            SeekBuffered(whichframe);
        }

        protected override void OnPrebufferPercent(int percent)
        {
            FillPercent?.Invoke(percent);
        }
    }
}
