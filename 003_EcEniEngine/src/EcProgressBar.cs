namespace EcEniEngine
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Nested progress levels share one static stack. Only the innermost bar updates, and its share
    /// is scaled into its parents' steps.
    /// </summary>
    public class EcProgressBar : IDisposable
    {
        /// <summary>
        /// Stack element which represents a level
        /// </summary>
        private class Elem
        {
            public int Value { get; set; }
            public int Max { get; set; }
        }

        // The EcProgressBar stack.
        static private readonly List<Elem> Stack = new List<Elem> ();
        readonly int _level;

        /// <summary>
        /// Every method does nothing when no progress is running. The first level opens the range 0
        /// to 100 percent.
        /// </summary>
        private EcProgressBar (int max)
        {
            if (null == EcProgress.Current)
                return;

            if (0 == Stack.Count)
            {
                EcProgress.Current.UseProgress (0, 100); // 100 [%]
            }
            Stack.Add (new Elem { Max = max });
            _level = Stack.Count - 1;
        }

        //Implement IDisposable.
        public void Dispose ()
        {
            Dispose (true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize (this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose (bool disposing)
        {
            if (false == disposing)
                return;

            if (null == EcProgress.Current)
                return;

            // Disposing removes this level and any deeper levels left open, so the parent becomes
            // the top of the stack again.
            while (Stack.Count > _level)
                Stack.RemoveAt (Stack.Count - 1);
        }

        static public EcProgressBar Create (int max)
        {
            return new EcProgressBar (max);
        }

        public static bool WasCancelPressed ()
        {
            // One only want to know, if "Cancel" was pressed, if "Current progress" is running
            return (null != EcProgress.Current) && EcProgress.Current.CancelPressed ();
        }

        public void EnableLongTimeNotification ()
        {
            if (null == EcProgress.Current)
                return;

            EcProgress.Current.EnableLongTimeNotification ();
        }

        /// <summary>
        /// Liefert das Stack-Element auf dem gearbeitet werden soll.
        /// </summary>
        /// <returns></returns>
        private Elem GetStackElem ()
        {
            if (null == EcProgress.Current)
                return null;

            // Only the innermost level may report. Outer bars return null until their children are
            // disposed.
            if (Stack.Count != (_level + 1))
                return null; // Not on top

            // Nothing is returned when the assert fires, that is, when Value has gone beyond Max.
            if (EcResources.Logger.InternalError.Assert (Stack[Stack.Count - 1].Value <= Stack[Stack.Count - 1].Max, "EcProgressBar.Update(max > value)"))
                return null; // Fatal

            return Stack[Stack.Count - 1];
        }

        /// <summary>
        /// Setzt ein bestimmtes Level, in der Regel 0.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Set (int value)
        {
            var elem = GetStackElem ();
            if (null == elem)
                return true; // Not on top

            // Values must never decrease. When the assert fires for a lower value, nothing
            // changes.
            if (EcResources.Logger.InternalError.Assert (elem.Value <= value, "EcProgressBar.Set(last > value)"))
                return true; // Fatal

            elem.Value = value;

            // Calculate everything
            var level = 0.0;
            // The walk runs from the innermost level outward, and each step of a level counts as
            // 100/Max percent. Example: the outer level has Max 4 and Value 1, the inner level has
            // Max 10 and Value 5. The inner level gives 50. The outer level gives 25 + 25 × 0.5 =
            // 37.5, which is reported as 37.
            for (int i = Stack.Count - 1; i >= 0; i--)
            {
                var stackElem = Stack[i];
                var part = 0.0;
                if (level > 0.0)
                {
                    var one = 100.0 / stackElem.Max; // % per step per level
                    part = (one / 100.0) * level; // partage
                }
                var newLevel = ((100.0 / stackElem.Max) * stackElem.Value); // New part
                level = newLevel + part;
            }

            return EcProgress.Current.SetProgress ((int) level);
        }


        /// <summary>
        /// Advances the current level by one step.
        /// </summary>
        /// <returns></returns>
        public bool Update ()
        {
            var elem = GetStackElem ();
            if (null == elem)
                return true; // Not on top

            // This advances the top level by one step. It has no effect when this bar is not on
            // top.
            return Set (elem.Value + 1);
        }
    }
}
