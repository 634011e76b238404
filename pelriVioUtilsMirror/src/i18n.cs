/// <summary>
/// Both translation helpers return their input string unchanged.
/// </summary>
internal class i18n
{
    public static string __TR(string str)
    {
        return str;
    }

    public static string _TR(string str)
    {
        return str;
    }
}
