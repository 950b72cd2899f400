/*
 * Hook contract for saved partners: it receives the application id, the saved partners as one
 * collection and the acting user, and exposes an integer Order.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners.Interceptors
{
    public interface IRespartnerAfterSavedInterceptor
    {
        public int Order { get; }
        Task Intercept(Guid applicationId,
            IEnumerable<ResPartnerEntity> resPartners,
            RequestUser actor);
    }
}
