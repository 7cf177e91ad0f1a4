namespace Brimeto.Empower.Hub.DataObjects
{
    /// <summary>
    /// One line of a content provider's custom data as the details view shows it: a prompt and
    /// its value, both as text.
    /// </summary>
    public class CustomDataObject
    {
        #region Constructor

        public CustomDataObject(string prompt, string value)
        {
            Prompt = prompt;
            Value = value;
        }

        #endregion

        #region Properties

        public string Prompt { get; }

        public string Value { get; }

        #endregion
    }
}
