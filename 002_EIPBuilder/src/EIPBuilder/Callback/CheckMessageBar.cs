/*
 * Static delegate slots through which other code reaches the connection, checking and output
 * message windows. Each slot is null until some code assigns it, so invoking one before then
 * throws.
 */
using System.Collections.Generic;
using EIPBuilder.MessageWindow;
namespace EIPBuilder.Callback
{
    class ConnectionMsgWindow
    {
        /// <summary>
        /// The meaning of the returned bool depends entirely on the handler that is assigned here.
        /// </summary>
        public static System.Func<List<ConnectionMessage>, bool> AddMessages;
        public static System.Action ClearAllMessages;
        public static System.Action Show;
    }

    class CheckingMsgWindow
    {
        public static System.Func<List<CheckingMessage>, bool> AddMessages;
        public static System.Action ClearAllMessages;
        public static System.Action Show;
    }

    class OutputMsgWindow
    {
        public static System.Func<List<OutputMessage>, bool> AddMessages;
        public static System.Action ClearAllMessages;
        public static System.Action Show;

    }

}
