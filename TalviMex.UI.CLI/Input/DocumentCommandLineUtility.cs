/*
 * Extension methods that pick document files out of the parsed command line paths. TryGetFile and
 * TryGetDocumentFile look only at the first path. TryGetDocumentFile also matches that path's
 * extension against a list of supported ones and reports an unsupported or extra path as an error
 * section on the text flow. FilterAndSortFiles collects every supported file, whether named
 * directly or found at the top level of a named directory. It stores them in a dictionary ordered
 * by DocumentFilePathsComparer, and TryAddFilePath does the extension match and rejects
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalviMex.UI.CLI.Input.Syntax;
using TalviMex.UI.CLI.TextOutput;

namespace TalviMex.UI.CLI.Input
{
    public static class DocumentCommandLineUtility
    {
        /// <summary>
        /// Tries to get a single existing file without checking supported extension.
        /// </summary>
        /// <returns>True, if a file exists.</returns>
        public static bool TryGetFile(this ICmdLine parsed, out ICmdPath filePath)
        {
            var paths = parsed.Paths;

            if(paths.Count > 0)
            {
                var path = paths[0];
                // When the first path is not a file, the result is false even though paths exist;
                // later paths are never examined.
                if(path.IsFile == true)
                {
                    filePath = path;
                    return true;
                }
            }

            filePath = null;
            return false;
        }

        /// <summary>
        /// Tries to get a file path from the command line by analyzing the file extension.
        /// </summary>
        public static bool? TryGetDocumentFile(this ICmdLine parsed, IEnumerable<string> supportedExtensions, ITextOutFlow outflow, out ICmdPath filePath)
        {
            filePath = null;

            // Null means no path was given at all, which the caller can tell apart from false,
            // meaning a path was given but not accepted.
            var num = parsed.Paths.Count;
            if(num == 0)
            {
                return null;
            }
            
            if(num > 0)
            {
                var path = parsed.Paths[0];
                if(path.IsFile == true)
                {
                    var ext = Path.GetExtension(path.FullPath);
                    // Path.GetExtension keeps the leading dot, so supported entries must include
                    // it. The comparison is ordinal and ignores case, so ".TXT" matches ".txt",
                    // and the first match accepts the path.
                    foreach(var supportedExtension in supportedExtensions)
                    {
                        if(string.IsNullOrEmpty(supportedExtension) || string.Compare(ext, supportedExtension, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            continue;
                        }

                        filePath = path;
                        break;
                    }

                    // Still null here means the first path is a file with no supported extension.
                    // A first path that is a directory returns false without any message.
                    if(filePath == null)
                    {
                        outflow.BeginSection(TextOutFlags.Error, TextOutFlags.None, 0, 0, "")
                            .WriteLineFormat("File is not supported: {0}", path.Value)
                            .EndSection();
                    }
                }
            }

            // Every path after the first is reported as ignored, whether or not the first was
            // accepted.
            for(var ix = 1; ix < num; ix++)
            {
                outflow.BeginSection(TextOutFlags.Error, TextOutFlags.None, 0, 0, "")
                    .WriteLineFormat("File is ignored: {0}", parsed.Paths[ix].Value)
                    .EndSection();
            }

            return filePath != null;
        }

        public static SortedDictionary<string, ICmdPath> FilterAndSortFiles(this ICmdLine parsed, IEnumerable<string> supportedExtensions, ITextOutFlow outflow)
        {
            // Keys are full file paths ordered by DocumentFilePathsComparer; each value is the
            // command line path the file came from, used to report duplicates.
            var result = new SortedDictionary<string, ICmdPath>(comparer: new DocumentFilePathsComparer());

            foreach(var path in parsed.Paths)
            {
                if(path.IsFile == true)
                {
                    // Only null (no supported extension) is reported here; false (a duplicate) has
                    // already been reported by TryAddFilePath.
                    if(TryAddFilePath(result, path.FullPath, path, supportedExtensions, outflow) == null)
                    {
                        outflow.BeginSection(TextOutFlags.Error, TextOutFlags.None, 0, 0, "")
                            .WriteLineFormat("File is not supported: {0}", path.Value)
                            .EndSection();
                    }
                }
                else if(path.IsFile == false)
                {
                    // Only the directory's top level is listed, and files there with an
                    // unsupported extension are dropped without a message, unlike files named
                    // directly.
                    var files = Directory.GetFiles(path.FullPath, "*", SearchOption.TopDirectoryOnly);
                    foreach(var subPath in files)
                    {
                        TryAddFilePath(result, subPath, path, supportedExtensions, outflow);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the path was added, and false when its extension is supported but the
        /// path is already a key. Returns null when no non-empty supported extension matches.
        /// </summary>
        private static bool? TryAddFilePath(
            IDictionary<string, ICmdPath> filePaths, string filePath, ICmdPath src,
            IEnumerable<string> supportedExtensions,
            ITextOutFlow outflow)
        {
            var ext = Path.GetExtension(filePath);
            foreach(var supportedExtension in supportedExtensions)
            {
                if(string.IsNullOrEmpty(supportedExtension)
                   || string.Compare(ext, supportedExtension, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }

                // The first source wins: for example, a file named directly and also found in a
                // listed directory keeps its first source, and the second is reported as a plain,
                // non-error section naming both sources.
                if(filePaths.TryGetValue(filePath, out var otherSrc))
                {
                    outflow.BeginSection(TextOutFlags.None, TextOutFlags.None, 0, 0, "")
                        .WriteLineFormat("File is already specified: {0}", filePath)
                        .WriteLineFormat("- Accepted from: {0}", otherSrc.Value)
                        .WriteLineFormat("- Ignored from: {0}", src.Value)
                        .EndSection();
                    return false;
                }
        
                filePaths.Add(filePath, src);
                return true;
            }

            return null;
        }
    }
}
