/*
 * Static helpers for the expression engine. They classify tokens with number tests, operator
 * priorities and parameter characters, and they swap between the user's standard decimal symbol
 * and the system one. They also print doubles as long fixed-point text and turn decimals into
 * reduced fractions. Overloads without a profile use the GlobalProfile standard symbols.
 * DoubleToFraction scales a value by powers of ten until it is whole, then FractionReduction
 * divides out the greatest common divisor.
 */
using System;
using System.Globalization;

namespace TalviMex.Manager
{
	public class MathMethods
	{
		public static bool IsNumber(string value)
		{
			return IsNumber(value, GlobalProfile.DecimalSymbolStandard);
		}

		public static bool IsNumber(SessionProfile sessionProfile, string value)
		{
			return IsNumber(value, sessionProfile.DecimalSymbol);
		}

		/// <summary>
		/// Every character must be a Unicode numeric character or the decimal symbol. The symbol's
		/// count and position are not checked, so "." alone and "1.2.3" both return true, and "i"
		/// and "∞" count as numbers.
		/// </summary>
		static bool IsNumber(string value, char decimalSymbol)
		{
			if (String.IsNullOrEmpty(value))
				return false;

			if (value == "i" || value == "∞")
				return true;

			for (int i = 0; i < value.Length; i++)
				if (!Char.IsNumber(value[i])									// 0..9 or ٠..٩ for example !
					&& value[i] != decimalSymbol)
					return false;
			return true;
		}

		public static int Priority(string value) { return Priority(value, GlobalProfile.ArgumentsSeparatorStandard); }

		/// <summary>
		/// Определение приоритета операций
		/// </summary>
		/// <param name="value">Операция</param>
		/// <returns></returns>
		public static int Priority(string value, char argSeparator)
		{
			// This test runs before the switch, so if the separator matches a listed operator, it
			// still gets 0.
			if (value == argSeparator.ToString())
				return 0;	// Id est: simply separator, not argument separator
			switch (value)
			{
				case "(":
				case "{":
				case ")":
				case "}":
					return 0;
				case "=":
					return 1;
				case "@":
					return 2;
				case "|":
					return 3;
				case "&":
					return 4;
				case "≈":
				case "≉":
				case "≡":
				case "≠":
				case ":":
					return 5;
				case "¤":
				case "<":
				case ">":
				case "≤":
				case "≥":
					return 6;
				case "±":
				case "∓":
				case "$":
				case "+":
				case "-":
					return 7;
				case "*":
				case "†":
					return 8;
				case "/":
					return 9;
				case "^":
					return 10;
				case "!":
				case "¬":
					return 11;
				default:
					return 12;
			}
		}

		/// <summary>
		/// A parameter character is any character other than a space that Priority does not list,
		/// which means it lands in the default priority of 12.
		/// </summary>
		public static bool IsParam(ref char value)
		{
			return value != ' ' && Priority(value.ToString()) == 12;
		}

		public static bool IsTextOrNumber(string value)
		{
			// An empty string throws at value[0], because the StartsWith test fails first and the
			// index is read next.
			return value.StartsWith("\"")
				|| Char.IsDigit(value[0]) || value[0] == GlobalProfile.DecimalSymbolStandard || value == "∞";
		}

		public static bool IsTextOrNumber(IPrimitive value)
		{
			return IsTextOrNumber(value.Text);
		}

        public static double ParseString(string text)
        {
            // The invariant culture is used, so '.' is the decimal point whatever the user's
            // settings are.
            return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        }

		/// <summary>
		/// Преоращения числа в строку со всеми разделителями точки/запятая
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string LongNumber(double value)
		{
			// The custom format prints at least one integer digit, drops trailing fractional zeros
			// and never uses exponent notation; for example, 2.5 becomes "2.5" before its
			// separator is swapped to the user's.
			return SetUserSeparator(value.ToString("0.###################################################################################################################################################################################################################################################################################################################################################"));
		}

		public static string LongNumber15(double value)
		{
			// Same as LongNumber but rounded to at most 15 fractional digits.
			return SetUserSeparator(value.ToString("0.###############"));
		}

		public static string LongNumberSystem(double value)
		{
			// Infinities throw overflow errors picked by sign. NaN is not tested here and is
			// passed to the formatter, and the system separator is kept.
			if (Double.IsInfinity(value))
			{
				if (value > 0)
					throw new GeneralException(Errors.ResultIsAboveMaxAllowedPositiveNumber);
				else
					throw new GeneralException(Errors.ResultIsBelowMinAllowedNegativeNumber);
			}
			return value.ToString("0.###################################################################################################################################################################################################################################################################################################################################################");
		}

