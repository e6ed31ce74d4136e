// Stand-in for the institute service, another program of the back end that is not in this project.
// It answers the cache library's two requests with the branch profiles and preferences that its host
// gives it, or with an empty object for a branch it holds nothing for.
using Core.CL.Models.InstituteMicroService.Institute;
using Core.CL.Models.InstituteMicroService.Preferences;
using Core.CL.RabbitMq.Queues;
using Core.CL.RabbitMq.RequestsModels;
using MassTransit;

namespace InstituteService.Stub
{
    public class InstituteServiceStub
    {
        public Dictionary<(long InstituteId, long BranchId), InstituteProfileBase> Profiles { get; } = new();
        public Dictionary<(long InstituteId, long BranchId), BranchPreferencesRequestResponse> Preferences { get; } = new();

        /// <summary>
        /// Answers the requests on the queues that the cache library sends them to.
        /// </summary>
        public void ConfigureEndpoints(IBusFactoryConfigurator configurator)
        {
            configurator.ReceiveEndpoint(nameof(RabbitMqQueues.RequestResponseQueues.BranchTransfer), e => e.Handler<RMQBranchProfileRequest>(context =>
                context.RespondAsync(Profiles.GetValueOrDefault((context.Message.InstituteId, context.Message.BranchId)) ?? new InstituteProfileBase())));
            configurator.ReceiveEndpoint(nameof(RabbitMqQueues.RequestResponseQueues.InstituteRequestQueue), e => e.Handler<RMQBranchPreferencesRequest>(context =>
                context.RespondAsync(Preferences.GetValueOrDefault((context.Message.InstituteId, context.Message.BranchId)) ?? new BranchPreferencesRequestResponse())));
        }
    }
}
