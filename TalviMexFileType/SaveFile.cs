/*
 * Turns a regions manager and its file context into worksheet XML. WriteXML writes the root
 * element and, when the request asks for it, a settings block. It then writes one regions element
 * per placement enumerator and hands each enumerator to WriteRegionsOneByOne. That loop sends
 * separators to WriteArea and all other regions to WriteRegion. WriteArea can call back into
 * WriteRegionsOneByOne on the same enumerator, so the regions that follow an area start are
 * written inside it until a terminator ends the nested loop. One FileParsingContext carries the
 * current language and routes serialisation errors to context.RaiseError. Saving the settings also
 * changes the context: it bumps Revision and sorts Dependencies.
 */
using TalviMex;
using TalviMex.Controls;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using Drawing = TalviMex.Drawing;

namespace TalviMexFileType
{
	class SaveFile
	{
		/// <summary>
		/// Writes a size attribute, then the background image as base64 PNG text, into an element
		/// the caller has already opened. Attributes must come before text content, so the caller
		/// must not have written any content yet. An ImageSize outside the three handled values
		/// throws and stops the save partway through the document.
		/// </summary>
		private void WriteImage(XmlWriter writer, TalviMex.Manager.PageOptions options)
		{
			string attrValue;
			switch (options.ImageSize)
			{
			case BackgroundImageSize.Fit:
				attrValue = "fit";
				break;
			case BackgroundImageSize.Stretch:
				attrValue = "stretch";
				break;
			case BackgroundImageSize.Fill:
				attrValue = "fill";
				break;
			default:
				throw new ArgumentException();
			}
			writer.WriteAttributeString("size", attrValue);
			byte[] image;
			// The bitmap is encoded into a memory buffer because WriteBase64 takes a byte array.
			// The image copy is disposed as soon as it has been encoded.
			using (MemoryStream stream = new MemoryStream())
			{
				using (Drawing.IBitmap temp = options.GetImageCopy(true))
					TalviMex.Manager.SessionsManager.Current.Specifics.BitmapToStream(temp, stream, Drawing.BitmapFormat.Png);
				image = stream.ToArray();
			}
			writer.WriteBase64(image, 0, image.Length);
		}

