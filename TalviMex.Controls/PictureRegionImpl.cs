/*
 * PictureRegion is a document region that shows one bitmap inside a 4-pixel border on each side,
 * so Size is always the image size plus 8. Mouse handlers share state between them: a press on the
 * corner or edge handle starts a resize, and any other press starts a freehand stroke that is
 * drawn into the image unless the region is read-only. The ratio field holds height over width and
 * is shared by the loaders, the resize code and InitLayout. The picture is stored in XML as a
 * base64 PNG inside a "raw" element, can be pasted from a clipboard bitmap, and takes part in undo
 * through steps that record the region size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;

using TalviMex.Controls;
using TalviMex.Manager;
using TalviMex.Drawing;

namespace TalviMex.Controls
{
    public partial class PictureRegion: RegionBase
    {
        /// <summary>
        /// Which sides a resize drag changes: the corner handle changes both, the edge handles one.
        /// </summary>
        enum SizeChangeDirection
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Both = 3
        }

        /// <summary>
        /// Holds the picture: the original for saving and export, a reduced copy for the screen.
        /// </summary>
        private ThreadSafeImageContainer ImageContainer { get; set; }

        /// <summary>
        /// Pen of the freehand strokes drawn on an editable picture.
        /// </summary>
        private ColorPen SignaturePen { get; set; }

        /// <summary>
        /// A read-only picture takes no freehand strokes and keeps its stored size when loaded.
        /// </summary>
        private bool ReadOnly { get; set; }

        /// <summary>
        /// Set for a loaded or pasted picture until its first layout fits it to the printable width.
        /// </summary>
        private bool ResizeToPrintBounds { get; set; }

        // End point of the last freehand segment, in region coordinates.
        private PointF LastMouseCoordinates;
        /// <summary>
        /// Set by a press outside the resize handles and cleared on release; while it is set, mouse
        /// moves draw instead of resizing.
        /// </summary>
        private bool isMouseDraw;

        // Height over width, kept by corner resizing.
        private double ratio;
        /// <summary>
        /// Set by a press on one of the three handles and cleared on release; OnMouseUp uses it to
        /// decide whether to record a history step.
        /// </summary>
        private bool sizeChanging;
        // Pointer position at the previous move of a resize drag.
        private PointF sizeStart;
        private SizeChangeDirection sizeDirection;

        /// <summary>
        /// Adds stroke drawing to the image container so the strokes are drawn under the
        /// container's own lock.
        /// </summary>
        class PictureContainer : ThreadSafeImageContainer
        {

            public PictureContainer() : base() {
            }

            public PictureContainer(ThreadSafeImageContainer options) : base(options) {
            }

            /// <summary>
            /// Each pair is drawn as one segment, either onto the original image (export true) or
            /// onto the optimized screen copy. The lock is held for the whole batch.
            /// </summary>
            public void DrawLines(ColorPen pen, List<KeyValuePair<PointF, PointF>> dictionary, bool export) {
                lock (imageLock) {
                    using (IGraphics g = TalviMex.Drawing.Graphics.Specifics.GraphicsFromBitmap(export ? originalImage : optimizedImage)) {
                        foreach (var kvp in dictionary) {
                            g.DrawLine(pen, kvp.Key.X, kvp.Key.Y, kvp.Value.X, kvp.Value.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default region is 227x100 and read-only, so ratio becomes 100/227, about 0.44.
        /// LoadBackgroundImage then creates a blank white 219x92 image.
        /// </summary>
        public PictureRegion(SessionProfile sessionProfile) : base(sessionProfile) {
            this.SignaturePen = new ColorPen(Color.Black);
            this.LastMouseCoordinates = new PointF(0F, 0F);
            this.ratio = 1;
            this.sizeStart = new PointF(0F, 0F);
            this.sizeDirection = SizeChangeDirection.Both;
            this.ImageContainer = new PictureContainer();
            this.ResizeToPrintBounds = false;
            this.ReadOnly = true;
            this.Size = new Size(227, 100);
            this.ratio = 1d * this.Size.Height / this.Size.Width;
            this.LoadBackgroundImage();
        }

        /// <summary>
        /// Copies the source container, then reloads a copy of its image with resize false, so the
        /// clone keeps its Size and ratio instead of taking them from the bitmap.
        /// </summary>
        public PictureRegion(PictureRegion value) : base(value) {
            this.SignaturePen = new ColorPen(Color.Black);
            this.LastMouseCoordinates = new PointF(0F, 0F);
            this.ratio = value.ratio;
            this.sizeStart = new PointF(0F, 0F);
            this.sizeDirection = SizeChangeDirection.Both;
            this.ImageContainer = new PictureContainer(value.ImageContainer);
            this.ReadOnly = value.ReadOnly;
            this.LoadImageBitmap(this.ImageContainer.GetImageCopy(true), false);
        }

        #region InitLayout

        /// <summary>
        /// On the first layout after a load or paste, in any page mode except Normal, the region
        /// shrinks to the printable width while keeping ratio. For example, a 500-pixel printable
        /// width, ratio 0.5 and an 800-wide region give 500x250. The flag is cleared only inside
        /// this block, so if the region has no parent or the page is in Normal mode, the fit waits
        /// for a later layout.
        /// </summary>
        public override void InitLayout() {
			if(ResizeToPrintBounds && this.Parent!=null &&
				this.Parent.PageModel.Mode!=PageModelViewMode.Normal) {
				
				float width = Parent.PageModel.Size.Width - Parent.PageModel.Margins.Left - Parent.PageModel.Margins.Right;
				// The region is never enlarged, and the shrink is skipped when the new height
				// would be 6 pixels or less.
				if(Size.Width > width && (int)(width * this.ratio)>6) {
					this.Size = new Size((int)width, (int)(width * this.ratio));
				}
				this.ResizeToPrintBounds = false;
			}
			base.InitLayout();
		}

        #endregion InitLayout

        #region Paint Methods
        public override void OnPaint(PaintEventOptions e) {
            base.OnPaint(e);
            if(!ReadOnly) {
                LoadBackgroundImageIfInvalid();
            }
            // The position comes from the clip rectangle and the size from the region less its
            // border.
            var rctangle = new RectangleF(e.ClipRectangle.X, e.ClipRectangle.Y, Size.Width - 8, Size.Height - 8);
            ImageContainer.DrawImage(e.Graphics, rctangle, true);

            if(!FixedLayout && Focused && GlobalProfile.Platform!=PlatformType.WindowsFormsTouch) {
                // These are the three 6x6 handles: the corner at (W-13, H-13), the right edge at
                // (W-13, H/2-11) and the bottom edge at (W/2-11, H-13). They are hidden for fixed
                // layouts, unfocused regions and the touch platform.
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width - 13, e.ClipRectangle.Y + Size.Height - 13, 6, 6);
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width - 13, e.ClipRectangle.Y + Size.Height / 2 - 11, 6, 6);
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width / 2 - 11, e.ClipRectangle.Y + Size.Height - 13, 6, 6);
            }
        }

        public override void OnMouseDown(MouseEventOptions e) {
            base.OnMouseDown(e);
            // The corner is tested first. A press in the bottom-right 16x16 area resizes both
            // sides.
            if(!FixedLayout && e.X > Size.Width - 16 && e.Y > Size.Height - 16) {
                sizeChanging = true;
                this.sizeStart = new PointF(e.X, e.Y);
                this.sizeDirection = SizeChangeDirection.Both;
                return;
            }
            // The bottom-edge handle is hit for X strictly between W/2-12 and W/2-4 within the
            // bottom 16 pixels; dragging it changes only the height.
            if(!FixedLayout && e.X > Size.Width / 2 - 12 && e.X < Size.Width / 2 - 4 && e.Y > Size.Height - 16) {
                sizeChanging = true;
                this.sizeStart = new PointF(e.X, e.Y);
                this.sizeDirection = SizeChangeDirection.Vertical;
                return;
            }
            // The right-edge handle uses the same band on Y; dragging it changes only the width.
            if(!FixedLayout && e.X > Size.Width - 16 && e.Y > Size.Height / 2 - 12 && e.Y < Size.Height / 2 - 4) {
                sizeChanging = true;
                this.sizeStart = new PointF(e.X, e.Y);
                this.sizeDirection = SizeChangeDirection.Horizontal;
                return;
            }
            if(this.isMouseDraw == true) return;
            this.isMouseDraw = true;

            // The start of the stroke. Each later move draws from here to the pointer.
            LastMouseCoordinates.X = e.X;
            LastMouseCoordinates.Y = e.Y;
        }
        
        public override void OnMouseUp(MouseEventOptions e) {
            if(this.sizeChanging) {
                // Only a finished resize records an undo step; strokes do not add one here.
                CreateHistoryStep("size");
            }
            this.isMouseDraw = false;
            this.sizeChanging = false;
        }
        
        public override void OnMouseMove(MouseEventOptions e) {
            if(!isMouseDraw) {
                if(sizeChanging) {
                    Size newSize = new Size();
                    if(this.sizeDirection == SizeChangeDirection.Both) {
                        int width, height;
                        // Compares how far the pointer is past the right edge and past the bottom
                        // edge, both taken at Size-9, and lets the larger overshoot drive. For
                        // example, with a 200x100 region, ratio 0.5 and the pointer at (195,120),
                        // the overshoots are 4 and 29, so the height becomes 129 and the width
                        // 129/0.5 = 258.
                        if(e.X - (Size.Width - 9F) < e.Y - (Size.Height - 9F)) {
                            height = (int)e.Y + 9;
                            width = (int)(height / ratio);
                        } else {
                            width = (int)e.X + 9;
                            height = (int)(width * ratio);
                        }
                        newSize = new Size(width, height);
                    } else if(sizeDirection == SizeChangeDirection.Vertical) {
                        // Edge drags add the movement since the last event and recompute ratio, so
                        // a later corner drag keeps the new proportions.
                        newSize = new Size(Size.Width, Size.Height + (int)(e.Y - sizeStart.Y));
                        ratio = 1d * newSize.Height / newSize.Width;
                    } else if(sizeDirection == SizeChangeDirection.Horizontal) {
                        newSize = new Size(Size.Width + (int)(e.X - sizeStart.X), Size.Height);
                        ratio = 1d * newSize.Height / newSize.Width;
                    }
                    // Each side is clamped to at least 20 pixels; ratio is not recomputed after
                    // clamping.
                    Size = new Size(newSize.Width >= 20 ? newSize.Width : 20, newSize.Height >= 20 ? newSize.Height : 20);
                    // The start point moves with every event, so the edge deltas above are
                    // incremental rather than measured from the press.
                    this.sizeStart = new PointF(e.X, e.Y);
                    this.Invalidate();
                }
            } else if(!ReadOnly) {
                // The segment is drawn four times, offset by one pixel right, down and diagonally,
                // which gives a line about 2 pixels thick. It goes into the original image (export
                // true), so it is saved and exported.
                LineToDraw units = new LineToDraw { StartX = this.LastMouseCoordinates.X, StartY = this.LastMouseCoordinates.Y, EndX = e.X, EndY = e.Y };
                ((PictureContainer)ImageContainer).DrawLines(SignaturePen, new List<KeyValuePair<PointF, PointF>>() {
                    new KeyValuePair<PointF,PointF>(new PointF(units.StartX+1,units.StartY),new PointF(units.EndX+1,units.EndY)),
                    new KeyValuePair<PointF,PointF>(new PointF(units.StartX,units.StartY+1),new PointF(units.EndX,units.EndY+1)),
                    new KeyValuePair<PointF,PointF>(new PointF(units.StartX+1,units.StartY+1),new PointF(units.EndX+1,units.EndY+1)),
                    new KeyValuePair<PointF,PointF>(new PointF(units.StartX,units.StartY),new PointF(units.EndX,units.EndY))
                }, true);

                this.LastMouseCoordinates.X = units.EndX;
                this.LastMouseCoordinates.Y = units.EndY;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Called from OnPaint only for editable regions. It rebuilds the picture when there is
        /// none or when the image size no longer equals the region size minus 8, for example after
        /// a resize drag.
        /// </summary>
        private void LoadBackgroundImageIfInvalid() {
            try {
                if(!ImageContainer.Exists) {
                    LoadBackgroundImage();
                    return;
                }

                var size = ImageContainer.Size;
                if(size.Width != this.Size.Width - 8 || size.Height != this.Size.Height - 8) {
                    LoadBackgroundImage();
                }
            } catch(Exception) {
                throw;
            }
        }

        /// <summary>
        /// Creates a white bitmap of the region size minus 8 and draws the current image at its
        /// top-left without scaling. Enlarging the region therefore adds white space and shrinking
        /// crops, while existing strokes are kept.
        /// </summary>
        private void LoadBackgroundImage() {
            try {
                IBitmap bitmap = TalviMex.Drawing.Graphics.Specifics.CreateBitmap(this.Size.Width - 8, this.Size.Height - 8);
                using (IGraphics g = TalviMex.Drawing.Graphics.Specifics.GraphicsFromBitmap(bitmap)) {
                    g.Clear(Color.White);
                    if(ImageContainer.Exists) {
                        var bmp = this.ImageContainer.GetImageCopy(true);
                        g.DrawImage(bmp, 0F, 0F);
                    }
                }
                ImageContainer.SetImage(bitmap);
            } catch(Exception) {
                throw;
            }
        }

        /// <summary>
        /// Exceptions from FileToBitmap propagate; InsertPictureFromFile catches them. The fit flag
        /// is set first so the first layout can shrink a large image to the page.
        /// </summary>
        public void LoadImage(string fileName) {
            try {
				ResizeToPrintBounds = true;
                var img = SessionsManager.Current.Specifics.FileToBitmap(fileName);
                ImageContainer.SetImage(img);
                Size = new Size(img.Width + 8, img.Height + 8);
                ratio = 1d * Size.Height / Size.Width;
                Invalidate();
            } catch(Exception) {
                throw;
            }
        }

        public void LoadImageFromStream(Stream fileStream) {
            try {
                IBitmap bmp = null;
                try {
                    bmp = SessionsManager.Current.Specifics.StreamToBitmap(fileStream);
                    ImageContainer.SetImage(bmp);
                } catch {
                }

                // The region takes the decoded image size plus the border. This method does not
                // call Invalidate.
                Size = new Size(bmp.Width + 8, bmp.Height + 8);
                ratio = 1d * Size.Height / Size.Width;
            } catch(Exception) {
                throw;
            }
        }

        /// <summary>
        /// With resize false, the current Size and ratio are kept and only the image changes; the
        /// copy constructor relies on this.
        /// </summary>
        public void LoadImageBitmap(IBitmap bmp, bool resize) {
            try {
                IBitmap image = bmp;
                ImageContainer.SetImage(image);
                if(resize) {
                    Size = new Size(image.Width + 8, image.Height + 8);
                    ratio = 1d * Size.Height / Size.Width;
                }
                Invalidate();
            } catch(Exception) {
                throw;
            }
        }

        #endregion

        public override RegionBase Clone() {
            return new PictureRegion(this);
        }

        #region Storage

        public override void ToXml(StorageWriter storage, FileParsingContext parsingContext) {
            // The flag is written only when false. FromXml falls back to the current value, which
            // the constructor sets to true, so a missing property means read-only.
            if(!ReadOnly) {
                storage.Properties.SetBoolean("readOnly", ReadOnly);
            }
            
            var writer = storage.GetXmlWriter();
            
            writer.WriteStartElement("raw");
            writer.WriteAttributeString("format", "png"); //format data is only applied to the raw
            writer.WriteAttributeString("encoding", "base64");

            byte[] data;
            using(MemoryStream ms = new MemoryStream()) {
                // The image is always written as PNG whatever its source format, matching the
                // format attribute written above.
                SessionsManager.Current.Specifics.BitmapToStream(ImageContainer.GetImageCopy(true), ms, BitmapFormat.Png);
                ms.Position = 0;
                data = ms.ToArray();
            }
            writer.WriteBase64(data, 0, data.Length);

            writer.WriteEndElement();

            base.ToXml(storage, parsingContext);
        }

        public override void FromXml(StorageReader storage, FileParsingContext parsingContext) {
            // Read before the content because HandleInternalXmlStructure uses ReadOnly to decide
            // whether to keep the decoded size.
            ReadOnly = storage.Properties.GetBoolean("readOnly", ReadOnly);
            
            using(var reader = storage.GetXmlReader()) {
                // Reading stops when the handler returns false at the closing picture element, or
                // when the reader runs out.
                while(reader.Read()) {
                    reader.MoveToContent();
                    if(!HandleInternalXmlStructure(reader))
                        break;
                }
            }
            base.FromXml(storage, parsingContext);
        }

        /// <summary>
        /// Returns false only at the end element of "picture"; any other node returns true and
        /// reading continues.
        /// </summary>
        private bool HandleInternalXmlStructure(XmlReader reader) {
            if(reader.NodeType == XmlNodeType.Element && reader.Name == "raw") {
                string format = reader.GetAttribute("format");
                string encoding = reader.GetAttribute("encoding");

                int n = 0;
                // The payload is decoded 50 bytes at a time.
                byte[] buffer = new byte[50];

                using(MemoryStream stream = new MemoryStream()) {
                    BinaryWriter writer = new BinaryWriter(stream);

                    //read data in original format
                    if(encoding == "base64" || string.IsNullOrEmpty(format)) {
                        while((n = reader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
                            writer.Write(buffer, 0, n);
                    } else {
                        //backward compatibility
                        while((n = reader.ReadElementContentAsBinHex(buffer, 0, buffer.Length)) > 0)
                            writer.Write(buffer, 0, n);
                    }
                    
                    //LoadImageFromStream will change this size, so we need to recover it.
                    var originalSize = this.Size;
                    
                    //load content
                    stream.Position = 0;
                    LoadImageFromStream(stream);

                    // Read-only regions go back to the size they had before decoding; editable
                    // regions keep the image size plus 8.
                    if(ReadOnly) {
                        this.Size = originalSize;
                        this.ratio = 1.0 * Size.Height / Size.Width;
                    }
                }

                // Reading the element content leaves the reader on the next node, so the method
                // recurses on it directly rather than letting FromXml call Read, which would skip
                // that node.
                return HandleInternalXmlStructure(reader);
            }
            if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "picture") {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Accepts only a clipboard bitmap. The region is resized to the image and marked for the
        /// page fit; with no bitmap it returns false and the region is unchanged.
        /// </summary>
        public override bool Paste(IClipboardManager clipboard) {
            IBitmap image = (IBitmap)clipboard.GetData(ContentFormats.Bitmap);

            if(image != null) {
                ResizeToPrintBounds = true;
                LoadImageBitmap(image, true);
                return true;
            }

            return false;
        }

        #region History

        /// <summary>
        /// Adds the region Size to the base undo state. Apply restores the size before the base
        /// state, and Equals requires equal sizes before deferring to the base comparison.
        /// </summary>
        private class HistoryStepPictureRegion : HistoryStepBase
        {
            /// <summary>
            /// The size of the region.
            /// </summary>
            public Size Size;

            public HistoryStepPictureRegion(RegionBase region) : base(region) {
                Size = region.Size;
            }

            public override void Apply(RegionBase region) {
                region.Size = Size;
                base.Apply(region);
            }

            public override bool Equals(object obj) {
                var other = obj as HistoryStepPictureRegion;
                if(other == null || other.Size != Size)
                    return false;
                return base.Equals(obj);
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        }

        public override HistoryStepBase GetHistoryStep() {
            return new HistoryStepPictureRegion(this);
        }
        #endregion
    }
}
