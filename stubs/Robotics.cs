// Stand-in for the pendant's platform library: its exception type and the error helper that the
// views report and pass on errors through.
using System;

namespace DRAVEVIO.Robotics
{
    public class GeneralException : Exception
    {
        public GeneralException(string message) : base(message)
        {
        }

        public GeneralException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }

    public static class ExceptionHelp
    {
        /// <summary>
        /// Throws a GeneralException that names the type and method where the error was caught.
        /// </summary>
        public static void GenerateException(object source, string method, Exception e)
        {
            throw new GeneralException(
                string.Format("{0}.{1}: {2}", source.GetType().Name, method, e.Message), e);
        }

        public static void ReThrowException(object source, string method, GeneralException ge)
        {
            throw ge;
        }

        public static void HandleException(object source, string method, Exception e)
        {
            Report(source, method, e);
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception e)
        {
            Report(source, method, e);
        }

        private static void Report(object source, string method, Exception e)
        {
            Console.Error.WriteLine("{0}.{1}: {2}", source.GetType().Name, method, e);
        }
    }
}