		/// <summary>
		/// The request type decides the shape of the output. The Other flag adds the settings
		/// block, and a Range request keeps only content regions, with their positions made
		/// relative to the range. With default XmlWriterSettings, Close at the end flushes the
		/// writer but leaves the caller's stream open.
		/// </summary>
		public void WriteXML(Stream stream, RegionsManager manager, FileContext context, bool indentation)
		{
			XmlWriterSettings settings = new XmlWriterSettings()
				{
					Indent = indentation,
					Encoding = System.Text.Encoding.UTF8,
					CheckCharacters = true
				};
			XmlWriter writer = XmlWriter.Create(stream, settings);
			// Passing true writes standalone="yes" in the XML declaration.
			writer.WriteStartDocument(true);
			// xml processing instruction <?application progid="PROGID-OF-THE-PROGRAM" version="VERSION-OF-THE-PROGRAM" ?>
			writer.WriteProcessingInstruction("application", 
				String.Format("progid=\"{0}\" version=\"{1}\"", GlobalProfile.Info.Title, GlobalProfile.Info.Version.ToString()));
			// Document and worksheet modes differ only in the root element name; both use the same
			// namespace.
			writer.WriteStartElement(context.Mode == PresentationMode.Document ? "document" : "worksheet", "http://talvimex.info/schemas/worksheet/1.0");

			//settings section
			if ((context.RequestType & FileRequestType.Other) == FileRequestType.Other)
			{
				writer.WriteStartElement("settings");

				// Positions and sizes are in content units, so the file's dpi is the content dpi.
				writer.WriteAttributeString("dpi", Drawing.Graphics.ContentDpi.ToString());

				// Only the protected state is written. A file without an editable element is
				// treated as editable.
				if (context.worksheetStatus.Contains(DocumentStatusValue.Protected))
					writer.WriteElementString("editable", false.ToString().ToLower());
				if(!String.IsNullOrEmpty(context.Shortcut))
					writer.WriteElementString("shortcut", context.Shortcut);

				// Id and revision
				writer.WriteStartElement("identity");
				// The "D" format writes the id as 32 hex digits in hyphen-separated groups.
				writer.WriteElementString("id", context.Id.ToString("D"));
					// Every save that writes settings increments the stored revision and keeps the
					// new value in the context. For example, 5 becomes 6 and 6 is written. At
					// Int32.MaxValue the revision stays put instead of overflowing.
					if (context.Revision < Int32.MaxValue)
						context.Revision++;
					writer.WriteElementString("revision", context.Revision.ToString());
				writer.WriteEndElement();

				//metadata section
				for (int i = GlobalProfile.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
				{
					// Languages are visited from last to first, so metadata elements come out in
					// reverse order of AvailableLanguages. A language with no metadata entry
					// produces no element.
					string lanAbbr = GlobalProfile.AvailableLanguages[i].Abbr;
					WorksheetInfo info;
					if (context.MetaData.TryGetValue(lanAbbr, out info))
					{
						writer.WriteStartElement("metadata");
						writer.WriteAttributeString("lang", lanAbbr.ToLower());
						// Each metadata field is optional, and empty or null fields are left out.
						if (!String.IsNullOrEmpty(info.Title))
							writer.WriteElementString("title", info.Title);
						if (!String.IsNullOrEmpty(info.Author))
							writer.WriteElementString("author", info.Author);
						if (!String.IsNullOrEmpty(info.Translator))
							writer.WriteElementString("translator", info.Translator);
						if (!String.IsNullOrEmpty(info.Description))
							writer.WriteElementString("description", info.Description);
						if (!String.IsNullOrEmpty(info.Company))
							writer.WriteElementString("company", info.Company);
						if (!String.IsNullOrEmpty(info.Keywords))
							writer.WriteElementString("keywords", info.Keywords);
						writer.WriteEndElement();
					}
				}

				//calculation section
				writer.WriteStartElement("calculation");
				writer.WriteElementString("precision", context.SessionProfile.DecimalPlaces.ToString());
				writer.WriteElementString("exponentialThreshold", context.SessionProfile.ExponentialThreshold.ToString());
				// bool.ToString gives "True"/"False", so the value is lower-cased to the XML
				// boolean form.
				writer.WriteElementString("trailingZeros", context.SessionProfile.TrailingZeros.ToString().ToLower());
				writer.WriteElementString("significantDigitsMode", context.SessionProfile.SignificantDigits.ToString().ToLower());
				// The rounding mode is stored as its integer value, so renumbering the enum would
				// change how older files are read.
				writer.WriteElementString("roundingMode", ((int)context.SessionProfile.RoundingMode).ToString());
				writer.WriteElementString("approximateEqualAccuracy", context.SessionProfile.ApproximateEqualAccuracy.ToString());
				// The fractions setting comes from the global profile, not the session profile.
				// Any value other than Auto or Fraction is written as "decimal".
				writer.WriteElementString("fractions", GlobalProfile.FractionsTypeNumeric == FractionsType.Auto ? "auto" : GlobalProfile.FractionsTypeNumeric == FractionsType.Fraction ? "fraction" : "decimal");
				writer.WriteEndElement();

				// pageModel and pageOptions section
				writer.WriteStartElement("pageModel");
				writer.WriteAttributeString("active", (context.PageModel.Mode == PageModelViewMode.None).ToString().ToLower());
				// The view mode is stored as its integer enum value.
				writer.WriteAttributeString("viewMode", ((int)context.PageModel.Mode).ToString());
				writer.WriteAttributeString("printGrid", context.PageModel.PrintGrid.ToString().ToLower());
				writer.WriteAttributeString("printAreas", context.PageModel.PrintAreas.ToString().ToLower());
				writer.WriteAttributeString("simpleEqualsOnly", context.PageModel.SimpleEqualsOnly.ToString().ToLower());
				writer.WriteAttributeString("printBackgroundImages", context.PageModel.PrintBackgroundImages.ToString().ToLower());
				writer.WriteStartElement("paper");
				writer.WriteAttributeString("id", context.PageModel.PaperId.ToString());
				writer.WriteAttributeString("orientation", context.PageModel.Orientation.ToString()); 
				writer.WriteAttributeString("width", context.PageModel.Size.Width.ToString());
				writer.WriteAttributeString("height", context.PageModel.Size.Height.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("margins");
				writer.WriteAttributeString("left", context.PageModel.Margins.Left.ToString());
				writer.WriteAttributeString("right", context.PageModel.Margins.Right.ToString());
				writer.WriteAttributeString("top", context.PageModel.Margins.Top.ToString());
				writer.WriteAttributeString("bottom", context.PageModel.Margins.Bottom.ToString());
				writer.WriteEndElement();
				// The header and footer are written only when they have text, so the alignment and
				// colour of an empty header are not saved.
				if (!String.IsNullOrEmpty(context.PageModel.Header.Text))
				{
					writer.WriteStartElement("header");
					writer.WriteAttributeString("alignment", context.PageModel.Header.Alignment.ToString());
					writer.WriteAttributeString("color", Drawing.Graphics.ColorToWebColor(context.PageModel.Header.Color));
					writer.WriteString(context.PageModel.Header.Text);
					writer.WriteEndElement();
				}
				if (!String.IsNullOrEmpty(context.PageModel.Footer.Text))
				{
					writer.WriteStartElement("footer");
					writer.WriteAttributeString("alignment", context.PageModel.Footer.Alignment.ToString());
					writer.WriteAttributeString("color", Drawing.Graphics.ColorToWebColor(context.PageModel.Footer.Color));
					writer.WriteString(context.PageModel.Footer.Text);
					writer.WriteEndElement();
				}
				// The backgrounds element sits inside pageModel. The general image is written only
				// if one exists, and per-page entries follow in dictionary order.
				writer.WriteStartElement("backgrounds");
				if (context.PagesOptions.General.Exists)
				{
					writer.WriteStartElement("image");
					writer.WriteAttributeString("fullPage", context.PagesOptions.General.FullPage.ToString().ToLower());
					WriteImage(writer, context.PagesOptions.General);
					writer.WriteEndElement();
				}
				foreach (KeyValuePair<int, TalviMex.Manager.PageOptions> page in context.PagesOptions.Pages)
				{
					writer.WriteStartElement("image");
					// Page keys are zero-based in memory and one-based in the file: key 0 is
					// written as page="1".
					writer.WriteAttributeString("page", (page.Key + 1).ToString());
					writer.WriteAttributeString("fullPage", page.Value.FullPage.ToString().ToLower());
					// A page entry is written even when it has no image, so its fullPage flag
					// survives on its own.
					if (page.Value.Exists)
						WriteImage(writer, page.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				// Closes pageModel, which also contains the paper, margins, header, footer and
				// backgrounds elements.
				writer.WriteEndElement();

				//dependencies section
				writer.WriteStartElement("dependencies");
				writer.WriteStartElement("assembly");
				writer.WriteAttributeString("name", GlobalProfile.Info.Title);
				// A Build of 0, or -1 when the version has no build part, is replaced by
				// Int32.MaxValue. For example, 3.2 is written as "3.2.2147483647".
				Version ver = GlobalProfile.Info.Version.Build > 0 ? GlobalProfile.Info.Version : 
					new Version(GlobalProfile.Info.Version.Major, GlobalProfile.Info.Version.Minor, Int32.MaxValue);
				writer.WriteAttributeString("version", ver.ToString());
				writer.WriteAttributeString("guid", GlobalProfile.Info.PublicGuid.ToString("D"));
				writer.WriteEndElement();
				// Sorting changes the context's own dependency list in place, so callers see the
				// sorted order after the save.
				context.Dependencies.Sort();
				foreach (AssemblyInfo info in context.Dependencies)
				{
					if (info.Version != null) //La versione può essere null
					{
						writer.WriteStartElement("assembly");
						writer.WriteAttributeString("name", info.Title);
						writer.WriteAttributeString("version", info.Version.ToString());
						writer.WriteAttributeString("guid", info.PublicGuid.ToString("D"));
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
				// Closes settings, which holds identity, metadata, calculation, pageModel and
				// dependencies.
				writer.WriteEndElement(); //container for settings
			}

			// regions section
			Point tempPoint = Point.Empty;
			// A Range request shifts every location by the range's top-left corner. With bounds at
			// (100,40), a region at (130,60) is written at (30,20).
			if (context.RequestType == FileRequestType.Range)
				tempPoint = context.RegionsBounds.Location;

			// One parsing context serves the whole save. Its Language is overwritten for each
			// translated part, and its errors reach the caller through context.RaiseError.
			FileParsingContext parsingContext = new FileParsingContext(context.SessionProfile);
			parsingContext.ErrorOccured += (parsing, message) => context.RaiseError(message);
			foreach (RegionsEnumerator regions in manager.GetAllEnumerators())
			{
				// Range requests write only content regions; header and footer enumerators are
				// skipped.
				if ((context.RequestType != FileRequestType.Range || regions.Placement == ContentPlacement.Content))
				{
					string regPlacement;
					switch (regions.Placement)
					{
					case ContentPlacement.Content:
						regPlacement = "content";
						break;
					case ContentPlacement.Header:
						regPlacement = "header";
						break;
					case ContentPlacement.Footer:
						regPlacement = "footer";
						break;
					default:
						throw new ArgumentException();
					}

					writer.WriteStartElement("regions");
					writer.WriteAttributeString("type", regPlacement);
					// A value of -1 means the attribute is left out. Both values come from the
					// manager, so every regions element carries the same start and count.
					if (manager.StartingFromPage != -1)
						writer.WriteAttributeString("start", manager.StartingFromPage.ToString());
					if (manager.PagesCount != -1)
						writer.WriteAttributeString("count", manager.PagesCount.ToString());
					// fromStartArea is false here, so a terminator met at top level does not stop
					// the loop.
					WriteRegionsOneByOne(writer, regions, context, parsingContext, false, tempPoint);

					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();         // container for the whole worksheet
			writer.Close();
		}

		/// <summary>
		/// id is written only for children of a container. Separators get only a top position,
		/// without left, width or height. border appears only when it is true, and bgColor appears
		/// only when it is set and its ARGB value differs from the default background.
		/// </summary>
		private void WriteCommonAttributes(XmlWriter writer, RegionBase control, Point location, FileContext context, bool isChildren)
		{
			if (isChildren)
				writer.WriteAttributeString("id", control.Id);
			if (!(control is ISeparatorObject))
				writer.WriteAttributeString("left", Convert.ToString(location.X));
			writer.WriteAttributeString("top", Convert.ToString(location.Y));
			if (!(control is ISeparatorObject))
			{
				writer.WriteAttributeString("width", Convert.ToString(control.BaseSize.Width));
				writer.WriteAttributeString("height", Convert.ToString(control.BaseSize.Height));
			}
			if (control.Border)
				writer.WriteAttributeString("border", control.Border.ToString().ToLower());
			// In presentation mode the text colour is always written; otherwise only when its value
			// differs from the default (colours read from a file carry no name to compare).
			if (context.Mode == PresentationMode.Presentation ||
				(control.TextColor != Color.Empty && control.TextColor.ToArgb() != TalviMexColors.RegularText.ToArgb()))
					writer.WriteAttributeString("color", Drawing.Graphics.ColorToWebColor(control.TextColor));
			if (control.BackColor != Color.Empty && control.BackColor.ToArgb() != TalviMexColors.Background.ToArgb())
					writer.WriteAttributeString("bgColor", Drawing.Graphics.ColorToWebColor(control.BackColor));
			
		}

		/// <summary>
		/// The regions wrapper opens only when the first child arrives, so an empty child list
		/// writes nothing at all.
		/// </summary>
		private void WriteChildren(XmlWriter writer, ChildrenRegionsList children, FileContext context, FileParsingContext parsingContext, bool isChildren)
		{
			bool first = true;
			foreach (RegionBase child in children)
			{
				if (first)
				{
					writer.WriteStartElement("regions");
					first = false;
				}

				// A separator among children gets an empty enumerator and a zero location. Its
				// area therefore has no body, and its exit flag is ignored. Every other child is
				// written at its own Location, without the range offset used at top level.
				if (child is ISeparatorObject)
				{
					bool exitArea = false;
					WriteArea(writer, child, context, parsingContext, Point.Empty, Point.Empty, 
						new RegionsEnumerator(new List<RegionBase>(), ContentPlacement.Content), false, isChildren, ref exitArea);
				}
				else
					WriteRegion(writer, child, context, parsingContext, child.Location, isChildren);
			}
			if (!first)
				writer.WriteEndElement();
		}

		/// <summary>
		/// Writes one region element: the common attributes first, then the type-specific
		/// attributes, then the inner content element or elements, then the region's metadata.
		/// Regions whose type was not recognised when the file was read replay their stored
		/// attributes verbatim instead of the usual ones.
		/// </summary>
		private void WriteRegion(XmlWriter writer, RegionBase region, FileContext context, FileParsingContext parsingContext, Point location, bool isChildren)
		{
			writer.WriteStartElement("region");

			WriteCommonAttributes(writer, region, location, context, isChildren);

			MissingRegion missing = region as MissingRegion;
			if (missing != null)
			{
				foreach (KeyValuePair<string, string> item in missing.Attributes)
					writer.WriteAttributeString(item.Key, item.Value);
			}
			else
			{
				// The system decimal symbol is swapped for the standard one. For example, with a
				// comma system symbol and a point standard symbol, 10,5 becomes 10.5.
				if (region is IRegionWithEditableText)
					writer.WriteAttributeString("fontSize", 
						region.FontHeight.ToString().Replace(GlobalProfile.DecimalSymbolSystem, GlobalProfile.DecimalSymbolStandard));
				IRegionWithInputData src = region as IRegionWithInputData;
				// showInputData and isBreakable are written only when false, so a missing
				// attribute means true.
				if (src != null && !src.InputDataVisibility)
					writer.WriteAttributeString("showInputData", src.InputDataVisibility.ToString().ToLower());
				IRegionWithLineBreaks brs = region as IRegionWithLineBreaks;
				if (brs != null && !brs.IsBreakable)
					writer.WriteAttributeString("isBreakable", brs.IsBreakable.ToString().ToLower());
			}

			RegionTranslatable translatable = region as RegionTranslatable;
			if (translatable != null)
			{
				// One content element is written per language that has a translation. Language is
				// set before serialising so ToXml writes that language's text. Children are
				// written only for containers whose translation for that language exists.
				foreach (string lanAbbr in translatable.AvailableLanguages)
				{
					if (translatable.ContainsTranslationValue(lanAbbr))
					{
						writer.WriteStartElement(Worksheet.GetAssemblyTagName(region));
						writer.WriteAttributeString("lang", lanAbbr.ToLower());
						parsingContext.Language = lanAbbr;

						RegionToXml(translatable, writer, new PropertiesWriter(writer), parsingContext);

						object header;
						ChildrenRegionsList children;
						if ((region is IRegionsContainer) && translatable.GetTranslation(parsingContext.Language, out header, out children))
							WriteChildren(writer, children, context, parsingContext, true);
						
						writer.WriteEndElement();
					}
				}
			}
			else if (missing != null)
			{
				// The same region and writer are used on every pass; only SaveIdx changes, and it
				// is set before each call. A SaveCount of zero writes no content element.
				for (int i=0; i<missing.SaveCount; i++)
				{
					missing.SaveIdx = i;
					writer.WriteStartElement(Worksheet.GetAssemblyTagName(region));
					RegionToXml(missing, writer, new PropertiesWriter(writer), parsingContext);
					writer.WriteEndElement();
				}
			}
			else
			{
				writer.WriteStartElement(Worksheet.GetAssemblyTagName(region));

				PropertiesWriter propWriter = new PropertiesWriter(writer);
				IEvaluable evaluable = region as IEvaluable;
				// evaluate is written only when false. propWriter is shared with the calls below,
				// so it goes onto the same content element.
				if (evaluable != null && !evaluable.Evaluable)
					propWriter.SetBoolean("evaluate", evaluable.Evaluable);

				RegionEvaluable evaluableRegion = region as RegionEvaluable;
				// For evaluable regions the order is properties, general content, descriptions and
				// then math; each other region type gets RegionToXml only.
				if (evaluableRegion != null && missing == null)
					MathRegionToXml(evaluableRegion, writer, propWriter, parsingContext);
				else
					RegionToXml(region, writer, propWriter, parsingContext);

				if (region is IRegionsContainer)
					WriteChildren(writer, region.Children, context, parsingContext, true);

				writer.WriteEndElement();
			}

			// Metadata goes after the content element but stays inside the region element.
			if (region.MetaData.Count > 0)
			{
				writer.WriteStartElement("metadata");

				foreach (RegionBase.RegionMetaData data in region.MetaData)
				{
					writer.WriteStartElement("value");
					if (!String.IsNullOrEmpty(data.Language))
						writer.WriteAttributeString("lang", data.Language);
					writer.WriteAttributeString("name", data.Name);
					writer.WriteString(data.Value);
					writer.WriteEndElement();
				}
					
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// An area start, a single area and a terminator are all separators written as a region
		/// with an area child. For an open start, the following regions are drawn from the shared
		/// enumerator and written inside this region element, after the area element, until the
		/// matching terminator. The terminator's own region element is nested there too.
		/// </summary>
		private void WriteArea(XmlWriter writer, RegionBase control, FileContext context, FileParsingContext parsingContext, 
			Point location, Point temppoint, ObjectsEnumerator<RegionBase> regions, bool fromStartArea, bool isChildren, 
			ref bool exit)
		{
			writer.WriteStartElement("region");

			WriteCommonAttributes(writer, control, location, context, isChildren);

			writer.WriteStartElement("area");
				
			// A single area has no body, so it is always marked collapsed and closed right after
			// its title.
			if (((ISeparatorObject)control).Single)
			{
				writer.WriteAttributeString("single", "true");

				writer.WriteAttributeString("collapsed", "true");
				MakeAreaTitle((ISeparatorObject)control, writer, parsingContext);
				writer.WriteEndElement();
			}
			else if (((ISeparatorObject)control).Top)
			{ 
				writer.WriteAttributeString("collapsed", ((ISeparatorObject)control).Collapsed.ToString().ToLower());
				if (!((ISeparatorObject)control).Evaluable)
					writer.WriteAttributeString("evaluate", "false");
				if (String.IsNullOrEmpty(((ISeparatorObject)control).Password))
				{
					MakeAreaTitle((ISeparatorObject)control, writer, parsingContext);
					writer.WriteEndElement();
					// The area element is closed before the contents are written, so the contents
					// become its siblings inside the region element.
					WriteRegionsOneByOne(writer, regions, context, parsingContext, true, temppoint);
				}
				else
				{
					writer.WriteAttributeString("protected", "true");
					MakeAreaTitle((ISeparatorObject)control, writer, parsingContext);
					writer.WriteEndElement();
					// For a protected area, the contents go into a separate in-memory XML document
					// with its own regions root. That document is packed by Archiver together with
					// the area's password and embedded as base64 CDATA. The enumerator is still
					// consumed, so those regions do not also appear in plain form.
					using (MemoryStream output = new MemoryStream())
					{
						XmlWriter tempStream = XmlWriter.Create(output);
						tempStream.WriteStartDocument(true);
						tempStream.WriteStartElement("regions", "http://talvimex.info/schemas/worksheet/1.0");
						WriteRegionsOneByOne(tempStream, regions, context, parsingContext, true, temppoint);
						tempStream.WriteEndElement();
						// Both flushes must come before the rewind; otherwise buffered XML could
						// be missing from what the archiver reads. Position 0 makes the archiver
						// read from the start.
						tempStream.Flush();
						output.Flush();
						output.Position = 0;
						using (MemoryStream zipOutput = new MemoryStream())
						{
							byte[] arrayBytes;
							using (Archiver archive = Archiver.Create(zipOutput, ""))
							{
								archive.AddStream(((ISeparatorObject)control).Password, output, DateTime.Now, "");
								archive.Flush();
								zipOutput.Flush();
								// The buffer is rewound before its bytes are copied out, because
								// writing left the position at the end.
								zipOutput.Position = 0;
								arrayBytes = new byte[zipOutput.Length];
								zipOutput.Read(arrayBytes, 0, arrayBytes.Length);
							}
							// Base64 text never contains "]]>", so the CDATA section cannot be
							// ended early by the data.
							writer.WriteCData(Convert.ToBase64String(arrayBytes));
						}
					}
				}
			}
			else
			{
				// A terminator ends the nested loop only when it was reached from an area start.
				// At top level it is written and iteration continues.
				writer.WriteAttributeString("terminator", "true");
				writer.WriteEndElement();
				exit = fromStartArea;
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Each nested call from WriteArea advances the same enumerator. When a nested call
		/// returns, the outer loop carries on with the region after the terminator.
		/// </summary>
		public void WriteRegionsOneByOne(XmlWriter writer, ObjectsEnumerator<RegionBase> regions, FileContext context, FileParsingContext parsingContext, bool fromStartArea, Point temppoint)
		{
			while (regions.MoveNext())
			{
				RegionBase control = regions.Current;

				// AbsoluteLocation is shifted by temppoint; with a zero temppoint the absolute
				// position is written as is.
				Point myPointRegion = new Point(regions.AbsoluteLocation.X - temppoint.X, regions.AbsoluteLocation.Y - temppoint.Y);
				if (control is ISeparatorObject)
				{
					bool exit = false;
					WriteArea(writer, control, context, parsingContext, myPointRegion, temppoint, regions, fromStartArea, false, ref exit);
					if (exit)
						return;
				}
				else
					WriteRegion(writer, control, context, parsingContext, myPointRegion, false);
			}
		}

		/// <summary>
		/// Properties are collected before ToXml, so they can still be written as attributes before
		/// any child element appears.
		/// </summary>
		private void MathRegionToXml(RegionEvaluable region, XmlWriter writer, PropertiesWriter properties, FileParsingContext parsingContext)
		{
			region.WriteXmlProperties(properties);
			RegionToXml(region, writer, properties, parsingContext);
			MakeEvaluableDescription(region, writer, parsingContext);
			region.WriteMath(writer);
		}

		/// <summary>
		/// Exceptions from a region's serialisation are reported through the file context and the
		/// save goes on, so a failing region leaves its surrounding elements balanced but lacks content.
		/// </summary>
		private void RegionToXml(RegionBase region, XmlWriter writer, PropertiesWriter properties, FileParsingContext parsingContext)
		{
			try
			{
				region.ToXml(new StorageWriter(properties, writer), parsingContext);
			}
			catch (Exception e)
			{
				parsingContext.RaiseError(e.Message);
			}
		}

		/// <summary>
		/// One description element is written per available language, and each one repeats the
		/// active and position settings. A null description writes nothing.
		/// </summary>
		private void MakeEvaluableDescription(RegionEvaluable region, XmlWriter writer, FileParsingContext parsingContext)
		{
			if (region.Description != null)
			{
				foreach (string lanAbbr in region.Description.AvailableLanguages)
				{
					writer.WriteStartElement("description");
					writer.WriteAttributeString("active", region.ShowDescription.ToString().ToLower());
					writer.WriteAttributeString("position", region.DescriptionLocation.ToString());
					writer.WriteAttributeString("lang", lanAbbr.ToLower());
					parsingContext.Language = lanAbbr;

					RegionToXml(region.Description, writer, new PropertiesWriter(writer), parsingContext);

					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Writes one title element per language in which the area's label has text, visiting
		/// languages from last to first. Language is set before each serialisation so the matching
		/// translation is written.
		/// </summary>
		private void MakeAreaTitle(ISeparatorObject control, XmlWriter writer, FileParsingContext parsingContext)
		{
			RegionTranslatable reg = control.LabelRegion;

			for (int i = GlobalProfile.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
			{
				if (reg.ContainsTranslationValue(GlobalProfile.AvailableLanguages[i].Abbr))
				{
					writer.WriteStartElement("title");
					writer.WriteAttributeString("lang", GlobalProfile.AvailableLanguages[i].Abbr.ToLower());
					parsingContext.Language = GlobalProfile.AvailableLanguages[i].Abbr;

					RegionToXml(reg, writer, new PropertiesWriter(), parsingContext);

					writer.WriteEndElement();
				}
			}
		}
	}
}
