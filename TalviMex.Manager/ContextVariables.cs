using System;

namespace TalviMex.Manager
{
  /// <summary>
  /// Stores current renderer context properties.
  /// </summary>
  public class ContextVariables
  {
    /// <summary>
    /// All identity and metadata properties read through this context when accessed, so they
    /// reflect its current values.
    /// </summary>
    private readonly MetaContext metaContext;

    /// <summary>
    /// Gets the current page number.
    /// </summary>
    /// <value>The current page number.</value>
    public int CurrentPage { get; }

    /// <summary>
    /// Gets the total pages count.
    /// </summary>
    /// <value>The total pages count.</value>
    public int PagesCount { get; }

    /// <summary>
    /// Gets the file identifier.
    /// </summary>
    /// <value>The file identifier.</value>
    public Guid Id => metaContext.DocParams.Id;

    /// <summary>
    /// Gets the revision number.
    /// </summary>
    /// <value>The revision number.</value>
    public int Revision => metaContext.DocParams.Revision;

    /// <summary>
    /// Gets the name of current file.
    /// </summary>
    /// <value>The name of file.</value>
    public string FileName => metaContext.DocParams.FileName;

    /// <summary>
    /// Gets the author.
    /// </summary>
    /// <value>The author.</value>
    public string Author => metaContext.MetaData.Author;

    /// <summary>
    /// Gets the company.
    /// </summary>
    /// <value>The company.</value>
    public string Company => metaContext.MetaData.Company;

    /// <summary>
    /// Gets the keywords.
    /// </summary>
    /// <value>The keywords.</value>
    public string Keywords => metaContext.MetaData.Keywords;

    /// <summary>
    /// Gets the title.
    /// </summary>
    /// <value>The title.</value>
    public string Title => metaContext.MetaData.Title;

    /// <summary>
    /// Gets the translator.
    /// </summary>
    /// <value>The translator.</value>
    public string Translator => metaContext.MetaData.Translator;

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description => metaContext.MetaData.Description;

    /// <summary>
    /// Initializes a new instance of the <see cref="ContextVariables"/> class.
    /// </summary>
    /// <param name="currentPage">The current page.</param>
    /// <param name="pagesCount">The pages count.</param>
    /// <param name="metaContext">Params context.</param>
    public ContextVariables(int currentPage, int pagesCount, MetaContext metaContext)
    {
      CurrentPage = currentPage;
      PagesCount = pagesCount;
      this.metaContext = metaContext;
    }

    /// <summary>
    /// Empty is a shared, writable static field with page 0 of 0 and default document params; all
    /// its metadata strings and FileName are null.
    /// </summary>
    public static ContextVariables Empty = new ContextVariables(0, 0, new MetaContext(new DocumentParams(), new DocumentMetaData()));
  }
}
