/*
 * Base error that carries an Errors code. Its message is the name of the code, and its display
 * text is looked up in the current language's error strings by the code's numeric value.
 */
using System;

namespace TalviMex.Manager {
public class GeneralException : Exception {
	public override string Message {
		get {
			return ErrorId.ToString();
		}
	}

	public Errors ErrorId;

	public GeneralException(Errors errorId) {
		ErrorId = errorId;
	}

	public virtual string GetErrorText(SessionProfile sessionProfile) {
		if (ErrorId == Errors.None)
			return string.Empty;
		return sessionProfile.CurrentLanguage.StringsErrors[(int)ErrorId];
	}

	public static string GetErrorText(SessionProfile sessionProfile, Errors inc) {
		if (inc == Errors.None)
			return string.Empty;
		return sessionProfile.CurrentLanguage.StringsErrors[(int)inc];
	}

	/// <summary>
	/// Any exception outside this hierarchy counts as a critical error.
	/// </summary>
	public static Errors GetErrorId(Exception e) {
		if (!(e is GeneralException))
			return Errors.CriticalError;
		return (e as GeneralException).ErrorId;
	}
}
}
