/*
 * Holds an operator record as three string properties on DictonaryBuilder.
 */
namespace EVBEBEX.Kobra8NetSdk.DataElements
{
    public class Operator : DictonaryBuilder
    {
        public string n_abs { get; set; }
        public string name { get; set; }
        public string who { get; set; }
    }
}
