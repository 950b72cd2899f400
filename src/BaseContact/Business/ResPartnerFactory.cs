/*
 * Builds ResPartnerViewModel objects by mapping each partner entity with AutoMapperUtils and
 * attaching the users linked to it. Linked user ids come from IResPartnerMapUserService, and each
 * id is resolved through IUserService one call at a time. Ids with no matching user are dropped
 * rather than failing. The single-entity Create does the work, and the sequence overloads call it
 * once per partner. The pagination overload repeats the user lookup itself, never loads contacts
 * and copies the paging counts unchanged.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business;

public class ResPartnerFactory : IResPartnerFactory
{
    private readonly IResPartnerMapUserService _resPartnerMapUserService;
    private readonly ResContact.IResContactService _resContactService;
    private readonly IUserService _userService;

    public ResPartnerFactory(
        IResPartnerMapUserService resPartnerMapUserService,
        ResContact.IResContactService resContactService,
        IUserService userService
        )
    {
        _resPartnerMapUserService = resPartnerMapUserService;
        _resContactService = resContactService;
        _userService = userService;
    }

    /// <summary>
    /// Contacts are fetched only when includeContact is true, keyed by the string form of the
    /// partner id. Otherwise Contacts stays as mapped. UserBases is always set to the resolved
    /// users.
    /// </summary>
    public async Task<ResPartnerViewModel> Create(Guid applicationId, BaseService.Entities.ResPartnerEntity resPartner, bool includeContact)
    {
        var users = new List<UserBaseModel>();
        var userIds = await _resPartnerMapUserService.GetUserIdsByResPartnerAsync(applicationId, resPartner.Id);
        
        foreach(var userId in userIds)
        {
            var user = await _userService.FindAsync(applicationId, userId);
            // A linked id may not resolve to a user. Such ids are skipped, so UserBases can hold
            // fewer entries than the partner has links.
            if (user == null) continue;

            var userModel = AutoMapperUtils.AutoMap<Identity.DB.Entities.IdmUser, UserBaseModel>(user);
            users.Add(userModel);           
        }

        var res = AutoMapperUtils.AutoMap<BaseService.Entities.ResPartnerEntity, ResPartnerViewModel>(resPartner);

        if (includeContact)
        {
            var contacts = await _resContactService.GetContactsByRefAsync(applicationId, resPartner.Id.ToString());
            res.Contacts = contacts;
        }
        res.UserBases = users;

        return res;
    }

    public Task<ResPartnerViewModel> Create(Guid applicationId, BaseService.Entities.ResPartnerEntity resPartner)
    {
        return Create(applicationId, resPartner, false);
    }

    /// <summary>
    /// Defaults to no contacts. The four-argument overload below is public on the class but not on
    /// IResPartnerFactory, so only code holding the concrete type can ask for contacts on a list.
    /// </summary>
    public Task<IEnumerable<ResPartnerViewModel>> Create(Guid applicationId, IEnumerable<BaseService.Entities.ResPartnerEntity> resPartners)
    {
        return Create(applicationId, resPartners, false);
    }

    public async Task<IEnumerable<ResPartnerViewModel>> Create(Guid applicationId, IEnumerable<BaseService.Entities.ResPartnerEntity> resPartners, bool includeContact)
    {
        var resPartnerViewModels = new List<ResPartnerViewModel>();

        // Partners are handled one after another, each awaiting its own user lookups, so the
        // output keeps input order. An empty input gives an empty list.
        foreach (var resPartner in resPartners)
        {
            resPartnerViewModels.Add(
                await Create(applicationId, resPartner, includeContact)
            );
        }

        return resPartnerViewModels;
    }

    public async Task<Pagination<ResPartnerViewModel>> Create(Guid applicationId, Pagination<BaseService.Entities.ResPartnerEntity> pagination)
    {
        var resPartnerViewModels = new List<ResPartnerViewModel>();

        foreach(var resPartner in pagination.Content)
        {
            var users = new List<UserBaseModel>();
            var userIds = await _resPartnerMapUserService.GetUserIdsByResPartnerAsync(applicationId, resPartner.Id);

            foreach (var userId in userIds)
            {
                var user = await _userService.FindAsync(applicationId, userId);
                if (user == null) continue;

                var userModel = AutoMapperUtils.AutoMap<Identity.DB.Entities.IdmUser, UserBaseModel>(user);
                users.Add(userModel);
            }
            var resPartnerViewModel = AutoMapperUtils.AutoMap<BaseService.Entities.ResPartnerEntity, ResPartnerViewModel>(resPartner);
            resPartnerViewModel.UserBases = users;

            resPartnerViewModels.Add(resPartnerViewModel);
        }

        // Only Content is rebuilt. The counts come straight from the source page and are not
        // adjusted for anything done here.
        return new Pagination<ResPartnerViewModel>
        {
            Content = resPartnerViewModels,
            CurrentPage = pagination.CurrentPage,
            NumberOfRecords = pagination.NumberOfRecords,
            PageSize = pagination.PageSize,
            TotalPages = pagination.TotalPages,
            TotalRecords = pagination.TotalRecords
        };
    }
}
