namespace USModels.Geomagnetic
{
    /// <summary>
    /// The magnetic sensor calibration held in the probe: its version bytes and its data bytes
    /// (4-byte floats).
    /// </summary>
    public class NKMagCalibrationDataModel
    {
        public byte[] MagCalibrationDataVersion { get; set; }
        public byte[] MagCalibrationData { get; set; }
    }
}
