/*
 * Declares an empty serializable module base class and a serializable ModuleEIP subclass that only
 * chains to the base constructor.
 */
using System;

namespace EIPBuilder.NetworkNode
{
    [Serializable]
    public class ModuleBase
    {
        public ModuleBase()
        {

        }
    }
    #region Assistant class
    [Serializable]
    public class ModuleEIP : ModuleBase
    {
        public ModuleEIP()
            : base()
        {

        }
    }

    #endregion
}
