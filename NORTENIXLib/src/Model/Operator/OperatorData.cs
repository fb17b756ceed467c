namespace NORTENIX.Model.Operator
{
    /// <summary>
    /// Who runs a station and how to reach them; every text may be null.
    /// </summary>
    public class OperatorData
    {
        public OperatorData(string name = null, string mailAddressText = null, string phoneNumberText = null, string hours = null)
        {
            Name = name;
            MailAddressText = mailAddressText;
            PhoneNumberText = phoneNumberText;
            Hours = hours;
        }

        public string Name { get; }
        public string MailAddressText { get; }
        public string PhoneNumberText { get; }
        public string Hours { get; }
    }
}
