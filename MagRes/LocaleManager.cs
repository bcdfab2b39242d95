using System.Globalization;

namespace MagRes
{
    public enum eLocale
    {
        English,
        Arabic,
        Spanish,
        Portuguese,
        IRQ_IND
    }

    public static class LocaleManager
    {
        /// <summary>
        /// The language of the user interface; a language with no layout of its own is English.
        /// </summary>
        public static eLocale GetLocale()
        {
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "ar":
                    return eLocale.Arabic;
                case "es":
                    return eLocale.Spanish;
                case "pt":
                    return eLocale.Portuguese;
                case "id":
                    return eLocale.IRQ_IND;
                default:
                    return eLocale.English;
            }
        }
    }
}
