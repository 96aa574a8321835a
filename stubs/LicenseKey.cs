// Stand-in for the maker's licence-key check, which is not part of this code and can't be had here.
// It refuses every key, so CTT's 30-day trial always runs.
namespace Helper
{
    public static partial class Helper
    {
        public static bool IsLicenseKeyValid(string Key)
        { return false; }
    }
}
