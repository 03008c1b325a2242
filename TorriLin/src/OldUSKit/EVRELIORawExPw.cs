namespace TorriLin.OldUSKit
{
    /// <summary>
    /// PW data of the newer probes. The spectrum lines of each frame are added to the running
    /// PW history (PWGenerator), which becomes pwWaveData.
    /// </summary>
    public class EVRELIORawExPw : EVRELIORawPw
    {
        public int VolumeInMM;
        public int wavePRF;

        public static EVRELIORawExPw GenerateBy(global::OldUSKit.OldUSKit.USPWExImage pwExImage)
        {
            var rawPW = pwExImage.rawPW;
            EVRELIORawExPw ret = new EVRELIORawExPw();
            ret.pwData = rawPW.pwData;
            ret.steerDegree = rawPW.steerDegree;
            ret.linePos = rawPW.linePos;
            ret.sampleStart = rawPW.sampleStart;
            ret.sampleEnd = rawPW.sampleEnd;
            ret.sampleVolume = rawPW.sampleVolume;
            ret.angle = rawPW.angle;
            ret.gain = rawPW.gain;
            ret.focusPos = rawPW.focusPos;
            ret.audioSampleRate = rawPW.audioSampleRate;
            ret.pwAudioData = rawPW.pwAudioData;
            ret.pwWaveData = rawPW.pwWaveData;
            ret.pwLineCount = rawPW.pwLineCount;
            ret.pwLineLength = rawPW.pwLineLength;
            ret.PRF = rawPW.PRF;
            ret.f0 = rawPW.f0;
            return ret;
        }

        /// <summary>
        /// Adds the frame's spectrum lines (96 of 128 bytes each, unused ones 0xFF) to the PW
        /// history kept for the PRF, each line once, and keeps the whole history window as this
        /// frame's wave data.
        /// </summary>
        public void SetPwWaveData(int prf, byte[] waveData)
        {
            PWGenerator generator = PWGenerator.GetInstance();
            generator.ResetBuffer(prf);
            pwWaveData = generator.FlushSuffix(waveData);
        }
    }
}
