using System.Collections.Generic;
using System.Linq;
using NORTENIX.Model.MiniSurvey;

namespace NORTENIX.ViewModel.MiniSurvey
{
    /// <summary>
    /// One question of the mini survey: one answer to pick, or free text to enter.
    /// </summary>
    public class QuestionViewModel
    {
        private QuestionModel Model { get; }

        public QuestionViewModel(string key, QuestionModel question)
        {
            Key = key;
            Model = question;
        }

        public string Key { get; }

        public string Question => Model.Question;

        public bool IsCheckOne => Model.Type == QuestionModel.QuestionType.CheckOne;

        public bool IsFreeText => Model.Type == QuestionModel.QuestionType.FreeText;

        /// <summary>
        /// The texts of the answers to pick from.
        /// </summary>
        public IList<string> PossibleAnswers => Model.PossibleAnswers.Values.ToList();

        /// <summary>
        /// The answer picked (one of PossibleAnswers) or the text entered.
        /// </summary>
        public string Answer { get; set; }

        /// <summary>
        /// What is sent: the key of the answer picked or the text entered; null if none.
        /// </summary>
        internal string GetAnswer()
        {
            if (string.IsNullOrWhiteSpace(Answer))
                return null;

            return IsCheckOne
                ? Model.PossibleAnswers.FirstOrDefault(x => x.Value == Answer).Key
                : Answer.Trim();
        }
    }
}
