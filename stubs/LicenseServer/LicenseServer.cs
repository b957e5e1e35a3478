// Stand-in for the licence server that UserHelper asks: it always refuses.
namespace LicenseServer
{
    public static class LicenseClient
    {
        /// <summary>
        /// Whether this licence email and code are registered and in force: never, here.
        /// </summary>
        public static bool IsEffective(string email, string code)
        {
            return false;
        }
    }
}
