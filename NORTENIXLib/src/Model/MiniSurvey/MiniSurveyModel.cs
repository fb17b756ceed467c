using System.Collections.Generic;

namespace NORTENIX.Model.MiniSurvey
{
    /// <summary>
    /// The short survey a return may bring; no questions means none to show.
    /// </summary>
    public class MiniSurveyModel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Footer { get; set; }

        /// <summary>
        /// The questions by key, in the order the backend sent them.
        /// </summary>
        public Dictionary<string, QuestionModel> Questions { get; } = new Dictionary<string, QuestionModel>();
    }

    public class QuestionModel
    {
        public enum QuestionType
        {
            /// <summary>One of the answers is chosen.</summary>
            CheckOne,
            /// <summary>The answer is free text.</summary>
            FreeText,
        }

        public string Question { get; set; }
        public QuestionType Type { get; set; }

        /// <summary>
        /// The answers offered, by key.
        /// </summary>
        public Dictionary<string, string> PossibleAnswers { get; } = new Dictionary<string, string>();
    }
}
