/*
 * Declares models shared across services. PaginationResponse<T> carries one page of results
 * together with its counts. The other classes here declare no members.
 */
namespace Core.CL.Models.Commons.Sms
{
    public class SmsConfigurationRequest
    {
    }
}

namespace Core.CL.Models.Commons.RDLCReports.RDLC
{
    public class ReportConfigRequest
    {
    }
}

namespace Core.CL.Models.Commons.Pagination
{
    public class PaginationResponse<T>
    {
        public int TotalRecords { get; set; }
        public int PageNumber { get; set; }
        public int RecordsPerPage { get; set; }
        /// <summary>
        /// The page count is rounded up. The student tests expect 25 records at 10 per page to give
        /// 3 pages.
        /// </summary>
        public int TotalPages { get; set; }
        public List<T> Data { get; set; } = new();
    }
}

namespace Core.CL.Models.IdentityMicroService.Identity
{
    public class UserRightsResponseParentList
    {
    }
}
