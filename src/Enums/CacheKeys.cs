/*
 * Enumerates the four keys that identify each kind of cached data.
 */
namespace Cache.Enums
{
    public enum CacheKeys
    {
        INSTITUTEPROFILES,

        BRANCHPREFERENCES,

        STUDENTLIST,

        USERRIGHTS
    }
}
