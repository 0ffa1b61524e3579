// Stand-in for the MultiLang localisation library (not served by any registry).
// ml_string(id, text) gives the string of that id for the current UI culture; no translation
// tables ship with the program, so the text passed in is the string of every culture.
namespace MultiLang
{
    public static class ml
    {
        public static string ml_string(int id, string text)
        {
            return text;
        }
    }
}
