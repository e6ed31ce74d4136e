/*
 * Declares the institute service's models. InstituteProfileBase is the branch profile that the
 * cache keeps. The tests expect a read without detail to return it with BankDetails emptied. The
 * cached copy still holds the bank details, so a later read with detail gets them.
 */
using Core.CL.Models.Commons.RDLCReports.RDLC;
using Core.CL.Models.Commons.Sms;
using Core.CL.Models.InstituteMicroService.Branch;

namespace Core.CL.Models.InstituteMicroService.Institute
{
    public class InstituteProfileBase
    {
        public long InstituteId { get; set; }
        public List<BranchBankListResponse>? BankDetails { get; set; }
        public SmsConfigurationRequest? SmsConfiguration { get; set; }
        public ReportConfigRequest? ReportConfiguration { get; set; }
    }
}

namespace Core.CL.Models.InstituteMicroService.Branch
{
    public class BranchBankListResponse
    {
    }
}

namespace Core.CL.Models.InstituteMicroService.Preferences
{
    public class BranchPreferencesRequestResponse
    {
        public long InstituteId { get; set; }
    }
}
