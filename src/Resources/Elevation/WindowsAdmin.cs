using System.Security.Principal;

namespace ELVAZO.NetworkClient.Resources.Elevation
{
    public static class WindowsAdmin
    {
        /// <summary>
        /// Whether the current user is in the administrators' role and so may install a client update.
        /// </summary>
        public static bool CheckIfUserCanBeAdmin()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
