/*
 * Maps each view type value to the page class that shows it, for the view service to create pages
 * by reflection.
 */
using System;
using NORTENIX.View.BikesAtStation;
using NORTENIX.View.Contact;
using NORTENIX.View.CopriWebView;
using NORTENIX.View.Info;
using NORTENIX.View.MiniSurvey;

namespace NORTENIX.View
{
    public static class ViewTypesTypeProvider
    {
        /// <summary>
        /// The page of a view type; every one has a public parameterless constructor.
        /// </summary>
        public static Type GetViewType(ViewTypes viewType)
        {
            // Each case names a page type that must have a public parameterless constructor, since
            // the view service creates it with Activator.CreateInstance.
            switch (viewType)
            {
                case ViewTypes.BikesAtStation:
                    return typeof(BikesAtStationPage);
                case ViewTypes.MiniSurvey:
                    return typeof(MiniSurveyPage);
                case ViewTypes.SelectStationPage:
                    return typeof(SelectStationPage);
                case ViewTypes.RegisterPage:
                    return typeof(RegisterPage);
                case ViewTypes.PasswordForgottenPage:
                    return typeof(PasswordForgottenPage);
                case ViewTypes.ManageAccountPage:
                    return typeof(ManageAccountPage);
                case ViewTypes.InfoPage:
                    return typeof(InfoPage);
                default:
                    // A view type without a case lands here, so it needs a case before it can be
                    // pushed.
                    throw new ArgumentException($"No page for view type {viewType}.");
            }
        }
    }
}
