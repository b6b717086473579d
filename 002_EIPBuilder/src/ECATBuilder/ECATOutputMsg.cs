/*
 * Helpers that post messages to the output, connection and checking windows, and that look up a
 * resource key by its text. Each posting method fills one message object, wraps it in a
 * single-item list and passes the list to that window's static AddMessages delegate.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using EIPBuilder.Callback;
using EIPBuilder.MessageWindow;
using System.Reflection;
using System.IO;

namespace ECATBuilder
{
    static class ECATOutputMsg
    {
        /// <summary>
        /// Reverse lookup that returns the key of the entry whose value equals the given text in
        /// the embedded resource EIPBuilder.Language.&lt;rexName&gt;_ENG.resources. Only a culture
        /// containing "US", such as en-US, loads a stream. Any other culture, a missing resource or
        /// no match returns an empty string.
        /// </summary>
        public static string ResourceName(string value, string rexName, string culture)
        {
            string name = "";

            Stream ifs = null;
            if (culture.Contains("US"))
            {
                ifs = Assembly.GetExecutingAssembly().GetManifestResourceStream("EIPBuilder.Language." + rexName + "_ENG." + "resources");
            }

            if (ifs == null)
            {
                return name;
            }

            ResourceReader rr = new ResourceReader(ifs);
            System.Collections.IDictionaryEnumerator e = rr.GetEnumerator();

            // The scan runs to the end, so when several keys share the text, the last one read
            // wins.
            while (e.MoveNext())
            {
                if (e.Value.Equals(value))
                {
                    name = e.Key.ToString();
                }
            }
            return name;
        }

        public static void OutputWindow(string owner, string description, string category, string location, string hint, string tag)
        {
            List<OutputMessage> list = new List<OutputMessage>();
            OutputMessage msg = new OutputMessage();
            msg.Owner = owner;
            msg.Description = description;
            msg.Category = category;
            msg.Location = location;
            msg.Hint = hint;
            msg.Tag = tag;
            list.Add(msg);
            OutputMsgWindow.AddMessages.Invoke(list);
        }

        public static void ConnectionWindow(string description, string category, string location, ConnectionMessage.MessageType msg, string hint, string tag)
        {
            List<ConnectionMessage> list = new List<ConnectionMessage>();
            ConnectionMessage cnnMsg = new ConnectionMessage();
            cnnMsg.Description = description;
            cnnMsg.Category = category;
            cnnMsg.Location = location;
            cnnMsg.MsgType = msg;
            cnnMsg.Hint = hint;
            cnnMsg.Tag = tag;
            list.Add(cnnMsg);
            ConnectionMsgWindow.AddMessages.Invoke(list);
        }

        public static void CheckingWindow(System.Windows.Forms.Form form, string description, string category, string location, CheckingMessage.MessageType msg, string hint, string tag)
        {
            List<CheckingMessage> list = new List<CheckingMessage>();
            CheckingMessage chkMsg = new CheckingMessage();
            // The form must implement ICheckingMsg_Observer, or this cast throws
            // InvalidCastException.
            chkMsg.Owner = (ICheckingMsg_Observer)form;
            chkMsg.Description = description;
            chkMsg.Category = category;
            chkMsg.Location = location;
            chkMsg.MsgType = msg;
            chkMsg.Hint = hint;
            chkMsg.Tag = tag;
            list.Add(chkMsg);
            CheckingMsgWindow.AddMessages.Invoke(list);
        }
    }
}
