using System;
using System.Collections;
using System.Collections.Generic;

namespace TalviMex.Manager
{
  /// <summary>
  /// Builds the tree of MathExp objects
  /// </summary>
  public abstract class Conversion<T> where T : IPrimitive
  {
    /// <summary>
    /// The <see cref="T"/> objects stack.
    /// </summary>
    private Stack<T> stack;

    /// <summary>
    /// The order of priority.
    /// </summary>
    private int prior;

    /// <summary>
    /// The stack of operands.
    /// </summary>
    private Stack<int> stk;

    /// <summary>
    /// The built result tree.
    /// </summary>
    protected Stack<T> result = null;

    /// <summary>
    /// Creates the operand.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    protected abstract T CreateOperand(string value);

    /// <summary>
    /// Creates the operator.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="child">The child.</param>
    /// <returns></returns>
    protected abstract T CreateOperator(string value, int child);

    /// <summary>
    /// Creates the function.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    protected abstract T CreateFunction(string value);

    protected abstract T CreateBracket(string value);

    protected abstract void PushFromStack(T last);

    /// <summary>
    /// Creates the function.
    /// </summary>
    /// <param name="prev">The previous.</param>
    /// <param name="argsCount">The <see cref="Term.ArgsCount"/>.</param>
    /// <returns></returns>
    protected abstract T CreateFunction(T prev, int argsCount);

    private T PushFromStack(T last, T prev)
    {
      // Only a bracket popped directly above a function closes that call; the argument count
      // collected in stk is then used to build it.
      if(last.Type == TermType.Bracket && prev.Type == TermType.Function)
      {
        return CreateFunction(prev, stk.Pop());
      }
      return prev;
    }

    /// <summary>
    /// Pushes the elements from stack.
    /// </summary>
    private void PushFromStack()
    {
      T last = stack.Pop();
      if (stack.Count > 0)
      {
        T val = PushFromStack(last, stack.Pop());
        // prior takes the priority of the new stack top so the closing-bracket and separator loops
        // know when to stop.
        prior = MathMethods.Priority(val.Text);
        stack.Push(val);
      }
      else
      {
        // An empty stack resets prior to 0, which ends every popping loop in ToPostfix.
        prior = 0;
      }

      PushFromStack(last);
    }

    /// <summary>
    /// Converts the string to the stack of <see cref="T"/> objects.
    /// </summary>
    /// <param name="value">The string value.</param>
    /// <returns>The stack of <see cref="Term"/> objects.</returns>
    public Stack<T> ToPostfix(ref string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        // Empty or null input is replaced by "#" so value[0] below has a character to read; the
        // caller's string is changed too.
        value = "#";
      }

      //start a new one
      //the order of priority
      prior = 0;
      //a stack
      stack = new Stack<T>();
      //the stack of operands
      stk = new Stack<int>();
      //and the built result tree
      result = new Stack<T>();

      string last = " ", elem = " ";
      //the current char
      char c = value[0];

      bool isLastQuotes = false;
      // Quoted text and runs of parameter characters are gathered into a single element instead of
      // being split per character.
      bool isStartQuotes = false, curIsParam = MathMethods.IsParam(ref c);

      //the starting and current symbol to check whether a there is a function
      int i = 0;

      int lastPriority = 0, start = 0, length = value.Length;

      while (i < length)
      {
        if (c == '"')
          isStartQuotes = !isStartQuotes;

        bool isCurQuotes = isStartQuotes || curIsParam;

        if (!isCurQuotes)
          elem = c + "";

        // c now holds the lookahead character, or a space past the end; the function branch
        // depends on it being an opening bracket.
        c = length - 1 > i ? value[i + 1] : ' ';
        curIsParam = isStartQuotes || MathMethods.IsParam(ref c);

        if (isCurQuotes == true)
        {
          // start marks the first character of a quoted or parameter run and is set only when the
          // run begins.
          if (isCurQuotes != isLastQuotes) start = i;
          if (curIsParam == true)
          {
            i++;
            isLastQuotes = isCurQuotes;
            continue;
          }
          // The run ends at i, so the whole run from start is taken as one element.
          elem = value.Substring(start, i - start + 1);
        }

        int priority = MathMethods.Priority(elem);

        //a member of a dataset
        if (priority == 0)
        {
          //add an opening bracket
          if (elem == "(" || elem == "{")
          {
            stack.Push(CreateBracket(elem));

            prior = MathMethods.Priority(elem);
          }

          //add a closing bracket
          else if (elem == ")" || elem == "}")
          {
            // On a closing bracket, operators above the bracket are popped first, then one more
            // pop removes the bracket and may finish a function.
            while (prior > 1)
            {
              PushFromStack();
            }
            PushFromStack();
          }
          else if (elem == GlobalProfile.ArgumentsSeparatorStandard.ToString())
          {
            // A separator adds one to the argument count of the innermost open function; outside
            // any function stk is empty and Pop throws.
            stk.Push(stk.Pop() + 1);

            while (prior > 0)
            {
              PushFromStack();
            }
          }
        }

        //an operator
        else if (priority < 12)
        {
          // b is true when the operator is unary: at the start, after an operand-like element that
          // is not a closing bracket, or after another operator other than "!".
          bool b = i == 0 || (lastPriority == 0 && last != "}" && last != ")") || (lastPriority > 0 && lastPriority < 12 && last != "!");

          if (!b)
          {
            while (prior >= priority)
            {
              PushFromStack();
            }
          }
          // Binary operators get two children; unary ones and "!" get one.
          stack.Push(CreateOperator(elem, !b && elem != "!" ? 2 : 1));

          prior = MathMethods.Priority(elem);
        }

        //a function
        else if (c == '(' || c == '{')
        {
          // The lookahead is rewritten to '{' and is not read again before the next loop pass
          // overwrites it.
          c = '{';

          // A new function starts with one argument; each separator raises the count.
          stk.Push(1);

          while (prior >= priority)
          {
            PushFromStack();
          }
          stack.Push(CreateFunction(elem));//this is a function

          prior = MathMethods.Priority(elem);
        }

        //a number
        else
        {
          result.Push(CreateOperand(elem));
        }

        lastPriority = priority;
        last = elem;
        i++;
        isLastQuotes = isCurQuotes;
      }

      // An opening quote with no closing quote raises an exception.
      if ((isStartQuotes)) throw (new Exception());

      while (stack.Count > 0)
      {
        PushFromStack();
      }

      return result;
    }
  }
}
