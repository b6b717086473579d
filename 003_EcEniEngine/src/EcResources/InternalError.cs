using System.Collections;

namespace EcResources.Logger
{
    /// <summary>
    /// Checks of the program's own assumptions. Each Assert* returns true when the assertion
    /// FAILS (after logging it), so callers write: if (Assert(x != null, "...")) return;
    /// </summary>
    public static class InternalError
    {
        public static bool Assert(bool condition, string message = null)
        {
            if (!condition) ShowAssertion(message);
            return !condition;
        }

        public static bool AssertArgument(bool condition, string message = null)
        {
            if (!condition) ShowAssertion("Invalid argument" + (message == null ? "" : ": " + message));
            return !condition;
        }

        public static bool AssertListArgument(IEnumerable list, string message = null)
        {
            return AssertArgument(list != null, message);
        }

        /// <summary>
        /// A check that only matters while debugging: a failure is logged as verbose only.
        /// </summary>
        public static bool DebugAssert(bool condition, string message = null)
        {
            if (!condition) LogManager.GlobalLogger.LogMsg(LogLevel.Verbose, "Assertion failed: " + (message ?? ""));
            return !condition;
        }

        public static void ShowAssertion(string message = null)
        {
            LogManager.GlobalLogger.LogInternal("Assertion failed" + (message == null ? "" : ": " + message));
        }
    }
}
