// Stand-in for I2 Localization's lookup (I2.Loc.LocalizationManager, ScriptLocalization): terms come
// from LocalizationStandIn.Terms; a missing term gives an empty string. No term sheet is shipped.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>The language in use; "en" unless set.</summary>
        public static string CurrentLanguageCode { get; set; } = LocalizationStandIn.DefaultLanguageCode;

        public static string GetTermTranslation(string Term)
        {
            return Term != null && LocalizationStandIn.Terms.TryGetValue(Term, out string translation) ? translation : string.Empty;
        }
    }

    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            return LocalizationManager.GetTermTranslation(Term);
        }
    }
}
