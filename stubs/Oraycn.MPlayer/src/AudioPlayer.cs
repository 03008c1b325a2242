// Stands for Oraycn.MPlayer (the outside PCM player that plays the PW Doppler sound), which no
// registry serves. Only what TorriLin calls: PlayerFactory.CreateAudioPlayer and IAudioPlayer.
// The playing is handed on to NAudio: a BufferedWaveProvider fed by Play and drained by a
// WaveOutEvent (winmm, so it plays on Windows only).
using System;
using NAudio.Wave;

namespace Oraycn.MPlayer
{
    public interface IAudioPlayer : IDisposable
    {
        /// <summary>Queues one frame of interleaved PCM bytes.</summary>
        void Play(byte[] frame);

        /// <summary>Drops every frame not yet played.</summary>
        void Clear();

        /// <summary>Frames queued and not yet played.</summary>
        int FrameCountInQueue { get; }
    }

    public static class PlayerFactory
    {
        public static IAudioPlayer CreateAudioPlayer(int outputDeviceIndex, int sampleRate, int channelCount, int bitsPerSample, int bufferSeconds)
        {
            return new NAudioPlayer(outputDeviceIndex, sampleRate, channelCount, bitsPerSample, bufferSeconds);
        }
    }

    internal class NAudioPlayer : IAudioPlayer
    {
        private readonly BufferedWaveProvider buffer;
        private readonly WaveOutEvent output;
        private int frameLength = 1;

        public NAudioPlayer(int outputDeviceIndex, int sampleRate, int channelCount, int bitsPerSample, int bufferSeconds)
        {
            WaveFormat format = new WaveFormat(sampleRate, bitsPerSample, channelCount);
            buffer = new BufferedWaveProvider(format, TimeSpan.FromSeconds(Math.Max(1, bufferSeconds)))
            {
                DiscardOnBufferOverflow = true
            };
            output = new WaveOutEvent { DeviceNumber = outputDeviceIndex };
            output.Init(buffer);
            output.Play();
        }

        public void Play(byte[] frame)
        {
            if (frame == null || frame.Length == 0)
                return;
            frameLength = frame.Length;
            buffer.AddSamples(frame, 0, frame.Length);
        }

        public void Clear()
        {
            buffer.ClearBuffer();
        }

        public int FrameCountInQueue
        {
            get { return (buffer.BufferedBytes + frameLength - 1) / frameLength; }
        }

        public void Dispose()
        {
            output.Stop();
            output.Dispose();
        }
    }
}
