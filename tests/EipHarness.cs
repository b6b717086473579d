using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Delta.ESIInstall;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.General.IO;
using DevExpress.XtraEditors;
using EIPBuilder.Utility;

namespace Tests
{
    /// <summary>
    /// Starts 002's MainForm in the test process the way Program does for its host's argument
    /// ("1033 0 0 10 Demo'&lt;folder&gt;"), on a new project folder, with the test ESI files (three devices, one
    /// modular) installed in a new test ECAT data folder, and the program's shared state as a new process has it, on a
    /// machine with the communication manager installed. Message boxes are answered by Answer.
    /// </summary>
    static class EipHarness
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>The answer every message box gets; a test may set it for its own questions.</summary>
        public static DialogResult Answer = DialogResult.Yes;

        public static string Data(string folder, string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", folder, name);
        }

        private static string InstallEsiFiles()
        {
            string root = Path.Combine(Path.GetTempPath(), "eipharness-" + Guid.NewGuid().ToString("N"));
            EsiInstallOperator.ECAT_PROGRAM_DATA = root;
            Directory.CreateDirectory(Path.Combine(root, "ENIBuilder", "ESIIni"));
            Directory.CreateDirectory(Path.Combine(root, "ENIBuilder", "EtherCAT"));
            var cache = new ESICache();
            var installed = new HashSet<string>();
            bool asked = true;
            foreach (string name in new[] { "esi-sample.xml", "two-devices.xml" })
            {
                var esi = new ESI(Data("esi", name));
                esi.ParseModuleInfoReferenceXML();
                EsiInstallOperator.InstallEsi(esi, cache, installed, ref asked, new DevExpress.XtraSplashScreen.SplashScreenManager());
            }
            File.WriteAllText(root + "\\ESICache.xml", XmlObjectSerializer.Serialize(cache));
            return root;
        }

        /// <summary>
        /// The communication manager's driver list (one already there is kept) and App Paths key, as the PLC server
        /// stand-in writes them at its start: without them every MainForm start warns that it cannot read the driver
        /// list, so a test's second start depended on a server started before it, in this run or in an earlier one.
        /// </summary>
        private static void InstallCommunicationManager()
        {
            var server = new PlcServer.Server(Data("comm", "topology.xml"), 0);
            server.Start();
            server.Stop();
        }

        /// <summary>
        /// Disposes the forms an earlier test left open: their timers and closing handlers would run (on the
        /// static paths of later tests) in this test's message loop.
        /// </summary>
        public static void DisposeOpenForms()
        {
            foreach (Form left in Application.OpenForms.Cast<Form>().ToList())
                left.Dispose();
        }

        /// <summary>MainForm shown and loaded on a new project "name" in a new folder.</summary>
        public static EIPBuilder.EIP.MainForm Start(string name = "Demo", int lcid = 1033)
        {
            DisposeOpenForms();
            ProjectInfo.GetOperator().SetNetwork(new EIPBuilder.NetworkNode.Network());
            ECATBuilder.TagForIsp.ClearIOMappingDic();
            ECATBuilder.EcatUtility.UndoRedoMemontoClear();
            ECATBuilder.EcatUtility.CopyDeviceState = null;
            ECATBuilder.ModuleECAT.ClearCache();
            InstallCommunicationManager();
            string ecatRoot = InstallEsiFiles();
            // Mono's file dialogs open on the desktop folder and stop on a message box where there is none.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            XtraMessageBox.AnswerHook = (text, caption, buttons) => Answer;
            string folder = Path.Combine(Path.GetTempPath(), "eipjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ProjectInfo.IsOpenFromHw = true;
            ProjectInfo.IspProjectPath = folder;
            ProjectInfo.EcatProjectPath = ecatRoot;
            ProjectInfo.LangCode = lcid;
            ProjectInfo.SetStationRackSlot(1, 0);
            ProjectInfo.SetStationBidSid(1, 0);
            ProjectInfo.IspProjectName = name;
            var form = new EIPBuilder.EIP.MainForm();
            form.Show();
            Pump(500);
            return form;
        }

        /// <summary>
        /// Runs act on the first shown form of type T (that "which" takes) once the code under test shows it (ShowDialog
        /// keeps pumping), then closes it if act left it open: a dialog left open would block the test.
        /// </summary>
        public static void OnDialog<T>(Action<T> act, Func<T, bool> which = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T dialog;
                // A form opened or closed meanwhile on another thread (a task's message box) changes the list under
                // the enumeration: look again at the next tick.
                try { dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (which == null || which(f))); }
                catch (InvalidOperationException) { return; }
                if (dialog == null) return;
                timer.Stop();
                timer.Dispose();
                try { act(dialog); }
                finally { if (dialog.Visible) dialog.Close(); }
            };
            timer.Start();
        }

        /// <summary>Answers the next open or save file dialog with the path, as a user typing it and pressing Open or Save.</summary>
        public static void AnswerFileDialog(string path)
        {
            OnDialog<Form>(dialog =>
            {
                object fileDialog = Get<object>(dialog, "owner");
                Get<ComboBox>(fileDialog, "fileNameComboBox").Text = path;
                Get<Button>(fileDialog, "openSaveButton").PerformClick();
            }, f => f.GetType().FullName.Contains("DialogForm"));
        }

        /// <summary>Lets the form handle what is queued (posted messages, timers, awaited work).</summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end);
        }

        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, All);
                if (field != null) return (T)field.GetValue(instance);
                PropertyInfo property = type.GetProperty(name, All);
                if (property != null) return (T)property.GetValue(instance);
            }
            throw new MissingMemberException(name);
        }

        /// <summary>Calls a (private) method of the form, e.g. a menu handler with (null, null).</summary>
        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            for (; type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(All))
                {
                    if (method.Name == name && method.GetParameters().Length == args.Length)
                        return method.Invoke(instance, args);
                }
            }
            throw new MissingMethodException(name);
        }
    }
}
