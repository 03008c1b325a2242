using TorriLin.OldUSKit;

namespace FenvoDex.Utils
{
    public static class PWThreadHelper
    {
        /// <summary>
        /// A PW frame with spectrum data is on screen and its sound wanted: the kit's PW player,
        /// which EVRELIOManager feeds with each PW frame's audio, is switched on.
        /// </summary>
        public static void OnPWUpdate(byte[] waveData)
        {
            if (waveData == null || waveData.Length == 0)
            {
                return;
            }
            PWAudioPlayer.GetInstance().EnablePlayer(true);
        }
    }
}
