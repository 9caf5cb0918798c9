using System;


namespace SelroVan {
    /// <summary>
    /// Provides facilities for manipulating Json text and objects.
    /// </summary>
    public static class JsonUtils {
        /// <summary>
        /// Escapes the contents of a string so that it can be safely included in a JSON document
        /// </summary>
        /// <param name="str">String containg text to escape</param>
        /// <returns>
        /// Text with any JSON control characters properly escaped
        /// </returns>
        public static string JsonEscape(string str) {
            // The backslash must be replaced first. Otherwise the backslashes added by the later
            // replacements would be doubled again, so "\n" would come out as "\\\\n". A null str
            // throws NullReferenceException here.
            return str
                        .Replace("\\", "\\\\")
                        .Replace("\b", "\\b")
                        .Replace("\f", "\\f")
                        .Replace("\n", "\\n")
                        .Replace("\r", "\\r")
                        .Replace("\t", "\\t")
                        .Replace("\"", "\\\"")
                        .Replace("\t", "\\t");
        }

        /// <summary>
        /// Places serialized quotes around a string to make it a JSON string value.
        /// The act of placing quotes around the string also escapes any JSON control
        /// characters contained in the string. 
        /// </summary>
        /// <param name="str">
        /// String to escape and enquote
        /// </param>
        /// <returns>A properly formatted JSON string value</returns>
        public static string JsonEscapeAndQuote(string str) {
            // The quotes are added after escaping, so they are never escaped themselves.
            return "\"" + JsonEscape(str) + "\"";
        }

        /// <summary>
        /// Places serialized quotes around an object to make it a JSON string value.
        /// The act of placing quotes around the object also escapes any JSON control
        /// characters contained in the object's string value. 
        /// </summary>
        /// <param name="obj">
        /// Object to escape and enquote
        /// </param>
        /// <returns>A properly formatted JSON string value</returns>
        public static string JsonEscapeAndQuote(object obj) {
            // A null obj throws NullReferenceException on ToString before any escaping happens.
            return "\"" + JsonEscape(obj.ToString()) + "\"";
        }
    } // end of class JsonUtils
} // end of namespace SelroVan
