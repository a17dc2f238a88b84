namespace TalviMex.Manager
{
  /// <summary>
  /// Stores document (worksheet) properties (can change before serialization).
  /// </summary>
  public class DocumentMetaData
  {
    /// <summary>
    /// Gets or sets the name of document''s author.
    /// </summary>
    /// <value>The author name.</value>
    public string Author { get; set; }

    /// <summary>
    /// Gets or sets the name of author''s company.
    /// </summary>
    /// <value>The company name.</value>
    public string Company { get; set; }

    /// <summary>
    /// Gets or sets some keywords.
    /// </summary>
    /// <value>The keywords.</value>
    public string Keywords { get; set; }

    /// <summary>
    /// Gets or sets the title of document.
    /// </summary>
    /// <value>The title.</value>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the translator name.
    /// </summary>
    /// <value>The translator.</value>
    public string Translator { get; set; }

    /// <summary>
    /// Gets or sets the description of document.
    /// </summary>
    /// <value>The description.</value>
    public string Description { get; set; }
  }
}
