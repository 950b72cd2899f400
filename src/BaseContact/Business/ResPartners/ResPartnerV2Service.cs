/*
 * Extends ResPartnerService so that deleting partners also removes their user links. Both delete
 * overloads run the base deletion first, then clear links for the same ids and return the base
 * result. The user ids removed from the links are discarded.
 */
using Microsoft.Extensions.Logging;
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseContact.Business.ResPartners.Interceptors;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business.ResPartners;

public class ResPartnerV2Service : ResPartnerService, IResPartnerService
{
    private readonly IResPartnerMapUserService _resPartnerMapUserService;

    /// <summary>
    /// All dependencies except the link service go straight to the base constructor.
    /// </summary>
    public ResPartnerV2Service(
        IResPartnerRepository resPartnerRepository,
        IEnumerable<IRespartnerBeforeSaveInterceptor> respartnerBeforeSaveInterceptors,
        IEnumerable<IRespartnerAfterSavedInterceptor> respartnerAfterSavedInterceptors,
        IResContactRepository resContactRepository,
        IEnumerable<IRespartnerAfterDeletedInterceptor> respartnerAfterDeletedInterceptors,
        ILogger<ResPartnerService> logger,
        IResPartnerMapUserService resPartnerMapUserService
    ) : base(resPartnerRepository, respartnerBeforeSaveInterceptors, respartnerAfterSavedInterceptors, resContactRepository, respartnerAfterDeletedInterceptors, logger)
    { _resPartnerMapUserService = resPartnerMapUserService; }

    public override async Task<ResPartnerEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor)
    {
        // Links are cleared only after the base delete returns, so if it throws the links stay. If
        // link removal then throws, the exception reaches the caller after the base deletion has
        // already run.
        var result = await base.DeleteAsync(applicationId, id, actor);
        await _resPartnerMapUserService.DeleteUsersByResPartnerAsync(applicationId, id);
        return result;
    }

    public override async Task<IEnumerable<ResPartnerEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds, RequestUser actor)
    {
        var resPartners = await base.DeleteAsync(applicationId, deleteIds, actor);
        // Links are removed for every requested id, not only for the partners that the base call
        // returned.
        await _resPartnerMapUserService.DeleteUsersByResPartnerAsync(applicationId, deleteIds);
        return resPartners;
    }
}
