using System;

namespace TalviMex.Manager
{
  /// <summary>
  /// Stores document params (which can't be modyfied).
  /// </summary>
  public class DocumentParams
  {
    /// <summary>
    /// Gets or sets the docId.
    /// </summary>
    /// <value>The document id.</value>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the revision number.
    /// </summary>
    /// <value>The revision number.</value>
    /// <remarks>This field value must be set to 1 before worksheet was saved first time.</remarks>
    public int Revision { get; set; }

    /// <summary>
    /// Gets or sets the name of file with document.
    /// </summary>
    /// <value>The name of file.</value>
    public string FileName { get; set; }
  }
}
