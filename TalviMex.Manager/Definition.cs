using System;
using System.Text;

namespace TalviMex.Manager
{
  /// <summary>
  /// Defines a user variable or function.
  /// </summary>
  public class Definition
  {
    private Entry result = null;
    private string name;

    /// <summary>
    /// Gets the function (or variable) name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get { return name; }
      set
      {
        name = value;
        // The name "#" marks the definition as deleted.
        IsDeleted = name == "#";
      }
    }

    /// <summary>
    /// Gets the function answer.
    /// </summary>
    /// <value>The answer.</value>
    public Entry Result
    {
      get { return result; }
      set
      {
        // Any new result clears IsCalculated, so a stored value must be calculated again.
        IsCalculated = false;

        result = value;
        // A null result makes the definition a terminator, and ToString then prints no "=" part.
        IsTerminator = result == null;
        // A result that is the function "line" marks the definition as a program.
        IsProgram = result != null && (result.Type == TermType.Function && result.Text == "line");
      }
    }

    /// <summary>
    /// Gets the function variables.
    /// </summary>
    /// <value>The variables.</value>
    public Term[] Variables { get; set; }

    /// <summary>
    /// Gets the function description.
    /// </summary>
    /// <value>The description.</value>
    public string Description { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is function.
    /// </summary>
    /// <value><c>true</c> if this instance is function; otherwise, <c>false</c>.</value>
    public bool IsFunction
    {
      get
      {
        // Variables must not be null; an empty array means a variable and any length above zero
        // means a function.
        return Variables.Length != 0;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is terminator.
    /// </summary>
    /// <value><c>true</c> if this instance is terminator; otherwise, <c>false</c>.</value>
    public bool IsTerminator { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is deleted.
    /// </summary>
    /// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
    public bool IsDeleted { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is program.
    /// </summary>
    /// <value><c>true</c> if this instance is program; otherwise, <c>false</c>.</value>
    public bool IsProgram { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is in use.
    /// </summary>
    /// <value><c>true</c> if this instance is in use; otherwise, <c>false</c>.</value>
    public bool IsInUse { get; set; }

    public bool IsLocal { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is special.
    /// </summary>
    /// <value><c>true</c> if this instance is special; otherwise, <c>false</c>.</value>
    public bool IsSpecial { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is calculated.
    /// </summary>
    /// <value><c>true</c> if this instance is calculated; otherwise, <c>false</c>.</value>
    public bool IsCalculated { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is argument.
    /// </summary>
    /// <value><c>true</c> if this instance is argument; otherwise, <c>false</c>.</value>
    public bool IsArgument { get; set; }

    /// <summary>
    /// Gets the depth of this definition.
    /// </summary>
    /// <value>The depth.</value>
    public int Depth { get; set; }

    public Definition(Definition value)
      : this(value.Name, value.Variables, value.Result, value.Description, value.IsSpecial)
    {
      // Copying IsCalculated after the constructor overrides the false value set by the Result
      // setter.
      IsCalculated = value.IsCalculated;
    }

    /// <summary>
    /// A null or empty answer array gives a null result, which makes the definition a terminator.
    /// </summary>
    public Definition(string name, Term[] answer, Term[] variables) : this(name, variables, (answer != null && answer.Length != 0) ? Entry.Create(answer) : null, string.Empty, false)
    {
    }

    public Definition(string name, Term[] variables, Entry answer) : this(name, variables, answer, string.Empty, false)
    {
    }

    public Definition(string name, Term[] variables, Entry result, string description, bool isSpecial)
    {
      // Name and Result go through their setters, so IsDeleted, IsTerminator and IsProgram are
      // derived at this point.
      Name = name;
      Result = result;
      Variables = variables;
      IsInUse = false;
      IsSpecial = isSpecial;
      Description = description;
      Depth = 0;
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder(Name);

      if (IsFunction)
      {
        sb.Append("(");
        for (int i = 0; i < Variables.Length; i++)
        {
          if (i > 0)
            sb.Append(GlobalProfile.ArgumentsSeparatorStandard);

          sb.Append(Variables[i].ToString());
        }
        sb.Append(")");
      }

      if (!IsTerminator)
        sb.Append("=" + Result.ToString());

      // " (*)" marks a definition that is in use.
      if (IsInUse)
        sb.Append(" (*)");

      return sb.ToString();
    }

    /// <summary>
    /// Converts the definition to the term.
    /// </summary>
    /// <returns></returns>
    public Term ToTerm()
    {
      // The term's argument count is the number of variables, 0 for a plain variable.
      return new Term(Name, IsFunction ? TermType.Function : TermType.Operand, Variables.Length);
    }
  }
}
