namespace Core.CL.RabbitMq.Queues
{
    public class RabbitMqQueues
    {
        /// <summary>
        /// Each member's name is the name of its queue.
        /// </summary>
        public enum RequestResponseQueues
        {
            BranchTransfer,
            InstituteRequestQueue
        }
    }
}
