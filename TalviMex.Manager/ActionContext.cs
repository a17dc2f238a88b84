using System;
using System.Collections.Generic;

namespace TalviMex.Manager
{
  /// <summary>
  /// Contains document-globalized variables.
  /// </summary>
  public class ActionContext : DocumentParams, IDisposable
  {
    /// <summary>
    /// The event occurs when the action requests the plug-ins.
    /// </summary>
    public event PluginsRequestEventHandler PluginsRequested;

    /// <summary>
    /// The event occurs when the error was occured in the action.
    /// </summary>
    public event ErrorOccuredEventHandler ErrorOccured;

    /// <summary>
    /// Gets or sets the action.
    /// </summary>
    /// <value>The action.</value>
    public string Action { get; set; }

    /// <summary>
    /// Gets or sets the generator version.
    /// </summary>
    /// <value>The generator version.</value>
    public Version GeneratorVersion { get; set; }

    /// <summary>
    /// Gets the dependencies for this action/document.
    /// </summary>
    /// <value>The dependencies.</value>
    public List<AssemblyInfo> Dependencies { get; private set; }

    /// <summary>
    /// Gets or sets the type of the fractions.
    /// </summary>
    /// <value>The type of the fractions.</value>
    public FractionsType FractionsTypeNumeric { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to cancel current action.
    /// </summary>
    /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
    public bool Cancel { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to block displaying warnings, prompts in GUI.
    /// </summary>
    /// <value><c>true</c> if suppress UI; otherwise, <c>false</c>.</value>
    public bool SuppressUI { get; set; }

    /// <summary>
    /// Gets or sets the profile.
    /// </summary>
    /// <value>The profile.</value>
    public SessionProfile SessionProfile { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionContext"/> class.
    /// </summary>
    /// <param name="sessionProfile">The session profile.</param>
    public ActionContext(SessionProfile sessionProfile)
    {
      // The session profile is stored as given; a null profile is accepted here.
      SessionProfile = sessionProfile;
      SuppressUI = false;
      // Dependencies is created here so AddDependency can call Contains and Add without a null
      // check until Dispose clears it.
      Dependencies = new List<AssemblyInfo>();
      GeneratorVersion = GlobalProfile.Info.Version;
      // A new context starts at revision 1 with a fresh identifier, so two contexts built from the
      // same profile never share an Id.
      Revision = 1;
      Id = Guid.NewGuid();
    }

    /// <summary>
    /// Adds the dependencies to the list of dependencies for this action, if that not already exist.
    /// </summary>
    /// <param name="info">The dependencies.</param>
    public void AddDependency(AssemblyInfo info)
    {
      // Contains uses the equality of AssemblyInfo, so a duplicate is only skipped if that type
      // treats the two entries as equal.
      if (!Dependencies.Contains(info))
      {
        Dependencies.Add(info);
      }
    }

    /// <summary>
    /// Adds the dependencies to the list of dependencies for this action, if that not already exist.
    /// </summary>
    /// <param name="infos">The dependencies.</param>
    public void AddDependency(IEnumerable<AssemblyInfo> infos)
    {
      // Each item goes through the single-item overload, so duplicates inside infos are also
      // dropped and their first order is kept.
      foreach (AssemblyInfo info in infos)
      {
        AddDependency(info);
      }
    }

    /// <summary>
    /// This event starts when error was occured.
    /// </summary>
    /// <param name="message">Message text.</param>
    /// <returns>Always false.</returns>
    public bool RaiseError(string message)
    {
      if (ErrorOccured != null)
      {
        ErrorOccured(this, message);
      }
      // Returning false lets a caller write "return RaiseError(...)" from a method that reports
      // failure as false.
      return false;
    }

    /// <summary>
    /// This event starts when the action requests the plug-ins.
    /// </summary>
    /// <returns>Always false.</returns>
    public bool RequestPlugins()
    {
      if (PluginsRequested != null)
      {
        PluginsRequested(this);
      }
      // The result never depends on whether any handler was attached.
      return false;
    }

    void IDisposable.Dispose()
    {
      // After disposal Dependencies is null, so any later AddDependency call throws.
      Action = null;
      FileName = null;
      Dependencies = null;
    }
  }
}
