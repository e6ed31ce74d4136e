using Microsoft.Extensions.Configuration;

namespace Core.CL.Helper
{
    public class RabbitConnection
    {
        /// <summary>
        /// The broker address that queue names are appended to, such as rabbitmq://localhost.
        /// </summary>
        public string ServerFullPath { get; set; } = string.Empty;
    }

    public static class EnvironmentHelper
    {
        /// <summary>
        /// Reads the RabbitMq section of the caller's configuration.
        /// </summary>
        public static RabbitConnection GetRabbitConnection(IConfiguration configuration)
        {
            return new RabbitConnection { ServerFullPath = configuration.GetSection("RabbitMq")["ServerFullPath"] ?? string.Empty };
        }
    }
}
