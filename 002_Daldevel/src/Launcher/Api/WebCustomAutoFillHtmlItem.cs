namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// An extra form field filled at login: the value goes into the element HtmlControlID of
    /// form FormID whose type is InputType ("text", "password", ...).
    /// </summary>
    public class WebCustomAutoFillHtmlItem
    {
        public WebCustomAutoFillHtmlItem(string name, string htmlControlID, string value, string formID, string inputType, bool prompt)
        {
            Name = name;
            HtmlControlID = htmlControlID;
            Value = value;
            FormID = formID;
            InputType = inputType;
            Prompt = prompt;
        }

        public string Name { get; }
        public string HtmlControlID { get; }
        public string Value { get; }
        public string FormID { get; }
        public string InputType { get; }
        public bool Prompt { get; }
    }
}
