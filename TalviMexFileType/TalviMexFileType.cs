/*
 * Reads and writes worksheet files in three extensions: plain XML ".sm" and ".smw", and compressed
 * ".smz". Initialize sets a file mode from the host's entry assembly, and FileTypesHandled uses
 * that mode to decide which types it lists. OpenFileType and SaveFileType check the extension
 * first and return false for any other. They accept all three extensions whatever the mode is. For
 * ".smz", the XML goes through DataCompression by way of an in-memory stream.
 */
using TalviMex.Controls;
using TalviMex.Manager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace TalviMexFileType
{
	public class TalviMexFileType : IPluginOpenFileTypes, IPluginHandleFileTypes, TalviMex.Manager.IPlugin, IDisposable, TalviMex.Controls.IPluginSaveFileTypes
	{
        /// <summary>
        /// Any is the bitwise union of both flags, so both masking tests in FileTypesHandled pass
        /// for it.
        /// </summary>
        [Flags]
        private enum FileMode
        {
            Solver = 0x01,
            Writer = 0x02,
            Any = Solver | Writer,
        }

        /// <summary>
        /// Starts as Any, so until Initialize runs all three types are listed.
        /// </summary>
        private FileMode CurrentFileMode = FileMode.Any;


        FileType[] IPluginHandleFileTypes.FileTypesHandled
        {
            get
            {
                // A capacity of 3 matches the most entries that can be added, which happens when
                // both bits are set.
                List<FileType> file_types = new List<FileType>(3);
                // This is a mask test. For Solver (0x01), 0x01 & 0x01 is 0x01 and passes. For
                // Writer (0x02), 0x02 & 0x01 is 0 and is skipped.
                if ((CurrentFileMode & FileMode.Solver) == FileMode.Solver)
                {
                    file_types.Add(new FileType("TalviMex Solver files", new string[] { ".sm" }, FileBehavior.OpenAndCalculate | FileBehavior.GenerateOutput | FileBehavior.ShowExtension));
                    file_types.Add(new FileType("TalviMex Solver compressed files", new string[] { ".smz" }, FileBehavior.OpenAndCalculate | FileBehavior.GenerateOutput | FileBehavior.ShowExtension));
                }

                if ((CurrentFileMode & FileMode.Writer) == FileMode.Writer)
                {
                    file_types.Add(new FileType("TalviMex Writer files", new string[] { ".smw" }, FileBehavior.OpenAndCalculate | FileBehavior.GenerateOutput | FileBehavior.ShowExtension));
                }

                return file_types.ToArray();
            }
        }


      
        bool IPluginOpenFileTypes.OpenFileType(Stream stream, List<RegionsList> regionsLists, FileContext context)
        {
            // The comparison ignores case, so ".SMZ" or ".Sm" is accepted here and in the branches
            // below.
            if (context.Extension.Equals(".sm", StringComparison.InvariantCultureIgnoreCase) == false &&
                context.Extension.Equals(".smz", StringComparison.InvariantCultureIgnoreCase) == false &&
                context.Extension.Equals(".smw",StringComparison.InvariantCultureIgnoreCase) == false)
            {
                return false;
            }

            // The exact number format is used for exports, or when the profile setting equals
            // "CurrentPreset".
            bool exact_number_format = context.RequestType == FileRequestType.Export ||
                context.SessionProfile["NumbersOutputFormatDisambiguation"] == "CurrentPreset";

            FileParsingContext fpc = new FileParsingContext(context.SessionProfile, exact_number_format);

            fpc.FractionType = GlobalProfile.FractionsTypeNumeric;

            OpenFile openFile = new OpenFile();

            // Whitespace nodes are kept. Character checking is off, so characters outside XML's
            // allowed set do not make the reader throw.
            XmlReaderSettings readerSettings = new XmlReaderSettings() { IgnoreWhitespace = false, CheckCharacters=false };

            if (context.Extension.Equals(".sm", StringComparison.InvariantCultureIgnoreCase) ||
                context.Extension.Equals(".smw", StringComparison.InvariantCultureIgnoreCase))
            {
                using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                {
                    // Moves the reader onto the first node before ReadWorksheet takes over.
                    reader.Read();
                    if (openFile.ReadWorksheet(reader, regionsLists, context, fpc, false) == false)
                    {
                        return false;
                    }
                }
            }
            else if (context.Extension.Equals(".smz", StringComparison.InvariantCultureIgnoreCase))
            {
                // Decompresses the whole input into memory. The position is then reset so parsing
                // starts at the first decompressed byte, wherever Decompress left it.
                using (MemoryStream ss = DataCompression.Decompress(stream))
                {
                    ss.Position = 0;
                    using (XmlReader reader = XmlReader.Create(ss, readerSettings))
                    {
                        reader.Read();
                        if (openFile.ReadWorksheet(reader, regionsLists, context, fpc, false) == false)
                        {
                            return false;
                        }
                    }
                }
            }

            // This is only reached after a successful parse, so it copies the version that parsing
            // recorded in fpc.
            context.GeneratorVersion = fpc.Version;

            return true;
        }

      

        bool TalviMex.Controls.IPluginSaveFileTypes.SaveFileType(Stream stream, RegionsManager manager, FileContext context)
        {
            if (context.Extension.Equals(".sm", StringComparison.InvariantCultureIgnoreCase) == false &&
                context.Extension.Equals(".smz", StringComparison.InvariantCultureIgnoreCase) == false &&
                context.Extension.Equals(".smw", StringComparison.InvariantCultureIgnoreCase) == false)
            {
                return false;
            }

            SaveFile saveFile = new SaveFile();
            if (context.Extension.Equals(".sm", StringComparison.InvariantCultureIgnoreCase) ||
                context.Extension.Equals(".smw", StringComparison.InvariantCultureIgnoreCase))
            {
                // The final argument is true here and false when writing into the buffer for
                // compression below.
                saveFile.WriteXML(stream, manager, context, true);
            }
            else if (context.Extension.Equals(".smz", StringComparison.InvariantCultureIgnoreCase))
            {
                // The XML is written to a buffer and rewound so Compress reads it from the start.
                // The compressed bytes are then copied into the caller's stream.
                using (MemoryStream ms = new MemoryStream())
                {
                    saveFile.WriteXML(ms, manager, context, false);
                    ms.Position = 0;
                    using (MemoryStream compressed = DataCompression.Compress(ms))
                    {
                        compressed.WriteTo(stream);
                    }
                }
            }
            // Returns true whenever the extension matched. Failures inside WriteXML or Compress
            // come out as exceptions, because nothing here catches them.
            return true;
        }

     
       
        void TalviMex.Manager.IPlugin.Initialize()
        {
            // A web host, or a process with no managed entry assembly, only gets the Solver types.
            if (GlobalProfile.IsWebApplication == true || Assembly.GetEntryAssembly() == null)
            {
                CurrentFileMode = FileMode.Solver;
                return;
            }
            // The assembly name must match exactly. Any other name falls through to Any.
            switch (Assembly.GetEntryAssembly().GetName().Name)
            {
                case "Writer":
                    {
                        CurrentFileMode = FileMode.Writer;
                        break;
                    }
                case "Solver":
                    {
                        CurrentFileMode = FileMode.Solver;
                        break;
                    }
                default:
                    {
                        CurrentFileMode = FileMode.Any;
                        break;
                    }
            }
        }

        void IDisposable.Dispose()
        {
        }
    }
}
