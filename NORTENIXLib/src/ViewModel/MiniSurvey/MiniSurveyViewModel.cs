/*
 * Presents a survey's title, subtitle, footer and questions and, on OK, sends the answers given
 * through a connector and closes the modal page. The questions are wrapped in QuestionViewModel
 * once, in the constructor. Submit reads each question's answer, sends the non-empty ones keyed by
 * question key, and shows a warning if sending throws.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.Model.Connector;
using NORTENIX.Model.MiniSurvey;
using NORTENIX.MultilingualResources;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.MiniSurvey
{
    /// <summary>
    /// The short survey a return brought: its questions, and OK sends the answers given and
    /// closes the modal page.
    /// </summary>
    public class MiniSurveyViewModel
    {
        private MiniSurveyModel Survey { get; }
        private Func<bool, IConnector> ConnectorFactory { get; }
        private Func<bool> IsConnectedDelegate { get; }
        private IViewService ViewService { get; }

        public MiniSurveyViewModel(MiniSurveyModel survey, Func<bool, IConnector> connectorFactory, Func<bool> isConnected, IViewService viewService)
        {
            // Every dependency is required; a null one throws ArgumentException.
            Survey = survey ?? throw new ArgumentException("Can not instantiate mini survey view model- object. No survey available.");
            ConnectorFactory = connectorFactory ?? throw new ArgumentException("Can not instantiate mini survey view model- object. No connector available.");
            IsConnectedDelegate = isConnected ?? throw new ArgumentException("Can not instantiate mini survey view model- object. No connection state available.");
            ViewService = viewService ?? throw new ArgumentException("Can not instantiate mini survey view model- object. No view available.");
            // Built once, so answers entered on the page stay in these objects until Submit reads
            // them.
            Questions = survey.Questions.Select(x => new QuestionViewModel(x.Key, x.Value)).ToList();
        }

        public string Title => Survey.Title;

        public string Subtitle => Survey.Subtitle;

        public string Footer => Survey.Footer;

        public IList<QuestionViewModel> Questions { get; }

        /// <summary>
        /// A new command is made on each read of the property.
        /// </summary>
        public ICommand OnOk => new Command(async () => await Submit());

        /// <summary>
        /// Questions left unanswered are left out. The page closes also when sending failed: the
        /// survey is the rider's free choice.
        /// </summary>
        private async Task Submit()
        {
            try
            {
                var answers = Questions.Where(x => x.GetAnswer() != null).ToDictionary(x => x.Key, x => x.GetAnswer());
                // The connector is chosen by the connection state at the time of sending.
                await ConnectorFactory(IsConnectedDelegate()).Command.DoSubmitMiniSurvey(Survey.Id, answers);
            }
            catch (Exception e)
            {
                Log.ForContext<MiniSurveyViewModel>().Error("Submitting mini survey failed. {Exception}", e);
                await ViewService.DisplayAdvancedAlert(AppResources.MessageWaring, "Ihre Antworten konnten nicht gesendet werden.", e.Message, AppResources.MessageAnswerOk);
            }

            try
            {
                // A failure to close is only logged.
                await ViewService.PopModalAsync();
            }
            catch (Exception e)
            {
                Log.ForContext<MiniSurveyViewModel>().Error("Closing mini survey failed. {Exception}", e);
            }
        }
    }
}
