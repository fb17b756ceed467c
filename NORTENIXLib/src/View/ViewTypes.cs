namespace NORTENIX.View
{
    /// <summary>
    /// The pages a view model pushes; the app maps each to its page type.
    /// </summary>
    public enum ViewTypes
    {
        BikesAtStation,
        MiniSurvey,
        SelectStationPage,
        RegisterPage,
        PasswordForgottenPage,
        ManageAccountPage,
        InfoPage,
    }
}
