// Stand-ins for the maker's shared framework: the request user, the deterministic Guid helper and
// the base id entity, only the members this module uses.
using System.Security.Cryptography;
using System.Text;

namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}

namespace GALREVAN.Framework.DB
{
    public static class GuidUtils
    {
        /// <summary>
        /// The same string always gives the same Guid (the MD5 hash of its UTF-8 bytes).
        /// </summary>
        public static Guid GenerateGuidFromString(string input)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}

namespace GALREVAN.Framework.Entities
{
    public class BaseIdEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
    }
}
