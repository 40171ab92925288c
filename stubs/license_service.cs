// Stand-in for the maker's licence service. Validating licence keys is the maker's service and not
// part of these sources, so this stand-in refuses every key.
namespace NorreLin_SmartCount_PRO
{
    public static class license_service
    {
        /// <summary>
        /// Returns the licence entry "<licensee>#<expiry dd-MM-yyyy>#<lic_numbers>" for an accepted
        /// key, or an empty string when the key is refused.
        /// </summary>
        public static string check_key(string lic_key)
        {
            return "";
        }
    }
}
