/*
 * Holds one shared progress sink in the static Current, whose subclasses handle ranges, values and
 * cancel requests; IsRunning is true exactly while Current is set.
 */
namespace EcEniEngine
{
    abstract public class EcProgress
    {
        static public EcProgress Current { get; set; }
        abstract public void    UseProgress (int start, int end);
        abstract public bool    SetProgress (int value);
        abstract public bool    UpdateProgress ();
        abstract public bool    CancelPressed ();
        abstract public void    EnableLongTimeNotification ();

        static public bool IsRunning ()
        {
            return (null != Current);
        }
    }
}
