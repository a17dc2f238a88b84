/*
 * Loads a worksheet file from XML into lists of regions and into document-level settings.
 * ReadWorksheet starts the outer ReadRegionsOneByOne, which walks the top-level elements: a
 * version processing instruction, the worksheet or document root that sets the presentation mode,
 * a settings block that fills the FileContext and FileParsingContext, and regions blocks that each
 * open a new RegionsList. Each region element goes to the second ReadRegionsOneByOne overload. It
 * builds regions from plugins matched by tag name, or MissingRegion placeholders for unknown tags,
 * and recurses for area sections, protected areas and child containers. RegionFromXml,
 * MathRegionFromXml and ReadOuterXml turn an element's inner XML into text that the region's own
 * FromXml parses. Settings must come before regions, because ctrlSize, the plugin cache and
 * parsingContext.Version are set there and change how later regions are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;

using TalviMex.Controls;
using TalviMex.Drawing;
using TalviMex.Manager;

using Graphics = TalviMex.Drawing.Graphics;

namespace TalviMexFileType
{
    #region OpenFile

    /// <summary>
    /// Keeps state across one file load: the dpi scale from the settings block and a lazily built
    /// tag-to-plugin map. Both are read while regions are parsed, so one instance should read a
    /// whole file in document order.
    /// </summary>
    internal class OpenFile
    {
        /// <summary>
        /// Factor that turns stored pixel coordinates into 96-dpi units, set as 96 / dpi from the
        /// settings element; it stays 1.0 when a file has no settings element.
        /// </summary>
        private float ctrlSize = 1.0f;
        /// <summary>
        /// Cache behind CustomRegionPlugins, keyed by plugin tag name; it is set back to null after
        /// plugins are requested, so the next lookup rebuilds it.
        /// </summary>
        private Dictionary<string, IPluginCustomRegion> customRegionPlugins;

        /// <summary>
        /// Decodes the base64 content of the current element into a bitmap.
        /// ReadElementContentAsBase64 consumes the element, so the reader ends up past its end tag;
        /// if the platform converter throws, null is returned instead of an exception.
        /// </summary>
        IBitmap ReadImage(XmlReader reader)
        {
            int length;
            IBitmap bmp = null;
            // A 50-byte chunk is enough because the loop below keeps reading until
            // ReadElementContentAsBase64 returns 0, writing only the length it reports each time.
            byte[] buffer = new byte[50];
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryWriter destination = new BinaryWriter(memStream);
                while ((length = reader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
                    destination.Write(buffer, 0, length);

                // The stream must be rewound to the start, or the converter would see an empty
                // stream at the write position.
                memStream.Position = 0;
                try
                {
                    bmp = SessionsManager.Current.Specifics.StreamToBitmap(memStream);
                }
                catch { }
            }
            return bmp;
        }

        /// <summary>
        /// Builds the map on first use from the enabled plugins only, so tags of disabled plugins
        /// fall through to MissingRegion while regions are read. Two enabled plugins with the same
        /// TagName would make Dictionary.Add throw while the map is built.
        /// </summary>
        private Dictionary<string, IPluginCustomRegion> CustomRegionPlugins
        {
            get
            {
                if (customRegionPlugins == null)
                {
                    customRegionPlugins = new Dictionary<string, IPluginCustomRegion>();
                    foreach (PluginInfo pi in Worksheet.CustomRegionPlugins)
                    {
                        // Skipping disabled plugins here is why RequestPlugins below must clear
                        // the cache: a plugin enabled during loading only shows up after a
                        // rebuild.
                        if (!pi.Enabled)
                            continue;

                        IPluginCustomRegion regionPlugin = (IPluginCustomRegion)pi.Plugin;
                        customRegionPlugins.Add(regionPlugin.TagName, regionPlugin);
                    }
                }
                return customRegionPlugins;
            }
        }

        /// <summary>
        /// Public entry point: fills regionsLists and the two contexts from the reader and returns
        /// false only when the inner reader asks to stop (old format version, or the user cancelled
        /// after an error).
        /// </summary>
        public bool ReadWorksheet(XmlReader reader, List<RegionsList> regionsLists, FileContext context, FileParsingContext parsingContext, bool fromStartArea)
        {
            try
            {
                // A truncated file makes XmlReader throw XmlException partway through; the regions
                // read before that point stay in regionsLists.
                return ReadRegionsOneByOne(reader, regionsLists, context, parsingContext, fromStartArea);
            }
            catch (XmlException)
            {
                // seems the end of file is missed, let the user cancel parsing
                string msg;
                // The message language follows the session's current language abbreviation, with
                // English for anything other than "RUS".
                if (context.SessionProfile.CurrentLanguage.Abbr == "RUS")
                    msg = "ВНИМАНИЕ! Обнаружено неожиданное завершение файла: " +
                        "один или несколько элементов расчёта в конце документа могут отсутствовать. " +
                        "Используйте резервную копию файла, если есть такая возможность. " +
                        "Пожалуйста свяжитесь с разработчиками, если вам известна причина возникновения данной ошибки. " +
                        "Нажмите OK чтобы продолжить открытие файла, в противном случае нажмите Отмена.";
                else
                    msg = "WARNING! Incorrect file ending detected: " +
                        "one or more Regions may be missed at the end of the Worksheet. " +
                        "Use latest file backup instead if you have it. " +
                        "Please contact developers if you know the reason of this error. " +
                        "Press OK to continue opening, press Cancel otherwise.";

                // RaiseError hands the message to the caller's handler. The method still returns
                // true, so the partly read worksheet is kept and this method itself does not look
                // at context.Cancel.
                context.RaiseError(msg);
                return true;
            }
        }

        // read regions one by one
        bool ReadRegionsOneByOne(XmlReader reader,
            List<RegionsList> regionsLists, FileContext context, FileParsingContext parsingContext, bool fromStartArea)
        {
            String name = String.Empty;
            // The RegionsList opened by the latest regions element; every region element after it
            // is read into this list.
            RegionsList lastList = null;

            // Each pass handles one top-level node. Nested blocks such as settings are consumed by
            // inner loops, so this outer Read resumes after them.
            while (reader.Read())
            {
                // Processing instructions come before the root element; only one containing
                // "version" is checked, and any others are skipped.
                while (reader.NodeType == XmlNodeType.ProcessingInstruction)
                {
                    if (reader.Value.IndexOf("version") != -1)
                    {
                        string[] versions = reader.Value.Split('"');
                        // The version is the second-to-last piece after splitting on double
                        // quotes. For example, version="0.51" splits into ["version=", "0.51",
                        // ""], so "0.51" is picked and then split on '.' or ',' into major 0 and
                        // minor 51.
                        string[] version = versions[versions.Length - 2].Split(new char[] { '.', ',' });
                        // The file is accepted when the major part is above 0 or the minor part is
                        // above 50: "0.51" breaks out and goes on, while "0.50" makes the whole
                        // load return false. A version with only one part would fail on
                        // version[1].
                        if (System.Convert.ToInt32(version[0]) > 0 || System.Convert.ToInt32(version[1]) > 50)
                            break;
                        else
                            return false;
                    }
                    reader.Read();
                }

                // MoveToContent also skips a processing instruction left by the break above, so
                // the checks below see the next element.
                reader.MoveToContent();
                // The root tag only chooses the presentation mode. Its children are read on the
                // following passes of the outer loop.
                if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "worksheet")
                {
                    context.Mode = PresentationMode.Worksheet;
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "document")
                {
                    context.Mode = PresentationMode.Document;
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("settings", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The settings element's dpi attribute sets ctrlSize; with no attribute the
                    // default 96 gives a factor of 1.
                    int dpi = 96;
                    string dpiValue = reader.GetAttribute("dpi");
                    if (!string.IsNullOrEmpty(dpiValue))
                        int.TryParse(dpiValue, out dpi);

                    // Example: dpi="120" gives ctrlSize 0.8, so a stored left of 150 becomes 120
                    // before it is snapped to the grid.
                    ctrlSize = 96.0f / dpi;

                    // Walks the settings subtree, keeping the name of the last element seen so
                    // that text nodes can be routed to the field they belong to.
                    while (reader.Read())
                    {
                        reader.MoveToContent();
                        if (reader.NodeType == XmlNodeType.Element)
                            name = reader.Name;
                        else if (reader.NodeType == XmlNodeType.EndElement
                            && reader.Name.Equals("settings", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A dependency-only parse stops at the end of settings and returns
                            // success without reading any regions.
                            if (context.RequestType == FileRequestType.ParseDependencies)
                                return true;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Text)
                        {
                            // Values are ORed in: editable "false" adds Protected and
                            // EditingRestricted, while "true" adds None and leaves the existing
                            // flags unchanged.
                            if (name.Equals("editable", StringComparison.InvariantCultureIgnoreCase))
                                context.worksheetStatus |= Convert.ToBoolean(reader.Value) ?
                                    DocumentStatusValue.None :
                                    DocumentStatusValue.Protected | DocumentStatusValue.EditingRestricted;
                            else if (name.Equals("shortcut", StringComparison.InvariantCultureIgnoreCase))
                                context.Shortcut = reader.Value;
                            else if (name.Equals("home", StringComparison.InvariantCultureIgnoreCase))
                                context.homeFile = reader.Value;
                            else if (name.Equals("back", StringComparison.InvariantCultureIgnoreCase))
                                context.backFile = reader.Value;
                        }

                        // The identity, metadata, calculation and pageModel blocks each have their
                        // own inner loop that stops at their end tag, so their children are not
                        // seen by the text dispatch above.
                        if (name == "identity" && reader.NodeType == XmlNodeType.Element)
                        {
                            while (reader.Read())
                            {
                                reader.MoveToContent();
                                if (reader.NodeType == XmlNodeType.Element)
                                    name = reader.Name;
                                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "identity")
                                    break;

                                if (reader.NodeType != XmlNodeType.Text)
                                    continue;

                                // The Guid and Int32 conversions throw on malformed text; an
                                // XmlException would reach ReadWorksheet, but these format errors
                                // are not caught there.
                                if (name == "id")
                                    context.Id = new Guid(reader.Value);
                                else if (name == "revision")
                                    context.Revision = Convert.ToInt32(reader.Value);
                            }
                        }
                        else if (name == "metadata" && reader.NodeType == XmlNodeType.Element)
                        {
                            // Each metadata block gives one WorksheetInfo keyed by its language;
                            // with no lang attribute it is filed under "ENG".
                            string lang = reader.GetAttribute("lang");
                            if (string.IsNullOrEmpty(lang))
                                lang = "ENG".ToLower();
                            WorksheetInfo wsInfo = new WorksheetInfo(lang.ToUpper());
                            while (reader.Read())
                            {
                                reader.MoveToContent();
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    name = reader.Name;
                                }
                                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("metadata", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    break;
                                }

                                if (reader.NodeType != XmlNodeType.Text)
                                {
                                    continue;
                                }

                                if (name == "title")
                                    wsInfo.Title = reader.Value;
                                else if (name == "author")
                                    wsInfo.Author = reader.Value;
                                else if (name == "translator")
                                    wsInfo.Translator = reader.Value;
                                else if (name == "description")
                                    wsInfo.Description = reader.Value;
                                else if (name == "company")
                                    wsInfo.Company = reader.Value;
                                else if (name == "keywords")
                                    wsInfo.Keywords = reader.Value;
                            }
                            // Dictionary.Add throws if two metadata blocks use the same language
                            // abbreviation.
                            context.MetaData.Add(wsInfo.LanguageAbbr, wsInfo);
                        }
                        else if (name == "calculation" && reader.NodeType == XmlNodeType.Element)
                        {
                            // Reads numeric display options into parsingContext; a functions
                            // element and its text are skipped.
                            while (reader.Read())
                            {
                                reader.MoveToContent();
                                if (reader.NodeType == XmlNodeType.Element)
                                    name = reader.Name;
                                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "calculation")
                                    break;

                                if (reader.NodeType != XmlNodeType.Text || name == "functions")
                                    continue;

                                // Text is matched by the last element name, so each value must be
                                // a direct text child of its own element, for example
                                // <precision>3</precision> sets DecimalPlaces to 3. The
                                // roundingMode value is cast straight to MidpointRounding.
                                if (name == "precision")
                                    parsingContext.DecimalPlaces = Convert.ToInt32(reader.Value);
                                else if (name == "exponentialThreshold")
                                    parsingContext.ExponentialThreshold = Convert.ToInt32(reader.Value);
                                else if (name == "trailingZeros")
                                    parsingContext.TrailingZeros = Convert.ToBoolean(reader.Value);
                                else if (name == "significantDigitsMode")
                                    parsingContext.SignificantDigitsMode = Convert.ToBoolean(reader.Value);
                                else if (name == "roundingMode")
                                    parsingContext.Rounding = (MidpointRounding) Convert.ToInt32(reader.Value);
                                else if (name == "approximateEqualAccuracy")
                                    parsingContext.ApproximateEqualAccuracy = Convert.ToInt32(reader.Value);
                                else if (name == "fractions")
                                {
                                    // Only the three spellings below change FractionType; any
                                    // other value leaves the current setting as it was.
                                    switch (reader.Value)
                                    {
                                        case "decimal":
                                            parsingContext.FractionType = FractionsType.Decimal;
                                            break;
                                        case "fraction":
                                            parsingContext.FractionType = FractionsType.Fraction;
                                            break;
                                        case "auto":
                                            parsingContext.FractionType = FractionsType.Auto;
                                            break;
                                    }
                                }
                            }
                        }
                        else if (string.Equals(name, "pageModel", StringComparison.OrdinalIgnoreCase) && reader.NodeType == XmlNodeType.Element)
                        {
                            // With no viewMode attribute, the older active flag picks the mode:
                            // active (true by default) gives WorksheetAndPageModel, and false
                            // gives WorksheetOnly.
                            bool active = true;
                            if (!string.IsNullOrEmpty(reader.GetAttribute("active")))
                                Boolean.TryParse(reader.GetAttribute("active"), out active);
                            int mode;
                            if (!string.IsNullOrEmpty(reader.GetAttribute("viewMode")))
                                int.TryParse(reader.GetAttribute("viewMode"), out mode);
                            else
                                mode = (int)(active ? PageModelViewMode.WorksheetAndPageModel : PageModelViewMode.WorksheetOnly);

                            context.PageModel.Mode = (PageModelViewMode)mode;

                            // Each print flag has its own default when the attribute is missing:
                            // grid off, areas on, simple equals off, background images on.
                            bool printGrid = false;
                            if (!string.IsNullOrEmpty(reader.GetAttribute("printGrid")))
                                printGrid = Convert.ToBoolean(reader.GetAttribute("printGrid"));
                            context.PageModel.PrintGrid = printGrid;

                            bool printAreas = true;
                            if (!string.IsNullOrEmpty(reader.GetAttribute("printAreas")))
                                printAreas = Convert.ToBoolean(reader.GetAttribute("printAreas"));
                            context.PageModel.PrintAreas = printAreas;

                            bool simpleEqualsOnly = false;
                            if (!string.IsNullOrEmpty(reader.GetAttribute("simpleEqualsOnly")))
                                simpleEqualsOnly = Convert.ToBoolean(reader.GetAttribute("simpleEqualsOnly"));
                            context.PageModel.SimpleEqualsOnly = simpleEqualsOnly;

                            bool printBgImages = true;
                            if (!string.IsNullOrEmpty(reader.GetAttribute("printBackgroundImages")))
                                printBgImages = Convert.ToBoolean(reader.GetAttribute("printBackgroundImages"));
                            context.PageModel.PrintBackgroundImages = printBgImages;

                            // The loop reads the children of pageModel (paper, margins, header,
                            // footer and background images) and acts only on element nodes.
                            while (reader.Read())
                            {
                                reader.MoveToContent();
                                if (reader.NodeType == XmlNodeType.Element)
                                    name = reader.Name;
                                else if (reader.NodeType == XmlNodeType.EndElement && string.Equals(reader.Name, "pageModel", StringComparison.InvariantCultureIgnoreCase))
                                    break;

                                if (reader.NodeType != XmlNodeType.Element)
                                    continue;

                                // Paper id, orientation (parsed without regard to case) and size
                                // come from attributes that must all be present; a missing one
                                // makes the conversion or Enum.Parse throw.
                                if (name.Equals("paper", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    context.PageModel.PaperId = Convert.ToInt32(reader.GetAttribute("id"));
                                    context.PageModel.Orientation =
                                        (PageOrientation)Enum.Parse(typeof(PageOrientation), reader.GetAttribute("orientation"), true);
                                    context.PageModel.Size = new Size(
                                        Convert.ToInt32(reader.GetAttribute("width")),
                                        Convert.ToInt32(reader.GetAttribute("height")));
                                }
                                else if (name.Equals("margins", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    context.PageModel.Margins.Left = Convert.ToInt32(reader.GetAttribute("left"));
                                    context.PageModel.Margins.Right = Convert.ToInt32(reader.GetAttribute("right"));
                                    context.PageModel.Margins.Top = Convert.ToInt32(reader.GetAttribute("top"));
                                    context.PageModel.Margins.Bottom = Convert.ToInt32(reader.GetAttribute("bottom"));
                                }
                                else if (name.Equals("header", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A missing alignment or color keeps the current header's
                                    // value, and the element's text becomes the header text.
                                    TextAlignment alignment;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("alignment")))
                                        alignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), reader.GetAttribute("alignment"), true);
                                    else
                                        alignment = context.PageModel.Header.Alignment;
                                    Color color;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("color")))
                                        color = Color.FromArgb(Graphics.WebColorToColor(reader.GetAttribute("color")));
                                    else
                                        color = context.PageModel.Header.Color;
                                    // ReadElementContentAsString consumes the whole header
                                    // element, so the reader moves past its end tag.
                                    context.PageModel.Header = new RunningTitle(reader.ReadElementContentAsString(), color, alignment);
                                }
                                else if (name.Equals("footer", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    TextAlignment alignment;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("alignment")))
                                        alignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), reader.GetAttribute("alignment"), true);
                                    else
                                        alignment = context.PageModel.Footer.Alignment;
                                    Color color;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("color")))
                                        color = Color.FromArgb(Graphics.WebColorToColor(reader.GetAttribute("color")));
                                    else
                                        color = context.PageModel.Footer.Color;
                                    context.PageModel.Footer = new RunningTitle(reader.ReadElementContentAsString(), color, alignment);
                                }
                                else if (name.Equals("image", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The size attribute matches fit, stretch and fill regardless
                                    // of case; other values keep Fit.
                                    BackgroundImageSize size = BackgroundImageSize.Fit;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("size")))
                                    {
                                        switch (reader.GetAttribute("size").ToLower())
                                        {
                                            case "fit":
                                                size = BackgroundImageSize.Fit;
                                                break;
                                            case "stretch":
                                                size = BackgroundImageSize.Stretch;
                                                break;
                                            case "fill":
                                                size = BackgroundImageSize.Fill;
                                                break;
                                        }
                                    }
                                    // Page numbers are 1-based in the file and are passed 0-based:
                                    // page="3" passes 2, while an absent page keeps -1 and passes
                                    // -2.
                                    int pageIndex = -1;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("page")))
                                        pageIndex = Int16.Parse(reader.GetAttribute("page"));

                                    bool fullPage = false;
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("fullPage")))
                                        fullPage = Boolean.Parse(reader.GetAttribute("fullPage"));
                                    // ReadImage consumes the image element's base64 content, so it
                                    // must run after all of the image's attributes have been read.
                                    IBitmap img = ReadImage(reader);
                                    context.PagesOptions.SetBackground(img, pageIndex - 1, size, fullPage);
                                }
                            }
                        }
                        else if (name == "dependencies" || name == "dependences")
                        {
                            // Both spellings of the dependencies element are accepted, and the
                            // end-tag check below matches both.
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                bool suppressPrompt = false;
                                while (reader.Read())
                                {
                                    reader.MoveToContent();
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        if (reader.Name.ToLower() == "assembly")
                                        {
                                            AssemblyInfo ai = new AssemblyInfo(reader.GetAttribute("name"), new Version(reader.GetAttribute("version")), new Guid(reader.GetAttribute("guid")));
                                            // The assembly whose public Guid matches the host
                                            // application gives the file's format version, which
                                            // later drives version-dependent parsing in the region
                                            // reader.
                                            if (ai.PublicGuid == GlobalProfile.Info.PublicGuid)
                                            {
                                                parsingContext.Version = ai.Version;
                                                // The supported-version check runs only when the
                                                // host's own major version is above 0. On an
                                                // unsupported file the user may cancel, which stops
                                                // the load.
                                                if (GlobalProfile.Info.Version.Major > 0)
                                                {
                                                    if (!GlobalProfile.Info.IsSupportedVersion(ai.Version))
                                                    {
                                                        context.RaiseError(string.Format(GeneralException.GetErrorText(context.SessionProfile, Errors.UnsupportedWorksheetType), Path.GetFileName(context.FileName), ai.Title, ai.Version.ToString()));
                                                        if (context.Cancel)
                                                            return false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Every other assembly is recorded as a dependency.
                                                // The flag is set when its plugin is missing,
                                                // disabled or of an unsupported version, which means
                                                // plugins must be requested.
                                                PluginInfo pi;
                                                if (PluginsManager.IsPluginInstalled(ai.PublicGuid, out pi) && pi.Enabled)
                                                {
                                                    if (!pi.Info.IsSupportedVersion(ai.Version))
                                                        suppressPrompt = true;
                                                }
                                                else
                                                    suppressPrompt = true;

                                                context.AddDependency(ai);
                                            }
                                        }
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && (reader.Name.ToLower() == "dependencies" || reader.Name.ToLower() == "dependences"))
                                        break;
                                }
                                // Plugins are requested once, after all assemblies are collected,
                                // and never during a dependency-only parse.
                                if (suppressPrompt && context.RequestType != FileRequestType.ParseDependencies)
                                {
                                    context.RequestPlugins();
                                    // Clearing the cache makes CustomRegionPlugins rebuild its
                                    // map, so plugins that were just installed or enabled take
                                    // part in reading the regions.
                                    customRegionPlugins = null;

                                    if (context.Cancel)
                                        return false;

                                    // After the request, each dependency that is still unmet is
                                    // handed to parsingContext; satisfied ones are skipped with
                                    // continue.
                                    foreach (AssemblyInfo ai in context.Dependencies)
                                    {
                                        PluginInfo pi;
                                        if (PluginsManager.IsPluginInstalled(ai.PublicGuid, out pi) && pi.Enabled)
                                        {
                                            if (pi.Info.IsSupportedVersion(ai.Version))
                                                continue;
                                        }
                                        parsingContext.AddDependency(ai);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "regions")
                {
                    // The type attribute chooses the header, footer or content list; anything
                    // else, including a missing attribute, means content.
                    ContentPlacement placement;
                    switch (reader.GetAttribute("type"))
                    {
                        case "header":
                            placement = ContentPlacement.Header;
                            break;
                        case "footer":
                            placement = ContentPlacement.Footer;
                            break;
                        default:
                            placement = ContentPlacement.Content;
                            break;
                    }
                    // A start or count that is missing or does not parse becomes -1 and is passed
                    // to RegionsList as it is.
                    int start;
                    if (!Int32.TryParse(reader.GetAttribute("start"), out start))
                        start = -1;
                    int count;
                    if (!Int32.TryParse(reader.GetAttribute("count"), out count))
                        count = -1;

                    lastList = new RegionsList(placement, start, count);
                    regionsLists.Add(lastList);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "region")
                {
                    // The inner reader handles this region and every later one up to </regions>;
                    // its false result (cancel inside a nested read) ends the load.
                    if (!ReadRegionsOneByOne(reader, lastList, context, parsingContext, fromStartArea, false))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads consecutive region elements into regionsList until &lt;/regions&gt; or the end of
        /// input. Each region's first non-metadata child chooses how it is built: an area
        /// separator, a plugin region, or a MissingRegion that keeps the raw XML. Later children
        /// feed the region that was already built. It returns true at a terminator area when
        /// fromStartArea is set, which ends the nested read begun by the matching start area.
        /// </summary>
        public bool ReadRegionsOneByOne(XmlReader reader,
            RegionsList regionsList, FileContext context, FileParsingContext parsingContext, bool fromStartArea, bool isChildren)
        {
            RegionBase lastRegion = null;
            RegionBase currentRegion = null;

            // True only for file versions strictly between 0.99.7769.0 and 0.99.7786 with any
            // revision; the flag is passed to ReadMath as skipEncoding.
            bool _isMath = parsingContext.Version > new Version(0, 99, 7769, 0) && parsingContext.Version < new Version(0, 99, 7786, int.MaxValue);

            bool firstRegion;
            // Counter for child regions without an id: with isChildren set they get "0", "1", and
            // so on in order within this call.
            int missingRegionId = 0;
            // The do-while handles the node the reader is already on first, because the caller
            // hands over control positioned on a region element.
            do
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "regions")
                    break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "region")
                {
                    // Reset for each region; it becomes true once the first content child has
                    // created the region, so later children go into lastRegion instead of making
                    // new regions.
                    firstRegion = false;
                    int x;
                    int y;
                    int color;
                    int bgcolor;
                    int width;
                    int height;
                    string id_Value = null;
                    bool border = false;

                    // meta data
                    List<RegionBase.RegionMetaData> metadata = new List<RegionBase.RegionMetaData>();

                    #region Attributes
                    //mandatory attributes
                    x = GlobalProfile.SnapToGrid(Convert.ToInt32(reader.GetAttribute("left")) * ctrlSize, regionsList.Placement);
                    // Both coordinates are scaled by ctrlSize and snapped to the grid of the
                    // list's placement. The left and top attributes are required: with either
                    // missing, Convert.ToInt32(null) gives 0.
                    y = GlobalProfile.SnapToGrid(Convert.ToInt32(reader.GetAttribute("top")) * ctrlSize, regionsList.Placement);

                    //optional attributes
                    string tmpString;
                    // Only child regions get generated ids. A top-level region without an id keeps
                    // whatever id its constructor gives it.
                    if (!string.IsNullOrEmpty(reader.GetAttribute("id")))
                        id_Value = reader.GetAttribute("id");
                    else if (isChildren)
                        id_Value = (missingRegionId++).ToString();

                    if (!string.IsNullOrEmpty(reader.GetAttribute("color")))
                        color = Graphics.WebColorToColor(reader.GetAttribute("color"));
                    else
                        color = TalviMexColors.RegularText.ToArgb();
                    // Width and height are scaled and rounded; for example 100 at ctrlSize 0.8
                    // gives 80. A missing attribute gives 9, which is not scaled.
                    if (!string.IsNullOrEmpty(reader.GetAttribute("width")))
                        width = (int)Math.Round(Convert.ToInt32(reader.GetAttribute("width")) * ctrlSize);
                    else
                        width = 9;
                    if (!string.IsNullOrEmpty(reader.GetAttribute("height")))
                        height = (int)Math.Round(Convert.ToInt32(reader.GetAttribute("height")) * ctrlSize);
                    else
                        height = 9;

                    // The hyphenated attribute wins over the bgColor form. When neither is
                    // present, the theme background is used.
                    string background_color = reader.GetAttribute("background-color");
                    if (background_color != null)
                        bgcolor = Graphics.WebColorToColor(background_color);
                    else
                    {
                        background_color = reader.GetAttribute("bgColor");
                        if (background_color != null)
                            bgcolor = Graphics.WebColorToColor(background_color);
                        else
                            bgcolor = TalviMexColors.Background.ToArgb();
                    }

                    tmpString = reader.GetAttribute("border");
                    if (!string.IsNullOrEmpty(tmpString))
                        border = Convert.ToBoolean(tmpString);

                    int fontSize;
                    string fs = reader.GetAttribute("font-size");
                    // The stored value uses the standard decimal symbol, which is replaced with
                    // the system symbol before Convert.ToInt16 parses it under the current
                    // culture.
                    if (fs != null)
                        fontSize = Convert.ToInt16(fs.Replace(GlobalProfile.DecimalSymbolStandard, GlobalProfile.DecimalSymbolSystem));
                    else
                    {
                        fs = reader.GetAttribute("fontSize");
                        if (fs != null)
                            fontSize = Convert.ToInt16(fs.Replace(GlobalProfile.DecimalSymbolStandard, GlobalProfile.DecimalSymbolSystem));
                        else
                            fontSize = context.SessionProfile.Drawing.FontSize;
                    }

                    bool showInputData;
                    string sID = reader.GetAttribute("showInputData");
                    // Without the attribute, input data is shown. isBreakable defaults to false
                    // here, but this default can change to true further down.
                    if (sID != null)
                        showInputData = Convert.ToBoolean(sID);
                    else
                        showInputData = true;

                    bool isBreakable;
                    string isb = reader.GetAttribute("isBreakable");
                    if (isb != null)
                        isBreakable = Convert.ToBoolean(isb);
                    else
                        isBreakable = false;

                    // A self-closing region has no content to say what it is, so a MissingRegion
                    // keeps its layout and the raw attribute strings for fontSize, showInputData
                    // and isBreakable.
                    if (reader.IsEmptyElement)
                    {
                        MissingRegion mr = new MissingRegion(context.SessionProfile);
                        mr.Border = border;
                        mr.Size = new Size(width, height);
                        mr.Location = new Point(x, y);
                        mr.FontHeight = fontSize;
                        mr.MetaData = metadata;

                        if (!string.IsNullOrEmpty(id_Value))
                            mr.Id = id_Value;
                        mr.ResetColors(Color.FromArgb(color), Color.FromArgb(bgcolor));
                        if (fs != null)
                            mr.Attributes.Add("fontSize", fs);
                        if (sID != null)
                            mr.Attributes.Add("showInputData", sID);
                        if (isb != null)
                            mr.Attributes.Add("isBreakable", isb);

                        lastRegion = mr;

                        regionsList.Push(mr);
                        // continue in a do-while jumps to the reader.Read() condition, which moves
                        // on to the next node.
                        continue;
                    }
                    #endregion

                    // Reads the region's children until </region>: metadata values, an area
                    // separator, or content elements.
                    while (reader.Read())
                    {
                        reader.MoveToContent();
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "region")
                        {
                            // Finishing a translatable region is done at its end tag, after all of
                            // its children have been given to it.
                            if (lastRegion != null && lastRegion is RegionTranslatable)
                                (lastRegion as RegionTranslatable).SetCurrentValue();// seems to be the end of the region
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "metadata")
                        {
                            // Metadata values are collected into the list that is assigned to the
                            // region when it is created. A metadata block after the content
                            // element is added to that same list object.
                            while (reader.Read())
                            {
                                reader.MoveToContent();
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "metadata")
                                    break;

                                if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "value")
                                {
                                    RegionBase.RegionMetaData rmd = new RegionBase.RegionMetaData
                                    {
                                        Language = reader.GetAttribute("lang"),
                                        Name = reader.GetAttribute("name")
                                    };

                                    // An empty value element has no text node, so Value stays
                                    // unset. Otherwise the reader steps onto the text node to take
                                    // its value.
                                    if (!reader.IsEmptyElement)
                                    {
                                        reader.Read();
                                        reader.MoveToContent();
                                        rmd.Value = reader.Value;
                                    }
                                    metadata.Add(rmd);
                                }
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "area")
                        {
                            // An area child turns the region into a separator object taken from
                            // the region registered under the tag "area"; without such a
                            // registration the element is ignored.
                            if (Worksheet.TryGetRegionByTagName(context.SessionProfile, "area", out currentRegion) &&
                                currentRegion is ISeparatorObject)
                            {
                                ISeparatorObject object_Area = currentRegion as ISeparatorObject;

                                if (!string.IsNullOrEmpty(id_Value))
                                    currentRegion.Id = id_Value;

                                currentRegion.ResetColors(Color.FromArgb(color), Color.FromArgb(bgcolor));
                                currentRegion.FontHeight = fontSize;
                                // Separators span the full worksheet width at a fixed height of 17
                                // and are placed at x 0; the stored left and width are ignored.
                                currentRegion.Size = new Size(context.WorksheetSize.Width, 17);
                                currentRegion.Border = border;
                                object_Area.Single = false;

                                bool _protected = false;
                                string singleValue = reader.GetAttribute("single");
                                string terminatorValue = reader.GetAttribute("terminator");
                                string collapsedValue = reader.GetAttribute("collapsed");
                                if (string.IsNullOrEmpty(collapsedValue))
                                    collapsedValue = reader.GetAttribute("is-collapsed");

                                // An area with none of the single, terminator or collapsed
                                // attributes is read as a single collapsed area that is not a
                                // terminator.
                                if (singleValue == null && terminatorValue == null && collapsedValue == null)
                                {
                                    singleValue = "true";
                                    collapsedValue = "true";
                                    terminatorValue = "false";
                                }

                                // Three kinds of area are read: a single collapsed area (label
                                // only), a start area (label, evaluate, protected, collapsed,
                                // Top), and a terminator, which has none of these set.
                                if (singleValue == "true")
                                {
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("name")))
                                        object_Area.Label = reader.GetAttribute("name");
                                    object_Area.Collapse(true);
                                    object_Area.Single = true;
                                }
                                else if (terminatorValue != "true")
                                {
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("name")))
                                        object_Area.Label = reader.GetAttribute("name");
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("evaluate")))
                                        object_Area.Evaluable = Convert.ToBoolean(reader.GetAttribute("evaluate"));
                                    if (!string.IsNullOrEmpty(reader.GetAttribute("protected")))
                                        _protected = Convert.ToBoolean(reader.GetAttribute("protected"));
                                    bool isCollapsed = false;
                                    if (!string.IsNullOrEmpty(collapsedValue))
                                        isCollapsed = Convert.ToBoolean(collapsedValue);
                                    object_Area.Collapse(isCollapsed);
                                    object_Area.Top = true;
                                }
                                // The area is pushed before any nested regions are read, so it
                                // comes before its contents in regionsList.
                                currentRegion.Location = new Point(0, y);
                                currentRegion.MetaData = metadata;
                                regionsList.Push(currentRegion);
                                lastRegion = currentRegion;
                                //setting Separator
                                if (singleValue != "true")
                                {
                                    // At a terminator, a nested read started by a start area
                                    // returns here. In a top-level read the terminator is only
                                    // pushed and invalidated.
                                    if (terminatorValue == "true")
                                    {
                                        currentRegion.Invalidate();
                                        if (fromStartArea)
                                            return true;
                                    }
                                    else
                                    {
                                        // Titles are read first, leaving the reader at the area's
                                        // end tag. The nested read then moves forward to the next
                                        // region elements and stops at the matching terminator.
                                        RetrieveAreaTitles(reader, object_Area, parsingContext, reader.Name, context);
                                        if (!_protected)
                                        {
                                            if (!ReadRegionsOneByOne(reader, regionsList, context, parsingContext, true, false))
                                                return false;
                                        }
                                        else
                                        {
                                            // A protected area holds its contents as base64 text:
                                            // an archive whose first entry's file name becomes the
                                            // area's Password and whose data is an XML stream of
                                            // regions.
                                            reader.Read();
                                            byte[] b1 = Convert.FromBase64String(reader.Value);
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                ms.Write(b1, 0, b1.Length);
                                                ms.Flush();
                                                ms.Position = 0;

                                                using (Archiver zip = Archiver.Open(ms, FileAccess.Read))
                                                {
                                                    // Only the first central-directory entry is used; an
                                                    // empty archive would make the [0] index throw.
                                                    Archiver.FileEntry fe = zip.ReadCentralDir()[0];
                                                    object_Area.Password = fe.FileName;
                                                    using (MemoryStream ms1 = zip.ExtractFile(fe))
                                                    {
                                                        ms1.Flush();
                                                        ms1.Position = 0;
                                                        // The extracted XML is read by a separate reader
                                                        // into the same regionsList, with fromStartArea set
                                                        // so its terminator ends that nested read.
                                                        using (XmlReader _reader = XmlReader.Create(ms1))
                                                        {
                                                            if (!ReadRegionsOneByOne(_reader, regionsList, context, parsingContext, true, false))
                                                                return false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                    RetrieveAreaTitles(reader, object_Area, parsingContext, reader.Name, context);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Properties are taken from the element's attributes before the region
                            // reads its content, since RegionFromXml moves the reader.
                            string tagName = reader.Name;
                            PropertiesReader currentNode = new PropertiesReader(reader);

                            IPluginCustomRegion regionPlugin;
                            if (CustomRegionPlugins.TryGetValue(tagName, out regionPlugin))
                            {
                                // The first content element creates and places the region. Any
                                // later sibling elements in the same region are added to
                                // lastRegion through RegionFromXml.
                                if (!firstRegion)
                                {
                                    currentRegion = regionPlugin.CreateNew(context.SessionProfile);

                                    if (!string.IsNullOrEmpty(id_Value))
                                        currentRegion.Id = id_Value;
                                    currentRegion.Border = border;
                                    currentRegion.Size = new Size(width, height);
                                    currentRegion.Location = new Point(x, y);
                                    currentRegion.ResetColors(Color.FromArgb(color), Color.FromArgb(bgcolor));
                                    currentRegion.FontHeight = fontSize;
                                    currentRegion.MetaData = metadata;

                                    string eval;
                                    // evaluate is applied only to regions that implement
                                    // IEvaluable, and only when the element carries the attribute.
                                    if (currentRegion is IEvaluable && currentNode.TryGetValue("evaluate", out eval))
                                        (currentRegion as IEvaluable).Evaluable = Convert.ToBoolean(eval);
                                    
                                    RegionEvaluable evalRegion = currentRegion as RegionEvaluable;

                                    // Evaluable regions also read their properties, descriptions
                                    // and math; other plugin regions read only their content text.
                                    if (evalRegion != null)
                                        MathRegionFromXml(tagName, false, _isMath, evalRegion, reader, currentNode, context, parsingContext);
                                    else
                                        RegionFromXml(tagName, false, currentRegion, reader, currentNode, context, parsingContext);
                                    
                                    if (currentRegion is IRegionWithInputData)
                                        (currentRegion as IRegionWithInputData).InputDataVisibility = showInputData;
                                    
                                    if (currentRegion is IRegionWithLineBreaks)
                                    {
                                        // Without an explicit isBreakable attribute, line breaks
                                        // are allowed in Document mode or for files newer than
                                        // 0.99.7610 with any revision; older worksheets keep
                                        // false.
                                        if (isb == null && (context.Mode == PresentationMode.Document ||
                                            parsingContext.Version > new Version(0, 99, 7610, int.MaxValue)))
                                        {
                                            isBreakable = true;
                                        }
                                        (currentRegion as IRegionWithLineBreaks).IsBreakable = isBreakable;
                                    }

                                    regionsList.Push(currentRegion);

                                    // Only translatable plugin regions become lastRegion, so only
                                    // those get SetCurrentValue at </region> and receive later
                                    // sibling elements.
                                    if (currentRegion is RegionTranslatable)
                                        lastRegion = currentRegion;
                                }
                                else
                                {
                                    currentRegion = lastRegion;
                                    RegionFromXml(tagName, false, currentRegion, reader, currentNode, context, parsingContext);
                                }
                            }
                            else
                            {
                                // An unknown tag becomes a MissingRegion. Passing true for
                                // fullContent keeps the element's inner XML word for word,
                                // together with the raw attribute strings.
                                if (!firstRegion)
                                {
                                    currentRegion = new MissingRegion(context.SessionProfile);
                                    currentRegion.Border = border;
                                    currentRegion.Size = new Size(width, height);
                                    currentRegion.Location = new Point(x, y);
                                    currentRegion.FontHeight = fontSize;
                                    currentRegion.MetaData = metadata;

                                    if (!string.IsNullOrEmpty(id_Value))
                                        currentRegion.Id = id_Value;
                                    currentRegion.ResetColors(Color.FromArgb(color), Color.FromArgb(bgcolor));
                                    if (fs != null)
                                        ((MissingRegion)currentRegion).Attributes.Add("fontSize", fs);
                                    if (sID != null)
                                        ((MissingRegion)currentRegion).Attributes.Add("showInputData", sID);
                                    if (isb != null)
                                        ((MissingRegion)currentRegion).Attributes.Add("isBreakable", isb);

                                    RegionFromXml(tagName, true, currentRegion, reader, currentNode, context, parsingContext);
                                    lastRegion = currentRegion;

                                    regionsList.Push(currentRegion);
                                }
                                else
                                {
                                    currentRegion = lastRegion;
                                    // Later elements of a missing region are also kept word for
                                    // word, while a plugin region receives them in the filtered
                                    // form.
                                    RegionFromXml(tagName, currentRegion is MissingRegion, currentRegion, reader, currentNode, context, parsingContext);
                                }
                            }
                            // Set after the first content element whatever its kind, so every
                            // following element in this region goes to lastRegion.
                            firstRegion = true;
                        }
                    }
                }
            } while (reader.Read());

            return true;
        }

        /// <summary>
        /// Serializes the node under the reader, with its subtree, into an invariant-culture
        /// string, writing each node type back out. The reader is left on the first node after the
        /// subtree; a reader that is not in the Interactive state gives an empty result.
        /// </summary>
        private StringWriter ReadOuterXml(XmlReader reader)
        {
            StringWriter implStringWriter = new StringWriter(CultureInfo.InvariantCulture);
            if (reader.ReadState != ReadState.Interactive)
            {
                return implStringWriter;
            }
            char[] buffer = null;
            using (XmlWriter writer = new XmlTextWriter(implStringWriter))
            {
                bool flag = reader.CanReadValueChunk;
                // Depth of the starting node; the loop keeps going while nodes are deeper, or at
                // the same depth and an end tag. For example, starting on <a> at depth 2 of
                // <a><b/></a><c/>, it writes <a>, <b/>, </a> and stops on <c/>.
                int num = (reader.NodeType == XmlNodeType.None) ? -1 : reader.Depth;
                do
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Elements are written again with their prefix but an empty namespace,
                            // and their attributes are copied over; an empty element is closed at
                            // once because no end-tag node follows it.
                            writer.WriteStartElement(reader.Prefix, reader.LocalName, string.Empty);
                            writer.WriteAttributes(reader, false);
                            if (reader.IsEmptyElement)
                            {
                                writer.WriteEndElement();
                            }
                            break;

                        case XmlNodeType.Text:
                            if (!flag)
                            {
                                writer.WriteString(reader.Value);
                            }
                            else
                            {
                                // When the reader supports chunked values, long text is copied in
                                // 1024-character pieces through one buffer kept for the whole
                                // call.
                                if (buffer == null)
                                {
                                    buffer = new char[0x400];
                                }
                                int count;
                                while ((count = reader.ReadValueChunk(buffer, 0, 0x400)) > 0)
                                {
                                    writer.WriteChars(buffer, 0, count);
                                }
                            }
                            break;

                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                            writer.WriteWhitespace(reader.Value);
                            break;

                        case XmlNodeType.CDATA:
                            writer.WriteCData(reader.Value);
                            break;

                        case XmlNodeType.EntityReference:
                            writer.WriteEntityRef(reader.Name);
                            break;

                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.ProcessingInstruction:
                            writer.WriteProcessingInstruction(reader.Name, reader.Value);
                            break;

                        case XmlNodeType.DocumentType:
                            writer.WriteDocType(reader.Name, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
                            break;

                        case XmlNodeType.Comment:
                            writer.WriteComment(reader.Value);
                            break;

                        case XmlNodeType.EndElement:
                            writer.WriteFullEndElement();
                            break;
                    }
                }
                while (reader.Read() && ((num < reader.Depth) || ((num == reader.Depth) && (reader.NodeType == XmlNodeType.EndElement))));
            }
            return implStringWriter;
        }

        /// <summary>
        /// The order is needed: properties, then the content text that stops at e, input or
        /// description, then the description elements, and last the math, which ReadMath reads from
        /// wherever the reader was left.
        /// </summary>
        private void MathRegionFromXml(string tagName, bool fullContent, bool skipEncoding, RegionEvaluable region, XmlReader reader,
            PropertiesReader properties, FileContext context, FileParsingContext parsingContext)
        {
            region.ReadXmlProperties(properties);
            RegionFromXml(tagName, fullContent, region, reader, properties, context, parsingContext);
            RetrieveEvaluableDescriptions(reader, region, parsingContext, context);
            region.ReadMath(reader, tagName, skipEncoding, context.RequestType, parsingContext);
        }

        /// <summary>
        /// Gathers the inner XML of the element named tagName into text and passes it to
        /// region.FromXml through a StorageReader. With fullContent, every child is kept. Otherwise
        /// reading stops at the first e, input, description or attribute-less regions child, which
        /// later steps handle. A null region still has its content consumed.
        /// </summary>
        private void RegionFromXml(string tagName, bool fullContent, RegionBase region, XmlReader reader,
            PropertiesReader properties, FileContext context, FileParsingContext parsingContext)
        {
            reader.MoveToContent();
            StringBuilder text = new StringBuilder();
            // A self-closing element stays put, so the loop below sees it as its own end and
            // gathers nothing.
            if (!reader.IsEmptyElement)
                reader.Read();
            while (!reader.EOF)
            {
                reader.MoveToContent();
                // The stop test compares the node name only, so a nested element with the same tag
                // name that is empty or ends would also stop the gathering.
                if (reader.Name == tagName && (reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement))
                    break;
                if (fullContent)
                {
                    text.Append(ReadOuterXml(reader).ToString());
                    // After ReadOuterXml the reader may rest on whitespace that MoveToContent
                    // would skip, so it is appended here to keep the spacing between children.
                    if (reader.NodeType == XmlNodeType.Whitespace)
                        text.Append(reader.Value);
                }
                else
                {
                    // A regions child that has attributes is gathered as text; only one without
                    // attributes is left for child-region reading below.
                    if (reader.NodeType == XmlNodeType.Element &&
                        (reader.Name == "e" || reader.Name == "input" ||
                        reader.Name == "description" ||
                        (reader.Name == "regions" && !reader.HasAttributes)))// take only regions without tooltip
                        break;
                    text.AppendLine(ReadOuterXml(reader).ToString());
                }
            }

            if (region != null)
            {
                StorageReader storage = new StorageReader(properties, tagName, text);

                // Exceptions thrown by the region's own parser are swallowed, so a bad region
                // keeps whatever state it had and loading goes on.
                try
                {
                    region.FromXml(storage, parsingContext);
                }
                catch { }

                // Container regions read their children through the region reader with isChildren
                // set, so children without an id get sequential ids.
                if (region is IRegionsContainer && reader.Name == "regions")
                {
                    ChildrenRegionsList childList = region.Children;
                    ReadRegionsOneByOne(reader, childList, context, parsingContext, false, true);
                }
            }
        }

        /// <summary>
        /// Reads the description elements that come right after an evaluable region's content,
        /// stopping at the first other element and leaving it for ReadMath.
        /// </summary>
        void RetrieveEvaluableDescriptions(XmlReader reader, RegionEvaluable region, FileParsingContext parsingContext,
            FileContext context)
        {
            // If several descriptions are present, the active flag of the last one decides
            // visibility; Convert.ToBoolean of a missing attribute gives false.
            bool show = false;
            do
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "description")
                {
                    region.CreateDescription();
                    if (!string.IsNullOrEmpty(reader.GetAttribute("position")))
                        region.DescriptionLocation = (ElementPosition)Enum.Parse(typeof(ElementPosition), reader.GetAttribute("position"), true);
                    show = Convert.ToBoolean(reader.GetAttribute("active"));
                    PropertiesReader currentNode = new PropertiesReader(reader);
                    // Each description is parsed with a fresh context that copies only Action and
                    // Version from the file's context.
                    FileParsingContext pc = new FileParsingContext(context.SessionProfile)
                    {
                        Action = parsingContext.Action,
                        Version = parsingContext.Version
                    };
                    RegionFromXml("description", false, region.Description, reader, currentNode, context, pc);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() != "description")
                    break;
            } while (reader.Read());

            // Visibility is set only after all descriptions are read, so a region without any
            // description ends up hidden.
            region.ShowDescription = show;
            if (region.Description != null)
                region.Description.SetCurrentValue();// seems to be the end of the region
        }

        /// <summary>
        /// Reads title children of an area element into the separator's label region, up to the
        /// area's end tag.
        /// </summary>
        void RetrieveAreaTitles(XmlReader reader, ISeparatorObject region, FileParsingContext parsingContext,
            string tagName, FileContext context)
        {
            // The && binds first: previews of files older than 0.94 skip titles, and so does any
            // self-closing area, which has no children to read.
            if (context.RequestType == FileRequestType.Preview &&
                parsingContext.Version < new Version(0, 94) || reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "title")
                {
                    // The title is parsed with a fresh parsing context and the label region as
                    // target; the reader is left on the title's end tag.
                    RegionFromXml(reader.Name, false, region.LabelRegion, reader,
                        new PropertiesReader(reader), context, new FileParsingContext(parsingContext.SessionProfile));

                    if (region.LabelRegion != null)
                        region.LabelRegion.SetCurrentValue();// seems to be the end of the region
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == tagName)
                    break;
            }
        }
    }

    #endregion
}
