/// <summary>
/// Returns the input unchanged; only the marked call site matters for extraction.
/// </summary>
class i18n
{
    // gettext will use this func to find the original string for translation
    public static string __TR(string str)
    {
        return str;
    }

    // just a heck to call other than `__TR` so it won't be converted to `_(str)`
    // this one is called by the customer to create Pelrivio I18nString
    public static string _TR(string str)
    {
        return str;
    }
}
