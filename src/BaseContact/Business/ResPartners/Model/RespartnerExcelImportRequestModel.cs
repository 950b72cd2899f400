/*
 * Carries an uploaded file and a type string for a partner import request.
 */
using Microsoft.AspNetCore.Http;

namespace GALREVAN.BaseContact.Business.ResPartners.Model
{
    public class RespartnerExcelImportRequestModel
    {
        public IFormFile File { get; set; }
        public string Type { get; set; }


    }
}
