namespace USModels
{
    /// <summary>
    /// Fixed sizes of screen parts, in device-independent pixels.
    /// </summary>
    public static class NKUISizeConstants
    {
        /// <summary>
        /// Width kept at the right of the PW spectrum for the velocity ruler (ticks and labels).
        /// </summary>
        public const int PW_VELOCITY_RULLER_WIDTH = 90;
    }
}
