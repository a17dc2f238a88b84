/*
 * Reports that an operation is not supported for a data type or a pair of types. The exception
 * stores the source type, the optional target type and the operator symbol. It turns them into a
 * Russian or English message depending on the session language. One constructor rebuilds the error
 * with the evaluation context of a failing element and keeps the type details of the inner
 * exception.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Math.Numeric
{
    public class MathTypeCheckException : Manager.MathException
    {
        /// <summary>
        /// Type of the left operand, or the value being converted.
        /// </summary>
        public BaseEntryType From { get; }
        /// <summary>
        /// Second operand type; Undefined when only one type is involved.
        /// </summary>
        public BaseEntryType To { get; }
        /// <summary>
        /// Operator symbol such as "+" or "^"; null marks a failed conversion to To rather than an
        /// operation.
        /// </summary>
        public string Operation { get; }

        public MathTypeCheckException(BaseEntryType from, BaseEntryType to)
            : this(from, to, null)
        {
        }

        public MathTypeCheckException(BaseEntryType from, string operation)
            : this(from, BaseEntryType.Undefined, operation)
        {
        }

        public MathTypeCheckException(BaseEntryType from, BaseEntryType to, string operation)
            : base(Manager.Errors.TypeCheck)
        {
            From = from;
            To = to;
            Operation = operation;
        }

        /// <summary>
        /// Copies the type details from the caught exception and passes the element and evaluation
        /// stack to the base, so the message text stays the same and gains position context.
        /// </summary>
        public MathTypeCheckException(Manager.IPrimitive element, List<Manager.IPrimitive> evaluationStack, MathTypeCheckException ex)
            : base(Manager.Errors.TypeCheck, element, evaluationStack)
        {
            From = ex.From;
            To = ex.To;
            Operation = ex.Operation;
        }

        /// <summary>
        /// Russian text is used only when the language abbreviation is exactly "RUS"; every other
        /// language gets English, and unknown types read as Undefined.
        /// </summary>
        private string GetTypeString(Manager.SessionProfile sessionProfile, BaseEntryType type)
        {
            switch (type)
            {
            	case BaseEntryType.Double:
            		return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Вещественное число (десятичная дробь)" : "Real number (decimal)";
            	case BaseEntryType.Fraction:
            		return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Вещественное число (обыкновенная дробь)" : "Real number (fraction)";
            	case BaseEntryType.Complex:
            		return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Комплексное число" : "Complex number";
            	case BaseEntryType.Infinity:
            		return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Бесконечность" : "Infinity";
            	case BaseEntryType.Matrix:
            		return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Матрица" : "Matrix";
                case BaseEntryType.System:
                    return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Алгебраическая система" : "System of values";
                default:
                    return sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Неопределено" : "Undefined";
            }
        }
        
        private string GetOperationString(Manager.SessionProfile sessionProfile)
        {
            // With no operator recorded, the operation is described as a conversion to the To
            // type, for example "conversion to Matrix".
            if (String.IsNullOrEmpty(Operation))
                return String.Format(sessionProfile.CurrentLanguage.Abbr == "RUS" ? "приведение к типу данных {0}" : "conversion to {0}", GetTypeString(sessionProfile, To));
            return Operation;
        }
        
        public override string GetErrorText(Manager.SessionProfile sessionProfile)
        {
            string result;
            // Uses the one-type wording when there is no operator or no second type. For example,
            // a null Operation with To = Matrix and From = Double gives "Operation (conversion to
            // Matrix) cannot be performed with Real number (decimal)."
            if (String.IsNullOrEmpty(Operation) || To == BaseEntryType.Undefined)
            	result = String.Format(sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Невозможно выполнить операцию ({0}) с типом данных {1}." : "Operation ({0}) cannot be performed with {1}.", GetOperationString(sessionProfile), GetTypeString(sessionProfile, From));
            else
            	result = String.Format(sessionProfile.CurrentLanguage.Abbr == "RUS" ? "Невозможно выполнить операцию ({0}) между типами данных {1} и {2}." : "Operation ({0}) cannot be performed between {1} and {2}.", GetOperationString(sessionProfile), GetTypeString(sessionProfile, From), GetTypeString(sessionProfile, To));
            return result;
        }
    }
}
