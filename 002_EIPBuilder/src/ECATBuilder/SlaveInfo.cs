namespace ECATBuilder
{


    using Delta.ESIPaser;
    using System.Windows.Forms;
    using EIPBuilder.NetworkNode;
    using EIPBuilder.Utility;
    using ECATBuilder.Communication;
    using Resource;

    /// <summary>
    /// Save the extra data of the ECAT slave.
    /// </summary>
    class SlaveInfo
    {
        #region Properties
        /// <summary>
        /// Slave的名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Slave的Physical address
        /// </summary>
        public int PhysAddr { get; set; }

        /// <summary>
        /// Slave的實體接孔
        /// </summary>
        public string Physics { get; set; }

        /// <summary>
        /// Slave對應在ESI裡的VendorID
        /// </summary>
        public int VendorId { get; set; }

        /// <summary>
        /// Slave對應在ESI裡的ProductCode
        /// </summary>
        public int ProductCode { get; set; }

        /// <summary>
        /// RevisionNumber
        /// </summary>
        public int RevisionNo { get; set; }
        #endregion
    }
}
