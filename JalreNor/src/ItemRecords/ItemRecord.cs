/*
 * Holds one parsed item: a public Number string and three code strings behind get and set methods,
 * all starting as empty strings.
 */
namespace ItemRecords
{
    internal class ItemRecord
    {
        public string Number { get; set; } = string.Empty;
        private string primaryCode = string.Empty;
        private string secondaryCode = string.Empty;
        private string tertiaryCode = string.Empty;

        public string GetPrimaryCode() { return this.primaryCode; }
        /// <summary>
        /// The setters store the value as given, null included.
        /// </summary>
        public void SetPrimaryCode(string value) { this.primaryCode = value; }
        public string GetSecondaryCode() { return this.secondaryCode; }
        public void SetSecondaryCode(string value) { this.secondaryCode = value; }
        public string GetTertiaryCode() { return this.tertiaryCode; }
        public void SetTertiaryCode(string value) { this.tertiaryCode = value; }

    }
}
