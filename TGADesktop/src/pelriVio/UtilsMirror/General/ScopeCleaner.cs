namespace pelriVio.UtilsMirror.General
{
    /// <summary>
    /// Executes a cleanup function when the scope of the object terminates.
    /// See C# using statement.
    /// </summary>
    public class ScopeCleaner : System.IDisposable
    {
        public delegate void CleanupFunction();

        private CleanupFunction cleanupFunction;

        public ScopeCleaner(CleanupFunction cleanupFunction)
        {
            this.cleanupFunction = cleanupFunction;
        }

        /// <summary>
        /// Runs the cleanup on every Dispose call, so disposing twice runs it twice.
        /// </summary>
        public void Dispose()
        {
            cleanupFunction.Invoke();
        }
    }
}
