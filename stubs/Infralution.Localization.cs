// Stand-in for Infralution.Localization's CultureManager, which is not to be had here. Setting ApplicationUICulture sets the thread's
// UI culture; every live CultureManager then applies its ManagedControl's ComponentResourceManager resources in that culture (to the
// control and to each component the control holds in a field, keeping the control's own size and location) and raises UICultureChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Infralution.Localization
{
    public class CultureManager : Component
    {
        private static readonly List<WeakReference> managers = new List<WeakReference>();
        private static CultureInfo applicationUICulture = Thread.CurrentThread.CurrentUICulture;

        public delegate void CultureChangedHandler(CultureInfo newCulture);

        public event CultureChangedHandler UICultureChanged;

        public CultureManager()
        {
            lock (managers)
                managers.Add(new WeakReference(this));
        }

        public CultureManager(IContainer container) : this()
        {
            container.Add(this);
        }

        public Control ManagedControl { get; set; }

        /// <summary>The UI culture of the application; nothing happens when it is set to the culture it already has.</summary>
        public static CultureInfo ApplicationUICulture
        {
            get { return applicationUICulture; }
            set
            {
                if (value.Equals(applicationUICulture))
                    return;
                applicationUICulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                List<CultureManager> live = new List<CultureManager>();
                lock (managers)
                {
                    managers.RemoveAll(r => !r.IsAlive);
                    foreach (WeakReference r in managers)
                        if (r.Target is CultureManager manager)
                            live.Add(manager);
                }
                foreach (CultureManager manager in live)
                    manager.ChangeUICulture(value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (managers)
                managers.RemoveAll(r => r.Target == this);
            base.Dispose(disposing);
        }

        private void ChangeUICulture(CultureInfo culture)
        {
            Control control = ManagedControl;
            // A control without resources of its own (no .resx) keeps its texts.
            Type type = control?.GetType();
            if (type != null && type.Assembly.GetManifestResourceInfo(type.FullName + ".resources") != null)
            {
                ComponentResourceManager resources = new ComponentResourceManager(type);
                Size size = control.Size;
                Point location = control.Location;
                resources.ApplyResources(control, "$this", culture);
                control.Size = size;
                control.Location = location;
                foreach (FieldInfo field in control.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (typeof(Component).IsAssignableFrom(field.FieldType) && field.GetValue(control) is Component component)
                        resources.ApplyResources(component, field.Name, culture);
                }
            }
            UICultureChanged?.Invoke(culture);
        }
    }
}
