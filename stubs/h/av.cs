// Stand-in for the obfuscator's string table (h.av.ari), which is not part of these sources.
// It decodes nothing: ari(n) returns the text of n itself, so ari(4768) is "4768", and a view
// that is looked up through ari(n) declares its resource under that key.
namespace h
{
    public static class av
    {
        public static string ari(int n)
        {
            return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
