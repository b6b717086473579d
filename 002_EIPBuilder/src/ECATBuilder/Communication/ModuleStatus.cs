/*
 * Two-state module status: stopped or running, declared in that order.
 */
namespace ECATBuilder.Communication
{
    public enum ModuleStatus
    {
        STOP,
        RUN
    }
}
