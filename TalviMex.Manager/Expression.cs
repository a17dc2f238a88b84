namespace TalviMex.Manager
{
  public class Expression
  {
    /// <summary>
    /// Splits array by specified value.
    /// </summary>
    /// <param name="values">The array.</param>
    /// <param name="index">The index of value to split.</param>
    /// <returns>The splitted array.</returns>
    public static Term[][] Split(Term[] values, int index)
    {
      int dummy;
      return Split(values, index, out dummy);
    }

    /// <summary>
    /// Splits array by specified value.
    /// </summary>
    /// <param name="values">The array.</param>
    /// <param name="index">The index of value to split.</param>
    /// <param name="globalrev">Additional return value - index of element to return with terminator element.</param>
    /// <returns>The splitted array.</returns>
    public static Term[][] Split(Term[] values, int index, out int globalrev)
    {
      return Split(values, index, out globalrev, 0);
    }

    /// <summary>
    /// Splits array by specified value.
    /// </summary>
    /// <param name="values">The array.</param>
    /// <param name="index">The index of value to split.</param>
    /// <param name="argsToReturn">The number of groups required. If 0, the return array's length will be as the number of arguments of function which value index specified.</param>
    /// <param name="globalrev">Additional return value - index of element to return with terminator element.</param>
    /// <returns>The splitted array.</returns>
    public static Term[][] Split(Term[] values, int index, out int globalrev, int argsToReturn)
    {
      globalrev = 0;

      // With argsToReturn 0 the group count comes from the function at index, whose arguments lie
      // to its left in postfix order.
      int n = argsToReturn > 0 ? argsToReturn : values[index].ArgsCount;

      int befarg = n - 1;
      int current = befarg;

      int end = index - 1;

      Term[][] args = new Term[n][];

      // Walking left, n counts operands still owed; each term adds ArgsCount - 1. For "a b +" at
      // index 2 with 2 args, n starts at 2, "b" gives 1, and that completes the last group.
      for (int i = index - 1; i >= 0 && n > 0; i--)
      {
        n += values[i].ArgsCount - 1;

        // When n falls to befarg, the terms from i to end form one whole argument; groups fill
        // from the last argument back to the first.
        if (n == befarg)
        {
          args[current] = new Term[end - i + 1];

          for (int j = i, k = 0; j <= end; j++, k++)
          {
            args[current][k] = values[j];

            // globalrev counts every term copied into groups, so the caller can find where the
            // arguments begin.
            globalrev++;
          }

          befarg--;
          current--;
          end = i - 1;
        }
      }

      return args;
    }

    /// <summary>
    /// Returns the zero-based index of the first occurrence in arrays of IEntry objects.
    /// </summary>
    /// <param name="source">The source array.</param>
    /// <param name="values">The values to search.</param>
    /// <returns>The zero-based index of the found value; -1 if occurence was not found.</returns>
    public static int IndexOf(Term[] source, Term[] values)
    {
      int dummy;
      return IndexOf(source, values, 0, out dummy);
    }

    public static int IndexOf(Term[] source, Term[] values, int startIndex)
    {
      int dummy;
      return IndexOf(source, values, startIndex, out dummy);
    }

    public static int IndexOf(Term[] source, Term[] values, int startIndex, out int searchIndex)
    {
      for (int i = startIndex; i < source.Length; i++)
      {
        for (int j = 0; j < values.Length; j++)
        {
          // Terms are compared with ==, which is reference equality unless Term overloads the
          // operator.
          if (source[i] == values[j])
          {
            searchIndex = j;
            return i;
          }
        }
      }
      searchIndex = -1;
      return -1;
    }

    /// <summary>
    /// Checks the definition.
    /// </summary>
    /// <param name="leftPart">The left part.</param>
    /// <param name="arguments">The arguments.</param>
    /// <param name="variables">The variables.</param>
    /// <returns></returns>
    public static int CheckDefinition(Entry leftPart, out Entry[] arguments, out Term[] variables)
    {
      arguments = leftPart.Items;

      if (leftPart.Text == Functions.El)
      {
        if (leftPart.ArgsCount == 2 || leftPart.ArgsCount == 3)
        {
          if (arguments[0].ArgsCount == 0)
          {
            variables = new Term[0];
            // An El form with 2 or 3 arguments whose first argument has no arguments is not a
            // function definition and returns -1.
            return -1;
          }
        }
      }

      if (leftPart.Text == Functions.Mat)
      {
        if (leftPart.ArgsCount > 2)
        {
          variables = new Term[0];
          return -1;
        }
      }

      //the case f(x[,y...])
      variables = new Term[leftPart.ArgsCount];

      for (int i = 0; i < arguments.Length; i++)
      {
        if (arguments[i].Type == TermType.Function)
        {
          // A one-argument function whose innermost first item starts with a digit becomes a term
          // whose argument count is that number.
          if (arguments[i].ArgsCount == 1 && char.IsDigit(arguments[i].GetVeryFirstLeast().Text[0]))
          {
            variables[i] = new Term(arguments[i].Text, arguments[i].Type, System.Convert.ToInt32(arguments[i].GetVeryFirstLeast().Text));
          }
          else
          {
            variables[i] = arguments[i].ToTerm();
          }
        }
        else if (arguments[i].Type == TermType.Operand)
        {
          if (!MathMethods.IsTextOrNumber(arguments[i].GetVeryFirstLeast()))
          {//If isn't a number
            variables[i] = arguments[i].GetVeryFirstLeast().ToTerm();
          }
          else return i;
        }
        else return i;
      }
      // Returning the count means every argument became a variable.
      return variables.Length;
    }
  }
}
