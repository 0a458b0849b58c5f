namespace ItemRecords
{
    /// <summary>
    /// One unit: serial number plus three state codes, all empty strings until set.
    /// </summary>
    internal class ItemRecord
    {
        public string Number { get; set; } = string.Empty;
        private string primaryCode = string.Empty;
        private string secondaryCode = string.Empty;
        private string tertiaryCode = string.Empty;

        public string GetPrimaryCode() { return this.primaryCode; }
        public void SetPrimaryCode(string err) { this.primaryCode = err; }
        public string GetSecondaryCode() { return this.secondaryCode; }
        public void SetSecondaryCode(string err) { this.secondaryCode = err; }
        public string GetTertiaryCode() { return this.tertiaryCode; }
        public void SetTertiaryCode(string err) { this.tertiaryCode = err; }

    }
}
