using System;
using LicenseServer;

namespace DeviceDataTransfer.Helpers
{
    /// <summary>
    /// The licence of the user of this program, as the licence server answers for it.
    /// </summary>
    public class UserHelper
    {
        private static readonly UserHelper instance = new UserHelper();
        private string email = "";
        private string code = "";

        public static UserHelper GetInstance()
        {
            return instance;
        }

        public bool IsCurrentUserEffective()
        {
            return LicenseClient.IsEffective(this.email, this.code);
        }

        /// <summary>
        /// Registers this licence when the licence server takes it; true when it did.
        /// </summary>
        public bool Register(string email, string code)
        {
            if (!LicenseClient.IsEffective(email, code))
            {
                return false;
            }
            this.email = email;
            this.code = code;
            return true;
        }
    }
}
