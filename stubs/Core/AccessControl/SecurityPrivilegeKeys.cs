// Working replacement of the platform framework (stubs/, see README): the privileges checked by HasAccess.
namespace Welririx.Core.AccessControl
{
    public static class SecurityPrivilegeKeys
    {
        /// <summary>May adjust accounts.</summary>
        public const string ACCOUNT_ADJUST = "ACCOUNT_ADJUST";
    }
}
