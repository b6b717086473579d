using System;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using EIPBuilder.Utility;


namespace EIPBuilder.NetworkNode
{
    [Serializable]
    public enum ModuleType
    {
        UNUSED,
        NORMAL,
        CPU,
        POWER,

        //Only when Master, used for restoring
        OTHER,

    }
}
