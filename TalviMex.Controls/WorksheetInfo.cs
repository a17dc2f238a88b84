/*
 * Worksheet metadata that adds a language abbreviation to DocumentMetaData. Instances can be built
 * from a language alone, as a copy of another instance, or from every field at once.
 */
using TalviMex.Manager;

namespace TalviMex.Controls
{
    public class WorksheetInfo : DocumentMetaData {
        public string LanguageAbbr { get; set; }

        public WorksheetInfo(string languageAbbr) {
            LanguageAbbr = languageAbbr;
        }

        /// <summary>
        /// Copies the language and six text fields from value; a null value throws
        /// NullReferenceException in the chained call before anything is set.
        /// </summary>
        public WorksheetInfo(WorksheetInfo value)
            : this(value.LanguageAbbr) {
            Title = value.Title;
            Author = value.Author;
            Translator = value.Translator;
            Description = value.Description;
            Company = value.Company;
            Keywords = value.Keywords;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so LanguageAbbr is set before the six text
        /// fields are assigned.
        /// </summary>
        public WorksheetInfo(string languageAbbr, string title, string author, string translator, string description, string company, string keywords)
            : this(languageAbbr) {
            Title = title;
            Author = author;
            Translator = translator;
            Description = description;
            Company = company;
            Keywords = keywords;
        }
    }
}
