namespace DVBLinkFrontend
{
    /// <summary>
    /// Keys under which gallery and details commands keep their objects in Data, the text pieces the
    /// pages are built from, and the answer the host gives for the first custom dialog button.
    /// </summary>
    internal static class Constants
    {
        public const string CONTAINER_PROPERTY = "container";
        public const string ITEM_PROPERTY = "item";

        public const string SPACE_DELIMITER = " ";
        public const string NEWLINE_DELIMITER = "\n";
        public const string SLASH_DELIMITER = "/";
        public const string COMMA_DELIMITER = ",";

        /// <summary>
        /// Custom dialog buttons answer 100, 101, ... in the order they are listed; Yes is listed
        /// first.
        /// </summary>
        public const int YES_BUTTON_ID = 100;
    }
}
