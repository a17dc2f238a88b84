/*
 * Orders file paths ordinally, comparing the directory first, then the file name without
 * extension, then the extension.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalviMex.UI.CLI.Input
{
    public class DocumentFilePathsComparer : IComparer<String>
    {
        public int Compare(string x, string y)
        {
            int value = String.CompareOrdinal(x, y);
            // Identical strings return at once; otherwise each tied part falls through to the
            // next, e.g. "a/b.txt" and "a/b.md" tie on directory and name, so the extension
            // decides.
            if (value == 0) return value;
            value = String.CompareOrdinal(Path.GetDirectoryName(x), Path.GetDirectoryName(y));
            if (value == 0)
            {
                value = String.CompareOrdinal(Path.GetFileNameWithoutExtension(x), Path.GetFileNameWithoutExtension(y));
                if (value == 0)
                {
                    value = String.CompareOrdinal(Path.GetExtension(x), Path.GetExtension(y));
                }
            }
            return value;
        }
    }
}
