// Stand-in for the obfuscator's string table (h.av.ari), which is not part of these sources.
// It decodes nothing: ari(n) returns "_" and the text of n, so ari(4768) is "_4768", and a view
// that is looked up through ari(n) declares its resource under that key. The "_" is there because
// Silverlight's XamlName grammar lets an x:Key or x:Name begin only with a letter or "_".
namespace h
{
    public static class av
    {
        public static string ari(int n)
        {
            return "_" + n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
