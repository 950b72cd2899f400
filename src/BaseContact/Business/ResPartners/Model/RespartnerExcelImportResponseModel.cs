/*
 * Returns a total record count alongside a list of partner entities.
 */
using GALREVAN.BaseService.Entities;
using System.Collections.Generic;

namespace GALREVAN.BaseContact.Business.ResPartners.Model
{
    public class RespartnerExcelImportResponseModel
    {
        public int TotalRecords { get; set; }
        public List<ResPartnerEntity> ResPartners { get; set; }
    }
}
