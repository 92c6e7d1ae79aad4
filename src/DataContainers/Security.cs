using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The identity of the signed-in user.
    /// </summary>
    public class EncoreIdentity : IIdentity
    {
        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public string Name { get; set; }
        public string AuthenticationType { get { return "Encore"; } }
        public bool IsAuthenticated { get { return true; } }
    }

    /// <summary>
    /// The principal of the signed-in user.
    /// </summary>
    public class EncorePrincipal : IPrincipal
    {
        /// <summary>
        /// Creates a principal for the identity
        /// </summary>
        public EncorePrincipal(EncoreIdentity identity)
        {
            EncoreIdentity = identity;
        }

        public EncoreIdentity EncoreIdentity { get; private set; }
        public IIdentity Identity { get { return EncoreIdentity; } }

        /// <summary>
        /// Roles are not used
        /// </summary>
        public bool IsInRole(string role)
        {
            return false;
        }
    }
}
