namespace Brimeto.Empower.Hub.SDK
{
    /// <summary>
    /// One extra detail a content provider shows for its module: a prompt and its value.
    /// </summary>
    public class CustomData
    {
        #region Enums

        public enum CustomDataType
        {
            /// <summary>
            /// Not shown.
            /// </summary>
            None,

            /// <summary>
            /// Value is shown as one string.
            /// </summary>
            String,

            /// <summary>
            /// Value is a list of strings (an IEnumerable of string), shown one item per line.
            /// </summary>
            StringList
        }

        #endregion

        #region Constructor

        public CustomData(string prompt, object value, CustomDataType dataType)
        {
            Prompt = prompt;
            Value = value;
            DataType = dataType;
        }

        #endregion

        #region Properties

        public string Prompt { get; set; }

        public object Value { get; set; }

        public CustomDataType DataType { get; set; }

        #endregion
    }
}
