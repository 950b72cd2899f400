/*
 * Declares how partner entities become view models, with overloads for one entity, a sequence and
 * a page. Only the single-entity form can optionally attach the partner's contacts.
 */
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ResContacts.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.BaseContact.Business;

public interface IResPartnerFactory
{
    Task<Pagination<ResPartnerViewModel>> Create(Guid applicationId, Pagination<ResPartnerEntity> pagination);
    Task<IEnumerable<ResPartnerViewModel>> Create(Guid applicationId, IEnumerable<ResPartnerEntity> resPartners);
    Task<ResPartnerViewModel> Create(Guid applicationId, ResPartnerEntity resPartner, bool includeContact);
    Task<ResPartnerViewModel> Create(Guid applicationId, ResPartnerEntity resPartner);
}
