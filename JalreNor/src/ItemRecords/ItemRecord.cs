namespace ItemRecords
{
    /// <summary>
    /// One unit: serial number plus three state codes, all empty strings until set.
    /// </summary>
    internal class ItemRecord
    {
        public string Number { get; set; } = string.Empty;
        private string two = string.Empty;
        private string four = string.Empty;
        private string ntc = string.Empty;

        public string GetPrimaryCode() { return this.two; }
        public void SetPrimaryCode(string err) { this.two = err; }
        public string GetSecondaryCode() { return this.four; }
        public void SetSecondaryCode(string err) { this.four = err; }
        public string GetTertiaryCode() { return this.ntc; }
        public void SetTertiaryCode(string err) { this.ntc = err; }

    }
}
