/*
 * Hook contract for deleted contacts: it receives the application id, the deleted contacts as one
 * collection and the acting user, and exposes an integer Order.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResContact.Interceptors
{
    public interface IResContactAfterDeletedInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId,
            IEnumerable<ResContactEntity> resContacts,
            RequestUser actor);
    }
}
