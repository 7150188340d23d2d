namespace BrikWars
{
    /// <summary>
    /// networkmode enumeration used by<see cref="NetBase"/> in networking functionality
    /// </summary>
    public enum NetworkMode
    {
        /// <summary>
        /// Off is 0, so an unset mode means no networking.
        /// </summary>
        Off, Client, Server
    }
}
