// Stand-in for NGUI 3 (Tasharen): ByteReader, reads the "key = value" lines of a translation file.
using System;
using System.Collections.Generic;
using System.Text;

public class ByteReader
{
    private readonly byte[] mBuffer;

    public ByteReader(byte[] bytes)
    {
        mBuffer = bytes;
    }

    public Dictionary<string, string> ReadDictionary()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        if (mBuffer == null)
        {
            return dict;
        }

        string text = Encoding.UTF8.GetString(mBuffer);
        if (text.Length > 0 && text[0] == '\uFEFF')
        {
            text = text.Substring(1);
        }

        string[] lines = text.Split('\n');
        foreach (string raw in lines)
        {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//", StringComparison.Ordinal))
            {
                continue;
            }
            int eq = line.IndexOf('=');
            if (eq < 0)
            {
                continue;
            }
            string key = line.Substring(0, eq).Trim();
            if (key.Length == 0)
            {
                continue;
            }
            string value = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            dict[key] = value;
        }
        return dict;
    }
}
