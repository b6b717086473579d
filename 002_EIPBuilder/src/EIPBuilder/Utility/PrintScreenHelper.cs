using System.Drawing;
using EIPBuilder.EIP;

namespace EIPBuilder.Utility
{
    /// <summary>
    /// Pictures of the program's views for the print report.
    /// </summary>
    public static class PrintScreenHelper
    {
        /// <summary>
        /// The whole network diagram as one image, as the diagram exports itself.
        /// </summary>
        public static Image CaptureDiagram(NetworkDiagram networkDiagram)
        {
            return networkDiagram.CaptureDiagram();
        }
    }
}
