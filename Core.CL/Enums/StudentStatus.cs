/*
 * Names the Pending status; the tests drop Pending students from the cached list on upsert.
 */
namespace Core.CL.Enums
{
    public enum StudentStatus
    {
        Pending
    }
}
