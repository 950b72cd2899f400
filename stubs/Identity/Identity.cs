// Stand-in for the user module (GALREVAN.Identity): the user entity, the user model and the user
// service, with one implementation over the users given to its constructor.
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Identity.DB.Entities
{
    public class IdmUser
    {
        public Guid Id { get; set; }
        public string? UserName { get; set; }
    }
}

namespace GALREVAN.Identity.Models.UserModels
{
    public class UserBaseModel
    {
        public Guid Id { get; set; }
        public string? UserName { get; set; }
    }
}

namespace GALREVAN.Identity.Business
{
    public interface IUserService
    {
        /// <summary>
        /// The user with that id, or null.
        /// </summary>
        Task<IdmUser?> FindAsync(Guid applicationId, Guid userId);
    }

    public class InMemoryUserService : IUserService
    {
        private readonly List<IdmUser> _users;

        public InMemoryUserService(IEnumerable<IdmUser> users)
        {
            _users = users.ToList();
        }

        public Task<IdmUser?> FindAsync(Guid applicationId, Guid userId)
        {
            return Task.FromResult(_users.FirstOrDefault(x => x.Id == userId));
        }
    }
}
