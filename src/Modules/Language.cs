using R2API;

namespace OldSchoolRain.Modules
{
    internal static class Language
    {
        // English stands for every language; Portuguese replaces it for pt-BR.
        public static void Add(string token, string english, string portuguese)
        {
            LanguageAPI.Add(token, english);
            LanguageAPI.Add(token, portuguese, "pt-BR");
        }
    }
}