		public static string LongNumberSystem15(double value)
		{
			if (Double.IsInfinity(value))
			{
				if (value > 0)
					throw new GeneralException(Errors.ResultIsAboveMaxAllowedPositiveNumber);
				else
					throw new GeneralException(Errors.ResultIsBelowMinAllowedNegativeNumber);
			}
			return value.ToString("0.###############");
		}

		public static string SetSystemSeparator(string value)
		{
            // A quoted text literal, at least two characters long with a '"' at each end, is
            // returned unchanged so its characters keep their meaning. Otherwise each standard
            // symbol is replaced; SetUserSeparator does the reverse.
            if (!string.IsNullOrEmpty(value) && value.Length >= 2 && value[0] == '\"' && value[value.Length - 1] == '\"')
                return value;

            return value.Replace(GlobalProfile.DecimalSymbolStandard, GlobalProfile.DecimalSymbolSystem);
		}

		public static string SetUserSeparator(string value)
		{
			if (!String.IsNullOrEmpty(value) && value.Length >= 2 && value[0] == '\"' && value[value.Length - 1] == '\"')
				return value;
			
			return value.Replace(GlobalProfile.DecimalSymbolSystem, GlobalProfile.DecimalSymbolStandard);
		}

        		/// <summary>
		/// Метод сокращения дробей.
		/// </summary>
		/// <param name="num">Числитель.</param>
		/// <param name="den">Знаменатель.</param>
		public static void FractionReduction(ref double num, ref double den)
		{
			// Reduces by the GCD and moves the sign to the numerator. For example, 6/-4 becomes
			// -6/4, the GCD is 2, and the result is -3/2. A zero numerator gives 0/1.
			if (Double.IsNaN(num) || Double.IsInfinity(num) || Double.IsNaN(den) || Double.IsInfinity(den))
				throw new GeneralException(Errors.ResultIsAboveMaxAllowedPositiveNumber);

			if (den == 0)
				throw new GeneralException(Errors.DivisionByZero);

			if (num == 0)
			{
				den = 1;
				return;
			}

			double n = num, d = den;
			if (d < 0)
			{
				n = -n;
				d = -d;
			}
			// A denominator of 1 or a numerator of 1 is already in lowest terms, so the GCD search
			// is skipped.
			if (d != 1 && n != 1)
			{
				double t = System.Math.Abs(n);
				double v = System.Math.Abs(d);
				// This is Euclid's algorithm on absolute values. When one value reaches zero, the
				// other holds the GCD, so t+v equals it.
				while (t != 0 && v != 0)
				{
					if (t > v)
						t = t % v;
					else
						v = v % t;
				}
				n /= (t + v);
				d /= (t + v);
			}

			// If the division gave a non-finite value, num and den keep their input values.
			if (!Double.IsNaN(n) && !Double.IsInfinity(n) && !Double.IsNaN(d) && !Double.IsInfinity(d))
			{
				num = n;
				den = d;
			}
		}

		public static void DoubleToFraction(double value, out double num, out double den)
		{
			// The default keeps values with up to 10 decimal places.
			MathMethods.DoubleToFraction(value, 10, out num, out den);
			return;
		}

		/// <summary>
		/// Преобразование десятиричной дроби в смешанную дробь.
		/// </summary>
		/// <param name="value">Число.</param>
		/// <param name="num">Числитель.</param>
		/// <param name="den">Знаменатель.</param>
		public static void DoubleToFraction(double value, int round, out double num, out double den)
		{
			if (Double.IsNaN(value) || Double.IsInfinity(value))
				throw new GeneralException(Errors.ResultIsAboveMaxAllowedPositiveNumber);

			// Whole values, and values with more decimals than round (those that change when
			// rounded to round places), come back as value/1. A negative round turns off the
			// second test.
			if (
					value % 1 == 0
					||
					(round >= 0 && value != System.Math.Round(value, round))
				)
			{
				num = value;
				den = 1;
				return;
			}

			double dNum = value;
			double dDen = 1;

			string str = value.ToString("R");
			// "R" may print small values in exponent form, such as 1E-05. Both parts are
			// multiplied by 10 until the round-trip text has no "E".
			while (str.LastIndexOf("E") > 0)
			{
				dNum = dNum * 10;
				dDen = dDen * 10;
				str = dNum.ToString("R");
			}
			int len = 0;
			// len counts the leading digits, and each character after the separator adds one more
			// factor of 10. For example, "0.75" has len 1, giving 2 steps and 75/100, which
			// reduces to 3/4.
			while (Char.IsDigit(str[len]))
				len++;
			for (int i = str.Length - len - 1; i > 0; i--)
			{
				dNum = dNum * 10;
				dDen = dDen * 10;
			}
			// Rounding clears floating error left by the repeated multiplications before the
			// fraction is reduced.
			num = System.Math.Round(dNum);
			den = dDen;
			FractionReduction(ref num, ref den);
		}
	}
}
