namespace BrikWars
{
    /// <summary>
    /// Values of GraphicsOptions.ShaderSetting
    /// </summary>
    public static class ShaderMode
    {
        /// <summary>
        /// Starts at 1, so a ShaderSetting of 0 matches neither mode.
        /// </summary>
        public const int Basic = 1;
        public const int High = 2;
    }
}
