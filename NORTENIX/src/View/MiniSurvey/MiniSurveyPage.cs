/*
 * Builds the survey page on its first appearance. It fetches the survey through a connector that
 * matches the connection state and wraps it in a view model. It then adds a label per question,
 * followed by an entry bound to the answer for free-text questions, or otherwise one button per
 * possible answer and a label that shows the choice. An OK button runs the view model's command.
 */
using NORTENIX.ViewModel.MiniSurvey;
using Xamarin.Forms;

namespace NORTENIX.View.MiniSurvey
{
    /// <summary>
    /// The questions the last return brought; an answer is picked or typed, OK sends them.
    /// </summary>
    public class MiniSurveyPage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Content is set only at the end, so a later appearance keeps the built page and any
            // answers given instead of fetching the survey again.
            if (Content != null)
            {
                return;
            }

            var model = App.ModelRoot;
            var survey = (await model.GetConnector(model.GetIsConnected()).Query.GetMiniSurveyAsync()).Response;
            // The view model gets functions, not a fixed connector, so it reads the connection
            // state and gets a matching connector when it needs them.
            var viewModel = new MiniSurveyViewModel(survey, isConnected => model.GetConnector(isConnected), () => model.GetIsConnected(), new PageViewService(this));
            Title = viewModel.Title;

            var content = new StackLayout { Padding = 10, Children = { new Label { Text = viewModel.Subtitle } } };
            foreach (var question in viewModel.Questions)
            {
                content.Children.Add(new Label { Text = question.Question, FontAttributes = FontAttributes.Bold });
                if (question.IsFreeText)
                {
                    var entry = new Entry { AutomationId = question.Key, BindingContext = question };
                    entry.SetBinding(Entry.TextProperty, nameof(QuestionViewModel.Answer));
                    content.Children.Add(entry);
                    continue;
                }
                var chosen = new Label();
                foreach (var answer in question.PossibleAnswers)
                {
                    // Each lambda captures its own question, answer and label, since foreach makes
                    // a fresh variable on each pass.
                    content.Children.Add(new Button { Text = answer, Command = new Command(() => { question.Answer = answer; chosen.Text = $"Gewählt: {answer}"; }) });
                }
                content.Children.Add(chosen);
            }
            content.Children.Add(new Label { Text = viewModel.Footer });
            content.Children.Add(new Button { Text = "OK", Command = viewModel.OnOk });
            Content = new ScrollView { Content = content };
        }
    }
}
