/*
 * Gives one shared access point to the audio player for pulsed-wave images. Every call is
 * forwarded to the player returned by OraycnAudioPlayer.GetInstance. Each forward uses ?., so a
 * null player turns every call into a no-op rather than an error.
 */
using TorriLin.EVRELIOAudioPlayer;

namespace TorriLin.OldUSKit
{
    public class PWAudioPlayer
    {
        protected static PWAudioPlayer instance;
        private ISUSAudioPlayer AudioPlayer;

        /// <summary>
        /// The first call creates the instance, and that constructor fetches the audio player.
        /// Every later call returns the same object.
        /// </summary>
        public static PWAudioPlayer GetInstance()
        {
            if (instance == null)
            {
                instance = new PWAudioPlayer();
            }
            return instance;
        }

        private readonly object mylock = new object();
        protected PWAudioPlayer() {
            AudioPlayer =  OraycnAudioPlayer.GetInstance();
        }


        public void Release()
        {
            AudioPlayer?.Release();
        }

        public  void PutPWImage(SUSPWImage pwImage) {
            AudioPlayer?.PutPWImage(pwImage);
        }

        public void PutPWImage(SUSPWExImage pwImage)
        {
            AudioPlayer?.PutPWImage(pwImage);
        }



        public void EnablePlayer(bool enable)
        {
            AudioPlayer?.EnablePlayer(enable);
        }



        public void Dispose()
        {
            AudioPlayer?.Dispose();
        }
    }
}
