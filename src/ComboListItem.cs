namespace CommonFuncs
{
    /// <summary>
    /// An item of a combo box: Name is its value, UIName what the box shows.
    /// </summary>
    public class ComboListItem
    {
        /// <summary>
        /// The identifying value callers match on; UIName is only for display.
        /// </summary>
        public string Name { get; set; }
        public string UIName { get; set; }
        public string Description { get; set; }
    }
}
