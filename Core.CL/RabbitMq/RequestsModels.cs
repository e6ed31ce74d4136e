/*
 * Declares the request messages that the cache sends to the institute service, each keyed by
 * institute and branch.
 */
namespace Core.CL.RabbitMq.RequestsModels
{
    public class RMQBranchProfileRequest
    {
        public long InstituteId { get; set; }
        public long BranchId { get; set; }
    }

    public class RMQBranchPreferencesRequest
    {
        public long InstituteId { get; set; }
        public long BranchId { get; set; }
    }
}
