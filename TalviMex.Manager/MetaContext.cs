namespace TalviMex.Manager
{
  /// <summary>
  /// Extends the <see cref="DocumentParams"/> class with the <see cref="DocumentMetaData"/> class.
  /// </summary>
  public class MetaContext
  {
    /// <summary>
    /// Gets the document params.
    /// </summary>
    /// <value>The document params.</value>
    public DocumentParams DocParams { get; }

    /// <summary>
    /// Gets the document meta data.
    /// </summary>
    /// <value>The document meta data.</value>
    public DocumentMetaData MetaData { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MetaContext"/> class.
    /// </summary>
    /// <param name="docParams">The document params.</param>
    /// <param name="metaData">The document meta data.</param>
    public MetaContext(DocumentParams docParams, DocumentMetaData metaData)
    {
      // Both parts are stored by reference, so changes made later through them show up in every
      // ContextVariables built on this context.
      DocParams = docParams;
      MetaData = metaData;
    }
  }
}
