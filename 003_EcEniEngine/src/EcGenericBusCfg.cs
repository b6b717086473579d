#region Using Directives

using EcResources.Logger;
using System.Xml.XPath;

#endregion

namespace EcEniEngine
{
    /// <summary>
    /// EtherCAT port number
    /// </summary>
    internal static class EcPortNumberHelper
    {
        /// <summary>
        /// Converts the val into its Port Name
        /// </summary>
        /// <param name="input">Port number</param>
        /// <returns>Port name</returns>
        public static string GetName(this EcPortNumber input)
        {
            // Any value other than ports A to D, including EPortUndef, is written as "Undef".
            switch (input)
            {
                case EcPortNumber.EPortA: return "A";
                case EcPortNumber.EPortB: return "B";
                case EcPortNumber.EPortC: return "C";
                case EcPortNumber.EPortD: return "D";
            }
            return "Undef";
        }

        /// <summary>
        /// Parses the input string into an Port Name
        /// </summary>
        /// <param name="input">dummy operand</param>
        /// <param name="value">Port name</param>
        /// <returns>Port number</returns>
        public static EcPortNumber Parse(this EcPortNumber input, string value)
        {
            switch (value)
            {
                case "A": return EcPortNumber.EPortA;
                case "B": return EcPortNumber.EPortB;
                case "C": return EcPortNumber.EPortC;
                case "D": return EcPortNumber.EPortD;
            }
            return EcPortNumber.EPortUndef;
        }    
    }

    /// <summary>
    /// Mailbox State Machine Mode
    /// </summary>
    internal static class EcMboxStateModeTypeHelper
    {
        /// <summary>
        /// Gets the name of the <see cref="EcMboxStateModeType"/> mode as string.
        /// </summary>
        /// <param name="input">this <see cref="EcMboxStateModeType"/></param>
        /// <returns>name of mbsm mode</returns>
        public static string GetName(this EcMboxStateModeType input)
        {
            // Anything other than the two known modes is written as "Undef".
            switch (input)
            {
                case EcMboxStateModeType.EMboxState: return "MBOXSTATE";
                case EcMboxStateModeType.EPolling: return "POLLING";
            }
            return "Undef";
        }

        /// <summary>
        /// Parses the input string into an <see cref="EcMboxStateModeType"/> 
        /// </summary>
        /// <param name="input">dummy operand</param>
        /// <param name="value">name of mbsm mode</param>
        /// <returns><see cref="EcMboxStateModeType"/></returns>
        public static EcMboxStateModeType Parse(this EcMboxStateModeType input, string value)
        {
            switch (value)
            {
                case "MBOXSTATE":
                    return EcMboxStateModeType.EMboxState;
                case "POLLING":
                    return EcMboxStateModeType.EPolling;
            }
            return EcMboxStateModeType.EMboxState;
        }    
    }
    
}
