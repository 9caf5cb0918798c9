/*
 * Turns exceptions into a type, message and file-located stack frames, and sends plain or
 * exception messages to the Unity console as info or error logs.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public static class Log {

    /// <summary>
    /// Builds "Type: message" and then one tab-indented "file(line,column)" line per frame that has
    /// a file name. Frames without a file name are skipped until the first one with a name. After
    /// that, the next nameless frame ends the trace.
    /// </summary>
    public static string ToString(Exception e) {
        var res = e.GetType() + ": " + e.Message;

        StackTrace st = new StackTrace(e, true);
        // If the exception wasn't thrown, the stack trace is to
        // this current location
        if (st.FrameCount == 0) {
            // Skipping two frames drops this method and its direct caller, such as
            // Error(Exception).
            st = new StackTrace(2, true);
        }

        bool outOfMyCode = false;
        foreach (StackFrame sf in st.GetFrames()) {
            if (sf.GetFileName() == null && outOfMyCode) {
                break;
            }

            if (sf.GetFileName() != null) {
                outOfMyCode = true;
                res += "\n" + ToString(sf);
            }
        }
        return res;
    }

    private static string ToString(StackFrame frame) {
        return "\t" + frame.GetFileName() + "(" + frame.GetFileLineNumber() + "," + frame.GetFileColumnNumber() + ")";
    }

    private static string GetCurrentTimeStrPrefix() {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": ";
    }

    public static void Debug(string message) {
        UnityEngine.Debug.Log(message);
    }

    public static void Error(string message) {
        UnityEngine.Debug.LogError(message);
    }

    public static void Error(Exception e) {
        UnityEngine.Debug.LogError("\nSelroVan: ERROR: " + ToString(e));
    }

    public static void Error(string message, Exception e) {
        if (e == null)
        {
            Error(message);
        } else { 
            Error(message + ":: " + e.Message + "\n" + ToString(e));            
        }
    }
}
