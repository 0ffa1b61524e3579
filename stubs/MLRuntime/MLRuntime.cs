// Stand-in for the MLRuntime part of the MultiLang library (not served by any registry):
// it tells every subscriber that the UI language has changed.
namespace MLRuntime
{
    public static class MLRuntime
    {
        public delegate void LanguageChangedDelegate();

        public static event LanguageChangedDelegate LanguageChanged;

        public static void BroadcastLanguageChanged()
        {
            LanguageChanged?.Invoke();
        }
    }
}
