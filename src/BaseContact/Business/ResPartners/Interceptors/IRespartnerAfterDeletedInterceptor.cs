/*
 * Hook contract for deleted partners: it receives the application id, the deleted partners as one
 * collection and the acting user, and exposes an integer Order.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners.Interceptors
{
    public interface IRespartnerAfterDeletedInterceptor
    {
        int Order { get; }
        Task Intercept(Guid applicationId,
            IEnumerable<ResPartnerEntity> resPartners,
            RequestUser actor);
    }
}
