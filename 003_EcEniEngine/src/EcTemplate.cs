namespace EcEniEngine
{
    /// <summary>
    /// An empty class. It has no members and no behaviour.
    /// </summary>
    internal class EcTemplate
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EcTemplate"/> class.
        /// </summary>
        public EcTemplate()
        {
        }
        #endregion Constructor
    }
}
