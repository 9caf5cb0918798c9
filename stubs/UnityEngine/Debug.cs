// Stand-in for the Unity engine (UnityEngine): Debug, the log (written to EngineHost.Log).
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("[Log] ", message);
        }

        public static void LogWarning(object message)
        {
            Write("[Warning] ", message);
        }

        public static void LogError(object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Unlike Unity's Debug, each error is also kept in EngineHost.Errors.
            lock (EngineHost.Errors)
            {
                EngineHost.Errors.Add(text);
            }
            Write("[Error] ", text);
        }

        static void Write(string prefix, object message)
        {
            System.IO.TextWriter log = EngineHost.Log;
            if (log == null)
            {
                return;
            }
            lock (log)
            {
                log.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
            }
        }
    }
}
