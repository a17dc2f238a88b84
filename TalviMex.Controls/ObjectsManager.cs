using TalviMex.Manager;

namespace TalviMex.Controls
{
	/// <summary>
	/// Представляет объект с поддержкой размещения объектов <see cref="IDocumentObject"/> типа <typeparamref name="T"/> по разным страницам.
	/// </summary>
	/// <typeparam name="T">Тип объекта, который будет распределяться по страницам, должен реализовывать <see cref="IDocumentObject"/>.</typeparam>
	public abstract class ObjectsManager<T>: IObjectsManager<T>
		where T: IDocumentObject
	{
		/// <summary>
		/// Возвращает перечислитель по набору объектов <typeparamref name="T"/> в целевом месте назначения <paramref name="placement"/>.
		/// </summary>
		/// <param name="placement">Целевое окружение, в котором объекты будут размещены для последующей печати или отрисовки.</param>
		/// <param name="pageIndex">Страница послеразмещения объектов выбранного типа <typeparamref name="T"/> с учетом <paramref name="placement"/>.</param>
		/// <param name="objects">Выходной перечислитель объектов.</param>
		/// <returns><c>True</c>, если страница с таким номером присутствует в наборе страниц для <paramref name="placement"/>; в противном случае <c>False</c>.</returns>
		public abstract bool TryGetEnumerator(ContentPlacement placement, int pageIndex, out ObjectsEnumerator<T> objects);



		/// <summary>
		/// Возвращает или задает текущее целевое окружение, в котором размещаются объекты типа <typeparamref name="T"/> для последующей печати или отрисовки.
		/// </summary>
		/// <value>
		/// Не представляет собой определяющего значения, учитывается только во время чтения свойств <see cref="DocumentPage.StartLocation"/> или <see cref="DocumentPage.EndLocation"/> <see cref="CurrentPage"/>.
		/// </value>
		/// <returns>
		/// Текущее окружение, представленное значением <see cref="ContentPlacement"/>, константой по умолчанию является <see cref="ContentPlacement.Embedded"/>.
		/// </returns>
		public ContentPlacement CurrentContentPlacement { get; set; }
		/// <summary>
		/// Возвращает или задает текущую страницу, на которой расположен набор объектов типа <typeparamref name="T"/>.
		/// </summary>
		/// <value>
		/// Не является значимым, изменяется только при создании нового перечислителя <see cref="ObjectsEnumerator{T}"/>.
		/// </value>
		/// <returns>
		/// Данные текущей страницы, представленные в виде объекта типа <see cref="DocumentPage"/>.
		/// </returns>
		public DocumentPage CurrentPage { get; set; }
		/// <summary>
		/// Возвращает или задает количество страниц, необходимое для размещения объектов типа <typeparamref name="T"/>.
		/// </summary>
		public int PagesCount { get; set; }

		/// <summary>
		/// Возвращает или устанавливает количество логических колонок для отображения объектов типа <typeparamref name="T"/>.
		/// </summary>
		public int ColumnsCount { get; set; }

		/// <summary>
		/// Возвращает признак изменения входных параметров <paramref name="pagesCount"/>, <paramref name="fullHeight"/>, <paramref name="hiddenHeight"/> с момента последнего вызова <see cref="ObjectsManager{T}.IsChanged"/>.
		/// </summary>
		/// <param name="pagesCount">Количество страниц.</param>
		/// <param name="fullHeight">Полная высота страницы.</param>
		/// <param name="hiddenHeight">Высота страницы сверху и снизу, которая не используется при распределении объектов типа <typeparamref name="T"/>.</param>
		/// <returns><b>True</b> любое входное значение изменилось; в противном случае <b>False</b>.</returns>
		public bool IsChanged(int pagesCount, int fullHeight, int hiddenHeight)
		{
			// The column count is compared to the last stored value too, so changing ColumnsCount
			// alone marks the layout as changed.
			bool changed = PagesCount != pagesCount	|| prevFullHeight != fullHeight || prevHiddenHeight != hiddenHeight || prevColumnsCount != this.ColumnsCount;
			// Each call stores the current values, so a second call with the same arguments
			// returns false.
			PagesCount = pagesCount;
			prevFullHeight = fullHeight;
			prevHiddenHeight = hiddenHeight;
			prevColumnsCount = this.ColumnsCount;
			return changed;
		}



		private int prevFullHeight;
		private int prevHiddenHeight;
		private int prevColumnsCount;
	}
}
