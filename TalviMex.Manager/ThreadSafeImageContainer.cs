using System;
using System.Drawing;
using TalviMex.Drawing;

namespace TalviMex.Manager
{
	/// <summary>
	/// Эта структура создана для того, чтобы создать скрытое представление для объекта Image из системы.
	/// В данном случае различий возникает для печати и для просмотра на экране. Для печати завсегда лучше
	/// поставлять изображение полного разрешения в то время как для просмотра на экране в повседневной
	/// жизни гораздо лучше использовать оптимизированное значение.
	/// </summary>
	public class ThreadSafeImageContainer
	{
		#region Properties
		/// <summary>
		/// Получить текущий размер изображение.
		/// </summary>
		public Size Size
		{
			get
			{
				// Reports the full-resolution size, not the reduced copy's.
				lock (imageLock)
					return new Size(originalImage.Width, originalImage.Height);
			}
		}
		public bool Exists
		{
			get
			{
				// The reduced copy is null exactly when the original is, so this reflects whether
				// an image was set.
				lock (imageLock)
					return optimizedImage != null;
			}
		}
		#endregion Properties

		#region Fields / ImageOptions
		protected Object imageLock = new Object();
		/// <summary>
		/// Оптимизированное значение, для быстрого отображения на экране.
		/// </summary>
		protected IBitmap optimizedImage;
		/// <summary>
		/// Значение полного качества, для печати на высоком разрешении.
		/// </summary>
		protected IBitmap originalImage;
		#endregion Fields

		public ThreadSafeImageContainer()
		{
			originalImage = null;
			optimizedImage = null;
		}

		public ThreadSafeImageContainer(ThreadSafeImageContainer options)
		{
			// Both bitmaps are shared with the source, not cloned, and read together under its lock.
			// The new container has its own lock.
			lock (options.imageLock)
			{
				this.originalImage = options.originalImage;
				this.optimizedImage = options.optimizedImage;
			}
		}

		//! @fn void SetImage(IBitmap bmp)
		/// Сэтит картинку в объект с оптимизированным размером и объект с полным разрешением.
		/// @param bmp Изображение, которое будет сэтится.
		public void SetImage(IBitmap bmp)
		{
			if (bmp == null)
			{
				lock (imageLock)
				{
					originalImage = bmp;
					optimizedImage = bmp;
				}
				return;
			}

			int width = bmp.Width;
			int height = bmp.Height;
			double imageOriginRatio = (double)width / height;

			// The longer side is capped at 1200 px with the ratio kept. For example, 3000x2000
			// becomes 1200x800. Square images take the height branch.
			if (imageOriginRatio > 1)
			{
				if (width > 1200)
				{
					width = 1200;
					height = (int)(width / imageOriginRatio);
				}
			}
			else
			{
				if (height > 1200)
				{
					height = 1200;
					width = (int)(height * imageOriginRatio);
				}
			}
			// Only scales down. A small image serves both screen and export.
			IBitmap optimized;
			if (width < bmp.Width || height < bmp.Height)
				optimized = resizeImage(bmp, width, height);
			else
				optimized = bmp;
			lock (imageLock)
			{
				originalImage = bmp;
				optimizedImage = optimized;
			}
		}

		static IBitmap resizeImage(IBitmap image, int new_width, int new_height)
		{
			IBitmap result = TalviMex.Drawing.Graphics.Specifics.CreateBitmap(new_width, new_height);
			using (IGraphics g = TalviMex.Drawing.Graphics.Specifics.GraphicsFromBitmap(result))
				g.DrawImage(image, new Rectangle(0, 0, new_width, new_height));
			return result;
		}

		public IBitmap GetImageCopy(bool export)
		{
			// Returns a clone, so the caller owns it and can use it outside the lock. Export
			// selects full resolution.
			lock (imageLock)
			{
				IBitmap image = (export ? originalImage : optimizedImage);
				if (image == null)
					return null;
				else
					return TalviMex.Drawing.Graphics.Specifics.CloneBitmap(image);
			}
		}

		public void DrawImage(IGraphics g, RectangleF rect, bool export)
		{
			// Export draws the original, otherwise the reduced copy, while holding the lock.
			lock (imageLock)
				g.DrawImage(export ? originalImage : optimizedImage, rect);
		}
	}
}
