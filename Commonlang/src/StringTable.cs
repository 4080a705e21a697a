// Stand-in for the hidden string table: the program hides its own strings behind these numbered
// lookups. Nothing is decoded here and no plain text stands in their place; each lookup gives a
// placeholder that names its number.
namespace Resources
{
    public static class StringTable
    {
        public static string Get(int id)
        {
            return "StringTable#" + id;
        }
    }
}
